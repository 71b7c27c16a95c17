using Opsive.GraphDesigner.Runtime.Variables;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// A graph as the editor sees it. Implemented by a component on a GameObject or by a subgraph asset; every
    /// implementation is a UnityEngine.Object. LogicNodes[i].Index is i, LogicNodeProperties is parallel to LogicNodes and
    /// EventNodeProperties is parallel to EventNodes. Arrays may be null when empty.
    /// </summary>
    public interface IGraph
    {
        /// <summary>
        /// The display name of the graph.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The object that owns the graph: the GameObject of a component, or the asset itself.
        /// </summary>
        Object Parent { get; }
        /// <summary>
        /// Identifies the current runtime data: it changes whenever the graph data is created again.
        /// </summary>
        int UniqueID { get; }

        /// <summary>
        /// All of the logic nodes, ordered by their index.
        /// </summary>
        ILogicNode[] LogicNodes { get; }
        /// <summary>
        /// All of the event nodes.
        /// </summary>
        IEventNode[] EventNodes { get; }
        /// <summary>
        /// The editor properties of the logic nodes (parallel to LogicNodes).
        /// </summary>
        LogicNodeProperties[] LogicNodeProperties { get; set; }
        /// <summary>
        /// The editor properties of the event nodes (parallel to EventNodes).
        /// </summary>
        NodeProperties[] EventNodeProperties { get; set; }
        /// <summary>
        /// The node groups.
        /// </summary>
        GroupProperties[] GroupProperties { get; set; }
        /// <summary>
        /// The indexes of the disabled logic nodes.
        /// </summary>
        ushort[] DisabledLogicNodes { get; set; }
        /// <summary>
        /// The indexes of the disabled event nodes.
        /// </summary>
        ushort[] DisabledEventNodes { get; set; }
        /// <summary>
        /// The graph-scope variables.
        /// </summary>
        SharedVariable[] SharedVariables { get; set; }
        /// <summary>
        /// The groups of the graph-scope variables.
        /// </summary>
        SharedVariableGroup[] SharedVariableGroups { get; set; }

        /// <summary>
        /// Appends the logic node and assigns its index. The editor properties are appended by the editor.
        /// </summary>
        /// <param name="node">The node that should be added.</param>
        void AddNode(ILogicNode node);

        /// <summary>
        /// Appends the event node. The editor properties are appended by the editor.
        /// </summary>
        /// <param name="eventNode">The event node that should be added.</param>
        void AddNode(IEventNode eventNode);

        /// <summary>
        /// Is the node enabled?
        /// </summary>
        /// <param name="logicNode">Is the node a logic node (otherwise an event node)?</param>
        /// <param name="index">The index of the node.</param>
        /// <returns>True if the node is enabled.</returns>
        bool IsNodeEnabled(bool logicNode, int index);

        /// <summary>
        /// Is the node running?
        /// </summary>
        /// <param name="logicNode">Is the node a logic node (otherwise an event node)?</param>
        /// <param name="index">The index of the node.</param>
        /// <returns>True if the node is active.</returns>
        bool IsNodeActive(bool logicNode, int index);

        /// <summary>
        /// Copies the nodes, variables and editor properties of the other graph into this graph.
        /// </summary>
        /// <param name="other">The graph that should be copied.</param>
        void Clone(IGraph other);

        /// <summary>
        /// Writes the runtime objects into the serialized data.
        /// </summary>
        void Serialize();

        /// <summary>
        /// Rebuilds the runtime objects from the serialized data.
        /// </summary>
        /// <param name="force">Should the objects be rebuilt even if they are already built?</param>
        /// <returns>True if the objects were rebuilt.</returns>
        bool Deserialize(bool force = false);
    }

    /// <summary>
    /// A graph hosted by a component, which may point at a subgraph asset.
    /// </summary>
    public interface IGraphComponent : IGraph
    {
        /// <summary>
        /// The index of the component among the graph components of the same type on its GameObject.
        /// </summary>
        int Index { get; set; }
        /// <summary>
        /// The subgraph that the component uses (can be null).
        /// </summary>
        IGraph Subgraph { get; }
    }
}
