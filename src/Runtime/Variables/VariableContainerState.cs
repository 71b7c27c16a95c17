using Opsive.Shared.Utility;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// The runtime side of a variable container: the variables and groups, and the serialized data they were built from.
    /// They are rebuilt when the serialized data has been replaced (for example by an undo). The containers keep one; a
    /// graph that keeps graph-scope variables can keep one too.
    /// </summary>
    public class VariableContainerState
    {
        private SharedVariable[] m_SharedVariables;
        private SharedVariableGroup[] m_SharedVariableGroups;
        private Serialization[] m_SourceVariables;
        private Serialization[] m_SourceGroups;
        private bool m_Built;

        /// <summary>
        /// Returns the variables, rebuilding them first if the serialized data has been replaced.
        /// </summary>
        public SharedVariable[] GetVariables(Serialization[] serializedVariables, Serialization[] serializedGroups)
        {
            Deserialize(serializedVariables, serializedGroups, false);
            return m_SharedVariables;
        }

        /// <summary>
        /// Returns the groups, rebuilding them first if the serialized data has been replaced.
        /// </summary>
        public SharedVariableGroup[] GetGroups(Serialization[] serializedVariables, Serialization[] serializedGroups)
        {
            Deserialize(serializedVariables, serializedGroups, false);
            return m_SharedVariableGroups;
        }

        /// <summary>
        /// Replaces the variables.
        /// </summary>
        public void SetVariables(SharedVariable[] sharedVariables, Serialization[] serializedVariables, Serialization[] serializedGroups)
        {
            Deserialize(serializedVariables, serializedGroups, false);
            m_SharedVariables = sharedVariables;
        }

        /// <summary>
        /// Replaces the groups.
        /// </summary>
        public void SetGroups(SharedVariableGroup[] groups, Serialization[] serializedVariables, Serialization[] serializedGroups)
        {
            Deserialize(serializedVariables, serializedGroups, false);
            m_SharedVariableGroups = groups;
        }

        /// <summary>
        /// Builds the variables and groups from the serialized data.
        /// </summary>
        /// <param name="force">Should they be built even if they already reflect the data?</param>
        /// <returns>True if they were built.</returns>
        public bool Deserialize(Serialization[] serializedVariables, Serialization[] serializedGroups, bool force)
        {
            if (!force && m_Built && m_SourceVariables == serializedVariables && m_SourceGroups == serializedGroups) {
                return false;
            }
            m_SharedVariables = VariableSerialization.DeserializeVariables(serializedVariables);
            m_SharedVariableGroups = VariableSerialization.DeserializeGroups(serializedGroups);
            m_SourceVariables = serializedVariables;
            m_SourceGroups = serializedGroups;
            m_Built = true;
            return true;
        }

        /// <summary>
        /// Writes the variables and groups into new serialized data.
        /// </summary>
        public void Serialize(out Serialization[] serializedVariables, out Serialization[] serializedGroups)
        {
            serializedVariables = VariableSerialization.Serialize(m_SharedVariables);
            serializedGroups = VariableSerialization.Serialize(m_SharedVariableGroups);
            m_SourceVariables = serializedVariables;
            m_SourceGroups = serializedGroups;
            m_Built = true;
        }
    }
}
