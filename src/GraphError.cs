using UnityEngine;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// Represents a validation error for a graph item.
    /// </summary>
    public struct GraphError
    {
        [Tooltip("The object that contains the error.")] public object Target;
        [Tooltip("The description of the error.")] public string Description;

        /// <summary>
        /// Pairs a graph item with the message that describes why it failed validation.
        /// </summary>
        public GraphError(object target, string description)
        {
            Target = target;
            Description = description;
        }
    }
}
