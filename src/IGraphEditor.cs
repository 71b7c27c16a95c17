/*
 * Declares what a graph editor provides: the runtime graph, subgraph, node and transition types it
 * uses, its settings and error callback, and the operations for connecting, disconnecting, moving,
 * removing or replacing nodes, finding nodes or variables, and querying collapse state.
 */
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor
{
    public interface IGraphEditor
    {
        System.Action OnCheckForErrors { get; set; }
        bool IsTree { get; }
        Type GraphType { get; }
        Type SubgraphType { get; }
        Type NodeType { get; }
        string DefaultNodeDisplayName { get; }
        Type[] EventNodeTypes { get; }
        Type InitialEventNodeType { get; }
        Type TransitionFieldType { get; }
        GraphSettings Settings { get; }

        bool CanConnect(object output, object input);
        /// <summary>
        /// The ref flag lets the implementation set a value that the caller reads after the call
        /// returns, and the creation callback defaults to null, so callers may leave it out.
        /// </summary>
        bool Connect(ILogicNode output, ILogicNode input, ref bool dirtyNodeIndicies, Action<INodeConnection> onConnectionCreated = null);
        bool Disconnect(ILogicNode output, ILogicNode input);
        bool Move(ILogicNode parentNode);
        void Remove(ILogicNode node);
        void Remove(IEventNode node);
        int GetChildCount(ILogicNode node);
        bool ReplaceNode(ILogicNode currentNode, int stackedIndex, Type replacementType);
        ushort GetNodeIndex(object node);
        bool IsNodeHierarchyEnabled(ILogicNode node);
        List<GraphError> GetErrors();
        List<object> Find(string nodeSearch, SharedVariable variableSearch);
        bool IsComponentNode(object node);
        bool CanCollapse(object node);
        bool IsNodeHierarchyCollapsed(object node, bool checkSelf);
    }
}
