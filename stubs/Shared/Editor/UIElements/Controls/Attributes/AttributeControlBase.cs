// Replacement for part of the maker's shared library: the base of the controls chosen by an attribute on the field.
using System;
using System.Reflection;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    /// <summary>
    /// Base of the controls chosen by an attribute of the field ([ControlType(typeof(SomeAttribute))]).
    /// </summary>
    public abstract class AttributeControlBase
    {
        /// <summary>
        /// Does the control replace the control of the field's type? Otherwise it is shown below it.
        /// </summary>
        public virtual bool OverrideTypeControl { get => false; }

        /// <summary>
        /// Should the inspector put a label beside the control?
        /// </summary>
        public virtual bool UseLabel { get => true; }

        /// <summary>
        /// Returns the element for the attributed field.
        /// </summary>
        protected internal abstract VisualElement GetControl(AttributeControlInput input);
    }

    /// <summary>
    /// What an attribute control is given.
    /// </summary>
    public class AttributeControlInput
    {
        /// <summary>The object that owns the data (undo target).</summary>
        public Object UnityObject { get; set; }
        /// <summary>The object that declares the field.</summary>
        public object Target { get; set; }
        /// <summary>The attributed field.</summary>
        public FieldInfo Field { get; set; }
        /// <summary>The current value.</summary>
        public object Value { get; set; }
        /// <summary>Stores a new value; false when the change was rejected.</summary>
        public Func<object, bool> OnChangeEvent { get; set; }
        /// <summary>The element the control is added to.</summary>
        public VisualElement Container { get; set; }
    }
}
