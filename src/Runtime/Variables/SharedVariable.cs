using System;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// A variable that can be shared between nodes, graphs and objects. A node field of this type either keeps its own
    /// value (Scope Self) or names a variable of a container (Name and Scope).
    /// </summary>
    [Serializable]
    public abstract class SharedVariable
    {
        /// <summary>
        /// Where the variable lives and how it is found.
        /// </summary>
        public enum SharingScope : byte
        {
            Self,                           // The value is kept by the field itself.
            Empty,                          // The field is not bound to a variable.
            Graph = 2,                      // A variable of the graph.
            GameObject = 3,                 // A variable of the GameObjectSharedVariables on the graph's GameObject.
            Scene = 4,                      // A variable of the SceneSharedVariables of the scene.
            Project = 5,                    // A variable of the ProjectSharedVariables asset.
            Dynamic,                        // A variable found by a name typed by the user.
            Shared,                         // A variable that overrides another variable.
            RuntimeCloneSubgraphProperties, // A graph variable copied from the graph's subgraph.
            All                             // Matches every scope (used when searching).
        }

        [Tooltip("The name of the variable.")]
        [HideInInspector] [SerializeField] private string m_Name;
        [Tooltip("Where the variable lives.")]
        [HideInInspector] [SerializeField] private SharingScope m_Scope;

        public string Name { get => m_Name; set => m_Name = value; }
        public SharingScope Scope { get => m_Scope; set => m_Scope = value; }

        /// <summary>
        /// Raised whenever the value is changed.
        /// </summary>
        public event Action OnValueChange;

        /// <summary>
        /// The type of the value.
        /// </summary>
        public abstract Type ElementType { get; }

        /// <summary>
        /// Returns the value of the variable.
        /// </summary>
        /// <returns>The value of the variable.</returns>
        public abstract object GetValue();

        /// <summary>
        /// Sets the value of the variable.
        /// </summary>
        /// <param name="value">A value of the element type (or null).</param>
        public abstract void SetValue(object value);

        /// <summary>
        /// Raises OnValueChange.
        /// </summary>
        protected void NotifyValueChange()
        {
            OnValueChange?.Invoke();
        }
    }

    /// <summary>
    /// A variable with a value of type T.
    /// </summary>
    [Serializable]
    public class SharedVariable<T> : SharedVariable
    {
        [Tooltip("The value of the variable.")]
        [SerializeField] protected T m_Value;

        /// <summary>
        /// The value of the variable. Setting it raises OnValueChange.
        /// </summary>
        public virtual T Value
        {
            get => m_Value;
            set {
                m_Value = value;
                NotifyValueChange();
            }
        }

        public override Type ElementType => typeof(T);

        /// <summary>
        /// Returns the value of the variable.
        /// </summary>
        /// <returns>The value of the variable.</returns>
        public override object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Sets the value of the variable.
        /// </summary>
        /// <param name="value">A value of type T (or null for the default value).</param>
        public override void SetValue(object value)
        {
            Value = value == null ? default : (T)value;
        }
    }
}
