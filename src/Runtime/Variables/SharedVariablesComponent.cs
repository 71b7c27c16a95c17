using Opsive.Shared.Utility;
using System;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// A component holding variables: the base of the GameObject and scene containers.
    /// </summary>
    public abstract class SharedVariablesComponent : MonoBehaviour, ISharedVariableContainer
    {
        [Tooltip("The serialized variables.")]
        [SerializeField] private Serialization[] m_SerializedVariables;
        [Tooltip("The serialized variable groups.")]
        [SerializeField] private Serialization[] m_SerializedVariableGroups;

        [NonSerialized] private VariableContainerState m_State;

        private VariableContainerState State => m_State ?? (m_State = new VariableContainerState());

        public abstract SharedVariable.SharingScope VariableScope { get; }
        public SharedVariable[] SharedVariables
        {
            get => State.GetVariables(m_SerializedVariables, m_SerializedVariableGroups);
            set => State.SetVariables(value, m_SerializedVariables, m_SerializedVariableGroups);
        }
        public SharedVariableGroup[] SharedVariableGroups
        {
            get => State.GetGroups(m_SerializedVariables, m_SerializedVariableGroups);
            set => State.SetGroups(value, m_SerializedVariables, m_SerializedVariableGroups);
        }

        /// <summary>
        /// Returns the variable with the name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The variable, or null.</returns>
        public SharedVariable GetVariable(string name)
        {
            return VariableSerialization.Find(SharedVariables, name);
        }

        /// <summary>
        /// Writes the variables and groups into the serialized fields.
        /// </summary>
        public void Serialize()
        {
            State.Serialize(out m_SerializedVariables, out m_SerializedVariableGroups);
        }

        /// <summary>
        /// Rebuilds the variables and groups from the serialized fields.
        /// </summary>
        /// <param name="force">Should they be rebuilt even if they already reflect the serialized fields?</param>
        /// <returns>True if they were rebuilt.</returns>
        public bool Deserialize(bool force)
        {
            return State.Deserialize(m_SerializedVariables, m_SerializedVariableGroups, force);
        }
    }
}
