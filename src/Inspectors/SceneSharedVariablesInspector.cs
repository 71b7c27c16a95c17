using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Inspectors
{
    /// <summary>
    /// Custom inspector for the scene shared variables.
    /// </summary>
    [CustomEditor(typeof(SceneSharedVariables), true)]
    public class SceneSharedVariablesInspector : UIElementsInspector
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
            container.Add(new SharedVariablesElement(null, target as ISharedVariableContainer, SharedVariable.SharingScope.Scene));
        }
    }
}
