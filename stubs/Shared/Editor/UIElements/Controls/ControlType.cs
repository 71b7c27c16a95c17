// Replacement for part of the maker's shared library: the attribute that registers a control for a value or attribute type.
using System;

namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// Registers the class as the control for the specified value type (type controls) or attribute type (attribute controls).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ControlType : Attribute
    {
        private readonly Type m_Type;

        public Type Type => m_Type;

        public ControlType(Type type) { m_Type = type; }
    }
}
