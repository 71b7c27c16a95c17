using System.Collections.Generic;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// Interface for editor element hierarchy parents that can select child elements.
    /// </summary>
    public interface ISelection
    {
        /// <summary>
        /// The live list; contents change through the add, remove and clear methods.
        /// </summary>
        List<ISelectable> Selection { get; }

        void AddToSelection(ISelectable selectable);
        void RemoveFromSelection(ISelectable selectable);
        void ClearSelection();
    }
}
