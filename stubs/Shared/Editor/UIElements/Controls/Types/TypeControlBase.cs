// Replacement for part of the maker's shared library: the base of the controls that draw a value of a registered type.
using System;
using System.Reflection;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Base of the controls chosen by the type of the value ([ControlType(typeof(T))]). Instances are made with Activator.CreateInstance.
    /// </summary>
    public abstract class TypeControlBase
    {
        /// <summary>
        /// Should the inspector put a label beside the control?
        /// </summary>
        public virtual bool UseLabel { get => true; }

        /// <summary>
        /// Returns the element that edits the value described by the input.
        /// </summary>
        protected internal abstract VisualElement GetControl(TypeControlInput input);
    }

    /// <summary>
    /// What a type control is given.
    /// </summary>
    public class TypeControlInput
    {
        /// <summary>The object that owns the data (undo target).</summary>
        public Object UnityObject { get; set; }
        /// <summary>The object that declares the field.</summary>
        public object Target { get; set; }
        /// <summary>The field being drawn (null for a standalone value).</summary>
        public FieldInfo Field { get; set; }
        /// <summary>The element index when the value is an element of a collection, else -1.</summary>
        public int ArrayIndex { get; set; } = -1;
        /// <summary>The type the value is drawn as.</summary>
        public Type Type { get; set; }
        /// <summary>The current value.</summary>
        public object Value { get; set; }
        /// <summary>Stores a new value; false when the change was rejected.</summary>
        public Func<object, bool> OnChangeEvent { get; set; }
        /// <summary>Data handed through by the caller of the inspector.</summary>
        public object UserData { get; set; }
    }
}
