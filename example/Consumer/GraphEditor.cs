// The example consumer's graph rules shared by both kinds of graph, and its settings assets.
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The rules both kinds of graph share: indexes, removal, enabled and collapsed states, errors and find.
    /// The kinds differ in how nodes link (parent index or connections).
    /// </summary>
    public abstract class GraphEditor : IGraphEditor
    {
        protected readonly GraphWindow m_Window;

        public Action OnCheckForErrors { get; set; }
        public abstract bool IsTree { get; }
        public abstract Type GraphType { get; }
        public abstract Type SubgraphType { get; }
        public abstract Type NodeType { get; }
        public string DefaultNodeDisplayName { get => string.Empty; }
        public abstract Type[] EventNodeTypes { get; }
        public Type InitialEventNodeType { get => typeof(Start); }
        public abstract Type TransitionFieldType { get; }
        public abstract GraphSettings Settings { get; }

        protected IEditableGraph Graph { get => m_Window.Graph as IEditableGraph; }

        protected GraphEditor(GraphWindow window)
        {
            m_Window = window;
            // Errors are checked again whenever a graph is loaded, the graph saved or the settings changed, until the window closes.
            window.OnGraphChange += (graph) => OnCheckForErrors?.Invoke();
            Action<IGraph> onSerialized = (graph) => { if (graph == Graph) { OnCheckForErrors?.Invoke(); } };
            Action onSettingsChanged = () => OnCheckForErrors?.Invoke();
            GraphEventHandler.RegisterEvent(GraphEventType.GraphSerialized, onSerialized);
            GraphEventHandler.RegisterEvent(GraphEventType.SettingsChanged, onSettingsChanged);
            window.OnWindowClose += () => {
                GraphEventHandler.UnregisterEvent(GraphEventType.GraphSerialized, onSerialized);
                GraphEventHandler.UnregisterEvent(GraphEventType.SettingsChanged, onSettingsChanged);
            };
        }

        public abstract bool CanConnect(object output, object input);
        public abstract bool Connect(ILogicNode output, ILogicNode input, ref bool dirtyNodeIndicies, Action<INodeConnection> onConnectionCreated = null);
        public abstract bool Disconnect(ILogicNode output, ILogicNode input);
        public abstract bool Move(ILogicNode parentNode);
        public abstract int GetChildCount(ILogicNode node);
        public abstract bool CanCollapse(object node);
        /// <summary>
        /// The node above this one (its parent), or null.
        /// </summary>
        protected abstract ILogicNode GetParent(ILogicNode node);
        /// <summary>
        /// Mends the links after the node at the index was removed and the later nodes moved down one.
        /// </summary>
        protected abstract void RemoveLinks(ushort removedIndex);
        /// <summary>
        /// Gives the replacement node the links of the node it replaces.
        /// </summary>
        protected abstract void CopyLinks(ILogicNode from, ILogicNode to);
        protected abstract void AddErrors(List<GraphError> errors);

        /// <summary>
        /// Removes the logic node with its properties; later nodes move down one index.
        /// </summary>
        public void Remove(ILogicNode node)
        {
            var index = node.Index;
            var nodes = Graph.LogicNodes;
            if (nodes == null || index >= nodes.Length || nodes[index] != node) {
                return;
            }
            Graph.LogicNodes = RemoveAt(nodes, index);
            if (Graph.LogicNodeProperties != null && index < Graph.LogicNodeProperties.Length) {
                Graph.LogicNodeProperties = RemoveAt(Graph.LogicNodeProperties, index);
            }
            Graph.DisabledLogicNodes = RemoveIndex(Graph.DisabledLogicNodes, index);
            for (int i = index; i < Graph.LogicNodes.Length; ++i) {
                Graph.LogicNodes[i].Index = (ushort)i;
            }
            RemoveLinks(index);
            OnCheckForErrors?.Invoke();
        }

        /// <summary>
        /// Removes the event node with its properties.
        /// </summary>
        public void Remove(IEventNode node)
        {
            var index = GetNodeIndex(node);
            if (index == ushort.MaxValue) {
                return;
            }
            Graph.EventNodes = RemoveAt(Graph.EventNodes, index);
            if (Graph.EventNodeProperties != null && index < Graph.EventNodeProperties.Length) {
                Graph.EventNodeProperties = RemoveAt(Graph.EventNodeProperties, index);
            }
            Graph.DisabledEventNodes = RemoveIndex(Graph.DisabledEventNodes, index);
            OnCheckForErrors?.Invoke();
        }

        /// <summary>
        /// Puts a node of the new type in place of the node (or of its contained node at stackedIndex).
        /// </summary>
        public bool ReplaceNode(ILogicNode currentNode, int stackedIndex, Type replacementType)
        {
            if (stackedIndex >= 0) {
                var stack = currentNode as TaskStack;
                if (stack == null || stack.Tasks == null || stackedIndex >= stack.Tasks.Length || !typeof(StackableTask).IsAssignableFrom(replacementType)) {
                    return false;
                }
                var task = Activator.CreateInstance(replacementType, true) as StackableTask;
                task.Reset();
                stack.Tasks[stackedIndex] = task;
                return true;
            }
            if (!NodeType.IsAssignableFrom(replacementType) || replacementType.IsAbstract) {
                return false;
            }
            var replacement = Activator.CreateInstance(replacementType, true) as ILogicNode;
            replacement.Reset();
            replacement.Index = currentNode.Index;
            CopyLinks(currentNode, replacement);
            Graph.LogicNodes[currentNode.Index] = replacement;
            return true;
        }

        /// <summary>
        /// A logic node's index is its place in LogicNodes; an event node's is its place in EventNodes.
        /// </summary>
        public ushort GetNodeIndex(object node)
        {
            if (node is ILogicNode logicNode) {
                return logicNode.Index;
            }
            var eventNodes = Graph == null ? null : Graph.EventNodes;
            var index = eventNodes == null ? -1 : Array.IndexOf(eventNodes, node as IEventNode);
            return index < 0 ? ushort.MaxValue : (ushort)index;
        }

        /// <summary>
        /// A node is enabled when neither it nor a node above it is disabled.
        /// </summary>
        public bool IsNodeHierarchyEnabled(ILogicNode node)
        {
            if (Graph == null || Graph.LogicNodes == null) {
                return true;
            }
            for (var count = 0; node != null && count <= Graph.LogicNodes.Length; node = GetParent(node), ++count) {
                if (!Graph.IsNodeEnabled(true, node.Index)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A node is hidden when a node above it is collapsed (or itself, when checkSelf).
        /// </summary>
        public bool IsNodeHierarchyCollapsed(object node, bool checkSelf)
        {
            if (Graph == null || (node is ILogicNode && Graph.LogicNodes == null)) {
                return false;
            }
            if (node is IEventNode) {
                var index = GetNodeIndex(node);
                var eventProperties = Graph.EventNodeProperties;
                return checkSelf && eventProperties != null && index < eventProperties.Length && eventProperties[index].Collapsed;
            }
            var logicNode = node as ILogicNode;
            if (logicNode != null && !checkSelf) {
                logicNode = GetParent(logicNode);
            }
            for (var count = 0; logicNode != null && count <= Graph.LogicNodes.Length; logicNode = GetParent(logicNode), ++count) {
                var properties = Graph.LogicNodeProperties;
                if (properties != null && logicNode.Index < properties.Length && properties[logicNode.Index].Collapsed) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The errors of the graph; none when the settings turn the check off.
        /// </summary>
        public List<GraphError> GetErrors()
        {
            var errors = new List<GraphError>();
            if (Graph == null || !Settings.CheckForErrors) {
                return errors;
            }
            if (Graph.EventNodes != null) {
                for (int i = 0; i < Graph.EventNodes.Length; ++i) {
                    if (Graph.EventNodes[i].ConnectedIndex == ushort.MaxValue && Graph.IsNodeEnabled(false, i)) {
                        errors.Add(new GraphError(Graph.EventNodes[i], ObjectNames.NicifyVariableName(Graph.EventNodes[i].GetType().Name) + " is not connected to a node."));
                    }
                }
            }
            AddErrors(errors);
            return errors;
        }

        /// <summary>
        /// True if an event node starts at the node.
        /// </summary>
        protected bool HasEvent(ILogicNode node)
        {
            if (Graph.EventNodes != null) {
                foreach (var eventNode in Graph.EventNodes) {
                    if (eventNode.ConnectedIndex == node.Index) {
                        return true;
                    }
                }
            }
            return false;
        }

        protected string NodeName(ILogicNode node)
        {
            var properties = Graph.LogicNodeProperties;
            if (properties != null && node.Index < properties.Length && !string.IsNullOrEmpty(properties[node.Index].DisplayName)) {
                return properties[node.Index].DisplayName;
            }
            return ObjectNames.NicifyVariableName(node.GetType().Name);
        }

        /// <summary>
        /// The nodes whose name contains the search text and that use the searched variable.
        /// </summary>
        public List<object> Find(string nodeSearch, SharedVariable variableSearch)
        {
            var found = new List<object>();
            var searchName = !string.IsNullOrEmpty(nodeSearch);
            var searchVariable = variableSearch != null && !string.IsNullOrEmpty(variableSearch.Name);
            if (Graph == null || (!searchName && !searchVariable)) {
                return found;
            }
            if (Graph.LogicNodes != null) {
                foreach (var node in Graph.LogicNodes) {
                    if ((!searchName || NodeName(node).IndexOf(nodeSearch, StringComparison.OrdinalIgnoreCase) >= 0) && (!searchVariable || UsesVariable(node, variableSearch))) {
                        found.Add(node);
                    }
                }
            }
            if (Graph.EventNodes != null && !searchVariable) {
                foreach (var eventNode in Graph.EventNodes) {
                    if (ObjectNames.NicifyVariableName(eventNode.GetType().Name).IndexOf(nodeSearch, StringComparison.OrdinalIgnoreCase) >= 0) {
                        found.Add(eventNode);
                    }
                }
            }
            return found;
        }

        private static bool UsesVariable(object node, SharedVariable search)
        {
            foreach (var field in node.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (field.GetValue(node) is SharedVariable variable && variable.Name == search.Name &&
                    (search.Scope == SharedVariable.SharingScope.All || search.Scope == variable.Scope)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stacks of tasks run as one component.
        /// </summary>
        public bool IsComponentNode(object node)
        {
            return node is IContainerNode;
        }

        protected static T[] RemoveAt<T>(T[] array, int index)
        {
            var result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            return result;
        }

        /// <summary>
        /// Drops the removed index from a list of indexes and moves the later ones down.
        /// </summary>
        private static ushort[] RemoveIndex(ushort[] indexes, ushort removed)
        {
            if (indexes == null) {
                return null;
            }
            var result = new List<ushort>();
            foreach (var index in indexes) {
                if (index != removed) {
                    result.Add(index > removed ? (ushort)(index - 1) : index);
                }
            }
            return result.Count == 0 ? null : result.ToArray();
        }
    }

    /// <summary>
    /// Finds or makes a settings asset.
    /// </summary>
    public static class SettingsAsset
    {
        public static T Get<T>(ref T instance, string path) where T : GraphSettings
        {
            if (instance == null) {
                instance = AssetDatabase.LoadAssetAtPath<T>(path);
            }
            if (instance == null) {
                instance = ScriptableObject.CreateInstance<T>();
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(AssetDatabase.ProjectRoot, path)));
                AssetDatabase.CreateAsset(instance, path);
            }
            return instance;
        }
    }
}
