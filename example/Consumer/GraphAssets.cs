// The example consumer's graph component and subgraph asset, and the play-mode walk of a graph.
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// A graph of this product: the editor rules may replace its node arrays.
    /// </summary>
    public interface IEditableGraph : IGraph
    {
        /// <summary>
        /// The new keyword hides IGraph's members with settable ones, so GraphEditor.Remove and
        /// ReplaceNode can assign whole new arrays.
        /// </summary>
        new ILogicNode[] LogicNodes { get; set; }
        new IEventNode[] EventNodes { get; set; }
    }

    /// <summary>
    /// A graph on a GameObject. Its nodes come from its subgraph asset when it has one.
    /// </summary>
    public abstract class GraphComponent : MonoBehaviour, IGraphComponent, IEditableGraph, ISharedVariableContainer
    {
        /// <summary>
        /// This is the saved form of the component's own model, which Serialize writes and Build
        /// reads.
        /// </summary>
        [SerializeField] [HideInInspector] private GraphStore m_Data;
        [SerializeField] [HideInInspector] private int m_Index;
        /// <summary>
        /// The live model is not saved by Unity; Build recreates it from m_Data the first time Own
        /// is read.
        /// </summary>
        [NonSerialized] private GraphModel m_Model;

        protected abstract Subgraph SubgraphAsset { get; }

        private GraphModel Own { get { if (m_Model == null) { Build(); } return m_Model; } }
        /// <summary>
        /// Node data is routed to the subgraph asset's model whenever one is set, and to the
        /// component's own model otherwise.
        /// </summary>
        private GraphModel Data { get => SubgraphAsset != null ? SubgraphAsset.Model : Own; }

        public GraphStore SavedData { get => m_Data; }
        public int Index { get => m_Index; set => m_Index = value; }
        public IGraph Subgraph { get => SubgraphAsset; }
        /// <summary>
        /// The name always belongs to the component's own model, even when its nodes come from a
        /// subgraph.
        /// </summary>
        public string Name { get => Own.Name; set => Own.Name = value; }
        public UnityEngine.Object Parent { get => gameObject; }
        public int UniqueID { get => Data.UniqueID; }
        public ILogicNode[] LogicNodes { get => Data.LogicNodes; set => Data.LogicNodes = value; }
        public IEventNode[] EventNodes { get => Data.EventNodes; set => Data.EventNodes = value; }
        public LogicNodeProperties[] LogicNodeProperties { get => Data.LogicNodeProperties; set => Data.LogicNodeProperties = value; }
        public NodeProperties[] EventNodeProperties { get => Data.EventNodeProperties; set => Data.EventNodeProperties = value; }
        public GroupProperties[] GroupProperties { get => Data.GroupProperties; set => Data.GroupProperties = value; }
        public ushort[] DisabledLogicNodes { get => Data.DisabledLogicNodes; set => Data.DisabledLogicNodes = value; }
        public ushort[] DisabledEventNodes { get => Data.DisabledEventNodes; set => Data.DisabledEventNodes = value; }
        /// <summary>
        /// Shared variables also stay on the component's own model rather than following the
        /// subgraph.
        /// </summary>
        public SharedVariable[] SharedVariables { get => Own.SharedVariables; set => Own.SharedVariables = value; }
        public SharedVariableGroup[] SharedVariableGroups { get => Own.SharedVariableGroups; set => Own.SharedVariableGroups = value; }
        public SharedVariable.SharingScope VariableScope { get => SharedVariable.SharingScope.Graph; }

        public void AddNode(ILogicNode node) { Data.AddNode(node); }
        public void AddNode(IEventNode node) { Data.AddNode(node); }
        public bool IsNodeEnabled(bool logicNode, int index) { return Data.IsNodeEnabled(logicNode, index); }
        /// <summary>
        /// Only logic nodes can be active, and only in play mode, when the index equals the node
        /// Update last moved to.
        /// </summary>
        public bool IsNodeActive(bool logicNode, int index) { return Application.isPlaying && logicNode && Data.ActiveNode == index; }
        public SharedVariable GetVariable(string name) { return Own.GetVariable(name); }

        public void Clone(IGraph other)
        {
            // The current name is kept across the copy, so cloning replaces the graph's contents
            // but not its name; Serialize then saves the result.
            var name = Name;
            m_Model = GraphModel.Copy(other);
            m_Model.Name = name;
            Serialize();
        }

        public void Serialize()
        {
            // The component saves its own model, then asks the subgraph asset to save its model
            // too.
            m_Data = Own.Save();
            if (SubgraphAsset != null) {
                SubgraphAsset.Serialize();
            }
        }

        public bool Deserialize(bool force = false)
        {
            // The subgraph is reloaded first in any case; when the own model already exists and
            // force is false, only the subgraph's result is returned.
            var subgraphBuilt = SubgraphAsset != null && SubgraphAsset.Deserialize(force);
            if (m_Model != null && !force) {
                return subgraphBuilt;
            }
            Build();
            return true;
        }

        /// <summary>
        /// A change made in the inspector: the graph's variables follow its subgraph, or are cleared without one.
        /// </summary>
        protected void OnValidate()
        {
            Opsive.GraphDesigner.Editor.VariableUtility.SyncSubgraphVariables(this);
        }

        private void Build()
        {
            // Loading from m_Data makes the model that Own returns; with no saved data the new
            // model is named from the component's type below.
            m_Model = GraphModel.Load(m_Data);
            if (m_Data == null) {
                // A new graph is named after its type: "TreeGraph" becomes "Tree Graph".
                m_Model.Name = System.Text.RegularExpressions.Regex.Replace(GetType().Name, "(?<=[a-z])(?=[A-Z])", " ");
            }
        }

        /// <summary>
        /// In play mode the graph runs: the node its first event starts moves on every frame.
        /// </summary>
        private void Update()
        {
            if (Application.isPlaying) {
                // Each frame the active node advances one step, and ActiveNode keeps the result
                // for IsNodeActive and the next frame's call.
                Data.ActiveNode = Runner.Next(this, Data.ActiveNode);
            }
        }

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// A graph kept in an asset, which graph components can point at.
    /// </summary>
    public abstract class Subgraph : ScriptableObject, IEditableGraph, ISharedVariableContainer
    {
        [SerializeField] [HideInInspector] private GraphStore m_Data;
        [NonSerialized] private GraphModel m_Model;

        /// <summary>
        /// The model is loaded from m_Data on first access, the same lazy pattern as
        /// GraphComponent.Own.
        /// </summary>
        internal GraphModel Model { get { if (m_Model == null) { m_Model = GraphModel.Load(m_Data); } return m_Model; } }

        public GraphStore SavedData { get => m_Data; }
        public string Name { get => Model.Name; set => Model.Name = value; }
        public UnityEngine.Object Parent { get => this; }
        public int UniqueID { get => Model.UniqueID; }
        public ILogicNode[] LogicNodes { get => Model.LogicNodes; set => Model.LogicNodes = value; }
        public IEventNode[] EventNodes { get => Model.EventNodes; set => Model.EventNodes = value; }
        public LogicNodeProperties[] LogicNodeProperties { get => Model.LogicNodeProperties; set => Model.LogicNodeProperties = value; }
        public NodeProperties[] EventNodeProperties { get => Model.EventNodeProperties; set => Model.EventNodeProperties = value; }
        public GroupProperties[] GroupProperties { get => Model.GroupProperties; set => Model.GroupProperties = value; }
        public ushort[] DisabledLogicNodes { get => Model.DisabledLogicNodes; set => Model.DisabledLogicNodes = value; }
        public ushort[] DisabledEventNodes { get => Model.DisabledEventNodes; set => Model.DisabledEventNodes = value; }
        /// <summary>
        /// Unlike GraphComponent, the asset keeps its shared variables in the same model as its
        /// nodes.
        /// </summary>
        public SharedVariable[] SharedVariables { get => Model.SharedVariables; set => Model.SharedVariables = value; }
        public SharedVariableGroup[] SharedVariableGroups { get => Model.SharedVariableGroups; set => Model.SharedVariableGroups = value; }
        public SharedVariable.SharingScope VariableScope { get => SharedVariable.SharingScope.Graph; }

        public void AddNode(ILogicNode node) { Model.AddNode(node); }
        public void AddNode(IEventNode node) { Model.AddNode(node); }
        public bool IsNodeEnabled(bool logicNode, int index) { return Model.IsNodeEnabled(logicNode, index); }
        public bool IsNodeActive(bool logicNode, int index) { return Application.isPlaying && logicNode && Model.ActiveNode == index; }
        public SharedVariable GetVariable(string name) { return Model.GetVariable(name); }

        public void Clone(IGraph other)
        {
            var name = Name;
            m_Model = GraphModel.Copy(other);
            m_Model.Name = name;
            Serialize();
        }

        /// <summary>
        /// Unlike GraphComponent.Serialize, this saves only the asset's own model.
        /// </summary>
        public void Serialize() { m_Data = Model.Save(); }

        public bool Deserialize(bool force = false)
        {
            // Returning false tells the caller nothing was reloaded, which
            // GraphComponent.Deserialize passes on.
            if (m_Model != null && !force) {
                return false;
            }
            m_Model = GraphModel.Load(m_Data);
            return true;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// The play-mode walk of a graph: from the initial event's node, one step a frame along the first
    /// enabled link, back to the start at the end.
    /// </summary>
    public static class Runner
    {
        public static ushort Next(IGraph graph, ushort current)
        {
            var nodes = graph.LogicNodes;
            // A missing or empty node list gives MaxValue, meaning no node is active.
            if (nodes == null || nodes.Length == 0) {
                return ushort.MaxValue;
            }
            // MaxValue or any other index past the end skips stepping and falls through to the
            // restart below.
            if (current < nodes.Length) {
                var node = nodes[current];
                var next = -1;
                for (int i = 0; i < nodes.Length; ++i) {
                    // Among enabled TreeTask nodes whose ParentIndex is the current node, the one
                    // with the lowest SiblingIndex wins: children at indexes 4 (sibling 1) and 6
                    // (sibling 0) give 6.
                    if (nodes[i] is TreeTask child && child.ParentIndex == current && graph.IsNodeEnabled(true, i) &&
                        (next < 0 || child.SiblingIndex < (nodes[next] as TreeTask).SiblingIndex)) {
                        next = i;
                    }
                }
                if (next >= 0) {
                    return (ushort)next;
                }
                // When there are no children, the first enabled transition whose target is in
                // range is followed, so the MaxValue marker fails the bounds test.
                if (node is FreeNode state && state.Connections != null) {
                    foreach (var connection in state.Connections) {
                        if (connection.TargetNodeIndex < nodes.Length && graph.IsNodeEnabled(true, connection.TargetNodeIndex)) {
                            return connection.TargetNodeIndex;
                        }
                    }
                }
            }
            if (graph.EventNodes != null) {
                for (int i = 0; i < graph.EventNodes.Length; ++i) {
                    // The walk restarts at the node of the first enabled Start event with an
                    // in-range connection; its enabled check uses the event's place i in
                    // EventNodes.
                    if (graph.EventNodes[i] is Start && graph.EventNodes[i].ConnectedIndex < nodes.Length && graph.IsNodeEnabled(false, i)) {
                        return graph.EventNodes[i].ConnectedIndex;
                    }
                }
            }
            // With no usable Start event, MaxValue is returned, and the next frame tries the
            // restart again.
            return ushort.MaxValue;
        }
    }
}
