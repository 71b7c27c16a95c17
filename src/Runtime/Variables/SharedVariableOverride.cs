using System;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// Overrides one variable with another.
    /// </summary>
    [Serializable]
    public class SharedVariableOverride
    {
        [Tooltip("The variable that is overridden.")]
        [SerializeField] private SharedVariable m_Source;
        [Tooltip("The variable that overrides the source.")]
        [SerializeField] private SharedVariable m_Override;

        public SharedVariable Source { get => m_Source; set => m_Source = value; }
        public SharedVariable Override { get => m_Override; set => m_Override = value; }
    }

    /// <summary>
    /// Marks a list of SharedVariableOverride, which the editor shows as a list of overrides.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SharedVariableOverridesListAttribute : Attribute { }
}
