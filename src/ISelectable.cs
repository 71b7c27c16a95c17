using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// Interface for graph editor elements that can be selected.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Elements reporting false should not be added to a selection.
        /// </summary>
        bool CanSelect { get; }
        bool Selected { get; set; }
        ITransform Transform { get; }
    }
}
