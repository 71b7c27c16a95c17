using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Inspectors
{
    /// <summary>
    /// Custom inspector for the GameObject shared variables.
    /// </summary>
    [CustomEditor(typeof(GameObjectSharedVariables), true)]
    public class GameObjectSharedVariablesInspector : UIElementsInspector
    {
        /// <summary>
        /// All serialized fields are hidden; the shared variable list below is the only content of
        /// this inspector.
        /// </summary>
        protected override bool ExcludeAllFields { get { return true; } }

        /// <summary>
        /// Adds any additional elements to the header container.
        /// </summary>
        /// <param name="container">The container that holds the header elements.</param>
        protected override void ShowHeaderElements(VisualElement container)
        {
            base.ShowHeaderElements(container);

            // Display the shared variables.
            container.Add(new SharedVariablesElement(null, target as ISharedVariableContainer, SharedVariable.SharingScope.GameObject));
        }
    }
}
