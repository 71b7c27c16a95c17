namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// An object that owns variables: a graph, or the GameObject, scene or project container. Implementations are
    /// UnityEngine.Objects. The arrays may be null when empty.
    /// </summary>
    public interface ISharedVariableContainer
    {
        /// <summary>
        /// The scope of the variables of the container.
        /// </summary>
        SharedVariable.SharingScope VariableScope { get; }
        /// <summary>
        /// The variables of the container.
        /// </summary>
        SharedVariable[] SharedVariables { get; set; }
        /// <summary>
        /// The variable groups of the container.
        /// </summary>
        SharedVariableGroup[] SharedVariableGroups { get; set; }

        /// <summary>
        /// Returns the variable with the name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The variable, or null.</returns>
        SharedVariable GetVariable(string name);

        /// <summary>
        /// Writes the variables and groups into the serialized data.
        /// </summary>
        void Serialize();

        /// <summary>
        /// Rebuilds the variables and groups from the serialized data.
        /// </summary>
        /// <param name="force">Should they be rebuilt even if they already reflect the serialized data?</param>
        /// <returns>True if they were rebuilt.</returns>
        bool Deserialize(bool force);
    }
}
