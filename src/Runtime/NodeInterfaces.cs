using System;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// A runtime logic node (a task or a state). Node types are created with a parameterless constructor and then Reset.
    /// </summary>
    public interface ILogicNode
    {
        /// <summary>
        /// The position of the node within IGraph.LogicNodes.
        /// </summary>
        ushort Index { get; set; }
        /// <summary>
        /// The index that the runtime uses for the node.
        /// </summary>
        ushort RuntimeIndex { get; }

        /// <summary>
        /// Restores the default values of the node.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// A logic node of a tree graph.
    /// </summary>
    public interface ITreeLogicNode : ILogicNode
    {
        /// <summary>
        /// The index of the parent node (ushort.MaxValue when the node has no parent).
        /// </summary>
        ushort ParentIndex { get; set; }
        /// <summary>
        /// The position of the node among the children of its parent.
        /// </summary>
        ushort SiblingIndex { get; }
    }

    /// <summary>
    /// A tree node that can have children.
    /// </summary>
    public interface IParentNode : ILogicNode
    {
        /// <summary>
        /// The maximum number of children.
        /// </summary>
        int MaxChildCount { get; }
    }

    /// <summary>
    /// A logic node that contains other nodes.
    /// </summary>
    public interface IContainerNode : ILogicNode
    {
        /// <summary>
        /// The contained nodes (can be null).
        /// </summary>
        ILogicNode[] Nodes { get; }

        /// <summary>
        /// Adds a node to the container.
        /// </summary>
        /// <param name="obj">The type of the node that should be added, or the node itself.</param>
        void Add(object obj);
    }

    /// <summary>
    /// A logic node of a non-tree graph whose outgoing links are connection objects.
    /// </summary>
    public interface IGraphLogicNode : ILogicNode
    {
        /// <summary>
        /// The outgoing connections of the node.
        /// </summary>
        INodeConnection[] Connections { get; }
    }

    /// <summary>
    /// A logic node that can be picked by clicking it in the graph.
    /// </summary>
    public interface IInspectorSelectableNode : ILogicNode
    {
    }

    /// <summary>
    /// The runtime link between two logic nodes of a non-tree graph.
    /// </summary>
    public interface INodeConnection
    {
        /// <summary>
        /// The index of the target node (ushort.MaxValue when unconnected).
        /// </summary>
        ushort TargetNodeIndex { get; }
    }

    /// <summary>
    /// An event node: the entry point of a branch.
    /// </summary>
    public interface IEventNode
    {
        /// <summary>
        /// The index of the logic node that the event node is connected to (ushort.MaxValue when unconnected).
        /// </summary>
        ushort ConnectedIndex { get; set; }
    }

    /// <summary>
    /// A node that stands in for a node type whose script has just been generated.
    /// </summary>
    public interface IPlaceholderNode
    {
        /// <summary>
        /// The full name of the type that should replace the placeholder.
        /// </summary>
        string TargetType { get; set; }
    }

    /// <summary>
    /// A template that generates the script of a new node type.
    /// </summary>
    public interface INodeTemplate
    {
        /// <summary>
        /// The base type of the generated node.
        /// </summary>
        Type BaseType { get; }
        /// <summary>
        /// Does the template generate a logic node (otherwise an event node)?
        /// </summary>
        bool IsLogicNode { get; }

        /// <summary>
        /// Returns the source of the new node class.
        /// </summary>
        /// <param name="name">The name of the class.</param>
        /// <returns>The C# source.</returns>
        string GetScript(string name);
    }
}
