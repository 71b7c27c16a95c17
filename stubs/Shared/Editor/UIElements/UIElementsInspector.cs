// Replacement for part of the maker's shared library: the base of the custom inspectors built from UI elements.
using Opsive.Shared.Utility;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A custom inspector made of UI elements: the header elements, then (unless excluded) the fields of the target.
    /// </summary>
    public abstract class UIElementsInspector : UnityEditor.Editor
    {
        /// <summary>
        /// Should no field of the target be drawn?
        /// </summary>
        protected virtual bool ExcludeAllFields { get => false; }

        /// <summary>
        /// Builds the inspector.
        /// </summary>
        public override VisualElement CreateInspectorGUI()
        {
            var container = new VisualElement();
            ShowHeaderElements(container);
            if (!ExcludeAllFields) {
                FieldInspectorView.AddFields(target, target, MemberVisibility.Public, container, obj => Utility.EditorUtility.SetDirty(target));
            }
            return container;
        }

        /// <summary>
        /// Adds elements at the top of the inspector.
        /// </summary>
        /// <param name="container">The inspector's root element.</param>
        protected virtual void ShowHeaderElements(VisualElement container)
        {
        }
    }
}
