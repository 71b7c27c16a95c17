// Replacement for part of the maker's shared library: the description and filter-window attributes.
using System;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Describes a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class Description : Attribute
    {
        private readonly string m_Text;

        public string Text => m_Text;

        public Description(string text) { m_Text = text; }
    }

    /// <summary>
    /// Hides a class from the filter window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class HideInFilterWindow : Attribute { }
}
