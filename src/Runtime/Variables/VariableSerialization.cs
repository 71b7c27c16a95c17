using Opsive.Shared.Utility;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// Writes variables and variable groups into serialized data and reads them back. Used by the variable containers
    /// and available to graphs that keep graph-scope variables.
    /// </summary>
    public static class VariableSerialization
    {
        /// <summary>
        /// Serializes the variables into a new array (null entries stay null).
        /// </summary>
        /// <param name="sharedVariables">The variables (can be null).</param>
        /// <returns>The serialized variables, or null.</returns>
        public static Serialization[] Serialize(SharedVariable[] sharedVariables)
        {
            if (sharedVariables == null) {
                return null;
            }
            var data = new Serialization[sharedVariables.Length];
            for (int i = 0; i < sharedVariables.Length; ++i) {
                // A variable whose type no longer exists keeps the data it was read from.
                data[i] = sharedVariables[i] is UnknownSharedVariable unknownVariable && unknownVariable.Data != null ? unknownVariable.Data : Serialization.Serialize(sharedVariables[i]);
            }
            return data;
        }

        /// <summary>
        /// Serializes the variable groups into a new array (null entries stay null).
        /// </summary>
        /// <param name="groups">The groups (can be null).</param>
        /// <returns>The serialized groups, or null.</returns>
        public static Serialization[] Serialize(SharedVariableGroup[] groups)
        {
            if (groups == null) {
                return null;
            }
            var data = new Serialization[groups.Length];
            for (int i = 0; i < groups.Length; ++i) {
                data[i] = Serialization.Serialize(groups[i]);
            }
            return data;
        }

        /// <summary>
        /// Creates the variables from the serialized data. A variable whose type no longer exists becomes an
        /// UnknownSharedVariable with its name and scope.
        /// </summary>
        /// <param name="data">The serialized variables (can be null).</param>
        /// <returns>The variables, or null.</returns>
        public static SharedVariable[] DeserializeVariables(Serialization[] data)
        {
            if (data == null) {
                return null;
            }
            var sharedVariables = new SharedVariable[data.Length];
            for (int i = 0; i < data.Length; ++i) {
                if (data[i] == null) {
                    continue;
                }
                sharedVariables[i] = data[i].DeserializeFields(MemberVisibility.Public) as SharedVariable;
                if (sharedVariables[i] == null) {
                    var unknownVariable = new UnknownSharedVariable();
                    data[i].DeserializeFields(unknownVariable, MemberVisibility.Public);
                    unknownVariable.Data = data[i];
                    sharedVariables[i] = unknownVariable;
                }
            }
            return sharedVariables;
        }

        /// <summary>
        /// Creates the variable groups from the serialized data.
        /// </summary>
        /// <param name="data">The serialized groups (can be null).</param>
        /// <returns>The groups, or null.</returns>
        public static SharedVariableGroup[] DeserializeGroups(Serialization[] data)
        {
            if (data == null) {
                return null;
            }
            var groups = new SharedVariableGroup[data.Length];
            for (int i = 0; i < data.Length; ++i) {
                groups[i] = data[i]?.DeserializeFields(MemberVisibility.Public) as SharedVariableGroup;
            }
            return groups;
        }

        /// <summary>
        /// Returns the variable with the name, or null.
        /// </summary>
        /// <param name="sharedVariables">The variables (can be null).</param>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The variable with the name, or null.</returns>
        public static SharedVariable Find(SharedVariable[] sharedVariables, string name)
        {
            if (sharedVariables == null) {
                return null;
            }
            for (int i = 0; i < sharedVariables.Length; ++i) {
                if (sharedVariables[i] != null && sharedVariables[i].Name == name) {
                    return sharedVariables[i];
                }
            }
            return null;
        }
    }
}
