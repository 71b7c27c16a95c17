using Opsive.GraphDesigner.Editor.Controls.WatchedFields;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Editor.Manipulators;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Views
{
    /// <summary>
    /// Contains all of the graph elements such as the nodes and the connections between them.
    /// </summary>
    public class GraphView : VisualElement
    {
        private GraphWindow m_GraphWindow;
        public GraphWindow GraphWindow { get { return m_GraphWindow; } }
        protected GridBackground m_GridBackground;
        public GridBackground GridBackground { get { return m_GridBackground; } }
        protected VisualElement m_ContentViewContainer;
        public VisualElement ContentViewContainer { get { return m_ContentViewContainer; } }
        protected ResizableArray<LogicNode> m_Nodes;
        protected ResizableArray<Connection> m_Connections;
        protected ResizableArray<IConnectionSlot> m_Slots;
        protected ResizableArray<NodeGroup> m_NodeGroups;
        protected ResizableArray<EventNode> m_EventNodes;
        protected ResizableArray<GraphElement> m_GraphElements;
        public ResizableArray<GraphElement> GraphElements { get { return m_GraphElements; } }
        private Label m_StatusLabel;
        private VisualElement m_NodeDescriptionContainer;
        private Label m_NodeDescriptionLabel;
        private readonly Dictionary<int, VisualElement> m_ContainerLayers;
        private List<ISelectable> m_Selection;
        private CopiedGraph m_CopiedGraph;
        private Dictionary<ushort, LogicNode> m_NodeByNodeIndex;
        private Dictionary<string, EditorNode> m_NodeByGuid;
        private Dictionary<ushort, List<LogicNode>> m_NodeChildrenByNodeIndex;
        private Dictionary<string, NodeGroup> m_NodeGroupByGuid;
        private List<object> m_FoundNodes;
        private Vector2? m_FocusPosition;
        public ITransform ViewTransform { get { return m_ContentViewContainer.transform; } }
        private const float c_FocusOffset = 30;
        private const float c_InitialEventNodeOffset = 70;
        private const float c_InitialAttachedEventNodeOffset = 32;

        private float m_SelectionTime;

        public List<ISelectable> Selection { get { return m_Selection; } }
        public Dictionary<ushort, LogicNode> NodeByNodeIndex { get { return m_NodeByNodeIndex; } }
        public Dictionary<string, EditorNode> NodeByGuid { get { return m_NodeByGuid; } }
        public ResizableArray<Connection> Connections { get { return m_Connections; } }
        public ResizableArray<LogicNode> Nodes { get { return m_Nodes; } }
        public ResizableArray<EventNode> EventNodes { get { return m_EventNodes; } }

        public Action OnGraphChange { get; set; }
        public Action OnViewTransformChange { get; set; }
        public Func<bool> OnCanShowContextMenu { get; set; }
        public float InitialAttachedEventNodeOffset { get { return c_InitialAttachedEventNodeOffset; } }

        /// <summary>
        /// Initializes the GraphView.
        /// </summary>
        /// <param name="graphWindow">A reference to the graph window.</param>
        public GraphView(GraphWindow graphWindow)
        {
            m_GraphWindow = graphWindow;
            m_Nodes = new ResizableArray<LogicNode>();
            m_Connections = new ResizableArray<Connection>();
            m_Slots = new ResizableArray<IConnectionSlot>();
            m_NodeGroups = new ResizableArray<NodeGroup>();
            m_EventNodes = new ResizableArray<EventNode>();
            m_GraphElements = new ResizableArray<GraphElement>();
            m_ContainerLayers = new Dictionary<int, VisualElement>();
            m_Selection = new List<ISelectable>();
            m_NodeByNodeIndex = new Dictionary<ushort, LogicNode>();
            m_NodeByGuid = new Dictionary<string, EditorNode>();
            m_NodeChildrenByNodeIndex = new Dictionary<ushort, List<LogicNode>>();
            m_NodeGroupByGuid = new Dictionary<string, NodeGroup>();

            focusable = true;

            // The grid and container graph elements should be added before any graph elements are added.
            Add(m_GridBackground = new GridBackground(this));

            // GroupTransform lets the whole content be panned and zoomed through a single
            // transform. Picking is ignored so clicks reach the layers and the view.
            m_ContentViewContainer = new VisualElement() { name = "contentViewContainer", pickingMode = PickingMode.Ignore, usageHints = UsageHints.GroupTransform };
            // Placing the origin at the top-left makes scale act around (0, 0), which the position
            // math in GetFocusPosition and MoveSelectedElements assumes.
            m_ContentViewContainer.style.transformOrigin = new StyleTransformOrigin(new TransformOrigin(0, 0));
            m_ContentViewContainer.focusable = true;
            Add(m_ContentViewContainer);

            // Used to display messages within the graph.
            m_StatusLabel = new Label();
            m_StatusLabel.name = "status-label";
            if (!EditorGUIUtility.isProSkin) {
                m_StatusLabel.AddToClassList("status-label-light");
            }
            // The default was changed from 0.2 to 0 - this changes the color back.
            EventCallback<GeometryChangedEvent> callback = null;
            callback = (c) =>
            {
                var currentColor = m_StatusLabel.resolvedStyle.color;
                // The alpha is forced to 0.9 and the resolved RGB is kept.
                currentColor.a = 0.9f;
                m_StatusLabel.style.color = currentColor;
                m_StatusLabel.UnregisterCallback<GeometryChangedEvent>(callback);
            };
            m_StatusLabel.RegisterCallback<GeometryChangedEvent>(callback);

            // The label should be added before any graph elements so it stays at the bottom.
            Add(m_StatusLabel);

            UpdateStatusText();

            // Used to display the node description.
            m_NodeDescriptionContainer = new VisualElement();
            m_NodeDescriptionContainer.name = "node-description";
            m_NodeDescriptionContainer.AddToClassList((EditorGUIUtility.isProSkin ? "node-description-dark" : "node-description-light"));
            m_NodeDescriptionContainer.style.display = DisplayStyle.None;
            Add(m_NodeDescriptionContainer);
            m_NodeDescriptionLabel = new Label();
            m_NodeDescriptionLabel.name = "node-description-label";
            m_NodeDescriptionContainer.Add(m_NodeDescriptionLabel);

            // Flex Grow will allow the GraphView to stretch accross the editor window.
            AddToClassList("flex-grow");

            OnViewTransformChange += OnViewTransformChanged;
            m_GraphWindow.OnSelectionChange += OnSelectionChanged;
            m_GraphWindow.OnWindowClose += OnDestroy;

            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            RegisterCallback<ValidateCommandEvent>(OnValidCommand);
            RegisterCallback<ExecuteCommandEvent>(OnExecuteCommand);
            RegisterCallback<ContextualMenuPopulateEvent>(BuildContextualMenu);
            RegisterCallback<MouseDownEvent>(OnMouseDown);
            RegisterCallback<KeyDownEvent>(OnKeyDown);

            GraphEventHandler.RegisterEvent(GraphEventType.SettingsChanged, UpdateNodeDescription);
            GraphEventHandler.RegisterEvent(GraphEventType.StackedNodeChanged, UpdateNodeDescription);
        }

        /// <summary>
        /// Called when the GraphView geometry has changed.
        /// </summary>
        /// <param name="c">The geometry changed event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            // Add the scroll controls. This is done when the view geometry has changed to ensure that all of the events get propagated properly. This is because the zoomer event-
            // trickles down, which means the root element will intercept the event first and prevent the child callback from firing if it is registered first. By registering
            // the callback after the gemoetry has changed we can eliminate this problem.
            this.AddManipulator(new ContentZoomer() { minScale = Constants.MinScaleAmount, maxScale = Constants.MaxScaleAmount });
            this.AddManipulator(new ContentDragger(this, true));
            this.AddManipulator(new RectangleSelector(this));
            this.AddManipulator(new ContextualMenuManipulator(null));


            // When focusing on the graph leave a gap from the top. This takes into the account the graph controls and events.
            if (m_FocusPosition != null) {
                m_GraphWindow.EditorData.GraphPosition = GetFocusPosition(m_FocusPosition.Value);
                ViewTransform.position = m_GraphWindow.EditorData.GraphPosition;
                m_FocusPosition = null;
            }

            // Don't need to listen anymore.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Adds the specified element to the list of element types.
        /// </summary>
        /// <param name="element">The element to add to the list of element types.</param>
        public void AddElement(object element)
        {
            // An element can fall into only one typed list. Any element that is also a
            // GraphElement is additionally tracked and placed on its layer.
            if (element is LogicNode) {
                m_Nodes.Add(element);
            } else if (element is Connection) {
                m_Connections.Add(element);
            } else if (element is IConnectionSlot) {
                m_Slots.Add(element);
            } else if (element is NodeGroup) {
                m_NodeGroups.Add(element);
            } else if (element is EventNode) {
                m_EventNodes.Add(element);
            }
            if (element is GraphElement) {
                m_GraphElements.Add(element);
                AddGraphElement(element as GraphElement);
            }
        }
        private void AddGraphElement(GraphElement graphElement)
        {
            var index = graphElement.Layer;
            if (!m_ContainerLayers.ContainsKey(index)) {
                AddLayer(index);
            }

            GetLayer(index).Add(graphElement);
        }
        public void AddLayer(int index)
        {
            var layer = new VisualElement() { name = "layer", pickingMode = PickingMode.Position };
            AddLayer(layer, index);
        }
        private void AddLayer(VisualElement layer, int index)
        {
            // Layers are addressed by index, and Insert needs every lower index to exist already.
            // Any missing layers between the current child count and the requested index are
            // created first. For example, asking for layer 3 when only layer 0 exists creates
            // layers 1 and 2 before inserting layer 3.
            for (int i = m_ContentViewContainer.childCount; i < index; i++) {
                AddLayer(i);
            }

            m_ContentViewContainer.Insert(index, layer);
            m_ContainerLayers.Add(index, layer);
        }
        private VisualElement GetLayer(int index)
        {
            return m_ContainerLayers[index];
        }

        /// <summary>
        /// Loads the specified graph onto the GraphView.
        /// </summary>
        public void LoadGraph()
        {
            // Clear out the graph before loading a new graph.
            ClearGraph();
            m_GraphWindow.VariableInspector.Refresh();
            if (m_GraphWindow.Graph == null) {
                return;
            }

            var modified = false;
            if (m_GraphWindow.Graph.GroupProperties != null) {
                for (int i = 0; i < m_GraphWindow.Graph.GroupProperties.Length; ++i) {
                    CreateNodeGroup(m_GraphWindow.Graph.GroupProperties[i], false);
                }
            }

            if (m_GraphWindow.Graph.LogicNodes != null) {
                for (int i = 0; i < m_GraphWindow.Graph.LogicNodes.Length; ++i) {
                    // If there are any placeholder nodes then replace them.
                    if (!Application.isPlaying) {
                        var placeholderNode = m_GraphWindow.Graph.LogicNodes[i] as IPlaceholderNode;
                        if (placeholderNode != null) {
                            // Replace the node with the actual target node.
                            var targetType = TypeUtility.GetType(placeholderNode.TargetType);
                            if (targetType != null && m_GraphWindow.GraphEditor.ReplaceNode(m_GraphWindow.Graph.LogicNodes[i], -1, targetType)) {
                                modified = true;
                            }
                        } else {
                            var container = m_GraphWindow.Graph.LogicNodes[i] as IContainerNode;
                            if (container != null && container.Nodes != null) {
                                // If there are any inner-nodes then replace them.
                                for (int j = 0; j < container.Nodes.Length; ++j) {
                                    var innerPlaceholderNode = container.Nodes[j] as IPlaceholderNode;
                                    if (innerPlaceholderNode != null) {
                                        var targetType = TypeUtility.GetType(innerPlaceholderNode.TargetType);
                                        if (targetType != null && m_GraphWindow.GraphEditor.ReplaceNode(m_GraphWindow.Graph.LogicNodes[i], j, targetType)) {
                                            modified = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A single | is used so LoadNode always runs, even once modified is already
                    // true.
                    modified = LoadNode(m_GraphWindow.Graph.LogicNodes[i], i) | modified;
                }

                if (modified) {
                    m_GraphWindow.SerializeGraph(true, true);
                    Opsive.Shared.Editor.Utility.EditorUtility.SetDirty(m_GraphWindow.Graph as UnityEngine.Object);
                }

                // Create editor representations of the logic nodes.
                for (int i = 0; i < m_GraphWindow.Graph.LogicNodes.Length; ++i) {
                    CreateEditorLogicNode(m_GraphWindow.Graph.LogicNodes[i], m_GraphWindow.Graph.LogicNodeProperties[i], false, false);
                }

                // Each node needs to connect to their children.
                for (int i = 0; i < m_GraphWindow.Graph.LogicNodes.Length; ++i) {
                    var logicNode = m_GraphWindow.Graph.LogicNodes[i];
                    if (logicNode == null) {
                        continue;
                    }

                    var treeNode = logicNode as ITreeLogicNode;
                    if (treeNode != null) {
                        // The root node has no connection.
                        if (treeNode.ParentIndex == ushort.MaxValue) {
                            continue;
                        }

                        // ParentIndex is a position in the LogicNodes array. It is translated
                        // through that array to the node's Index before the lookup.
                        var node = m_NodeByNodeIndex[logicNode.Index];
                        var connectedNode = m_NodeByNodeIndex[m_GraphWindow.Graph.LogicNodes[treeNode.ParentIndex].Index];
                        CreateConnection(connectedNode, node);
                    } else {
                        var graphNode = logicNode as IGraphLogicNode;
                        if (graphNode != null) {
                            var node = m_NodeByNodeIndex[logicNode.Index];
                            for (int j = 0; j < graphNode.Connections.Length; ++j) {
                                var runtimeConnection = graphNode.Connections[j];
                                // ushort.MaxValue marks a runtime connection with no target.
                                if (runtimeConnection.TargetNodeIndex == ushort.MaxValue) {
                                    continue;
                                }

                                var connectedNode = m_NodeByNodeIndex[m_GraphWindow.Graph.LogicNodes[runtimeConnection.TargetNodeIndex].Index];
                                var connection = CreateConnection(node, connectedNode);
                                if (connection != null) {
                                    connection.RuntimeConnection = runtimeConnection;
                                }
                            }
                        }
                    }
                }
            }

            if (m_GraphWindow.Graph.EventNodes != null) {
                // Create editor representations of the event nodes.
                for (int i = 0; i < m_GraphWindow.Graph.EventNodes.Length; ++i) {
                    if (m_GraphWindow.Graph.EventNodes[i].GetType().GetCustomAttribute<HideEventNode>() != null) {
                        continue;
                    }
                    CreateEditorEventNode(m_GraphWindow.Graph.EventNodes[i], m_GraphWindow.Graph.EventNodeProperties[i], false);
                }
            }

            // If the graph hasn't been loaded or the graph has been changed then focus on the graph.
            var focusGraph = (m_GraphWindow.EditorData.GraphID == 0 || (m_GraphWindow.EditorData.GraphID != m_GraphWindow.Graph.GetHashCode()));
            if (focusGraph) {
                // Attempt to focus on the entry node first.
                Vector2? focusCenter = null;

                if (m_EventNodes != null) {
                    var initialEventType = m_GraphWindow.GraphEditor.InitialEventNodeType;
                    for (int i = 0; i < m_EventNodes.Count; ++i) {
                        if (m_EventNodes[i].Node.GetType() == initialEventType) {
                            // Keep the node in the middle of the window.
                            focusCenter = m_GraphWindow.Graph.EventNodeProperties[i].Position + new Vector2(m_GraphWindow.Graph.EventNodeProperties[i].Width / 2, 0);
                            break;
                        }
                    }
                }

                // If the node couldn't be found then the first node should be focused on.
                if (focusCenter == null) {
                    if (m_GraphWindow.Graph.LogicNodes != null && m_GraphWindow.Graph.LogicNodes.Length > 0) {
                        focusCenter = m_GraphWindow.Graph.LogicNodeProperties[0].Position + new Vector2(m_GraphWindow.Graph.LogicNodeProperties[0].Width / 2, 0);
                    } else if (m_GraphWindow.Graph.EventNodes != null && m_GraphWindow.Graph.EventNodes.Length > 0) {
                        focusCenter = m_GraphWindow.Graph.EventNodeProperties[0].Position + new Vector2(m_GraphWindow.Graph.EventNodeProperties[0].Width / 2, 0);
                    }
                }

                if (focusCenter != null) {
                    // When focusing on the graph leave a gap from the top. This takes into the account the graph controls and events.
                    // The content view container may not have the correct width at this stage so focus on it later.
                    if (float.IsNaN(resolvedStyle.width)) {
                        m_FocusPosition = focusCenter;
                    } else {
                        m_GraphWindow.EditorData.GraphPosition = GetFocusPosition(focusCenter.Value);
                    }
                }

                // Reset the scale of the focused graph.
                if (m_GraphWindow.Graph.UniqueID != 0) {
                    m_GraphWindow.EditorData.GraphScale = 1;
                }
            }

            // If the scene is being played then the view must be set after the focus (the nodes must be added after the focus).
            ViewTransform.position = m_GraphWindow.EditorData.GraphPosition;
            ViewTransform.scale = new Vector3(m_GraphWindow.EditorData.GraphScale, m_GraphWindow.EditorData.GraphScale, 1);

            // Restore the selection.
            RestoreSelection();
            UpdateStatusText();
            m_GraphWindow.EditorData.GraphLoaded(m_GraphWindow.Graph);
        }

        /// <summary>
        /// Adds a new node group to the UI.
        /// </summary>
        /// <param name="nodeGroupProperties">The node group properties used to initialize the new node group.</param>
        /// <param name="addToGraph">Should the node group be added to the runtime graph?</param>
        /// <returns>The node group that was added.</returns>
        public NodeGroup CreateNodeGroup(GroupProperties nodeGroupProperties, bool addToGraph)
        {
            if (m_GraphWindow.Graph == null) {
                m_GraphWindow.AddRemoveGraphComponent(true);
            }

            var nodeGroup = new NodeGroup(m_GraphWindow, nodeGroupProperties);
            m_NodeGroupByGuid.Add(nodeGroupProperties.GuidString, nodeGroup);
            AddElement(nodeGroup);

            if (addToGraph) {
                var groupProperties = m_GraphWindow.Graph.GroupProperties;
                if (groupProperties == null) {
                    groupProperties = new GroupProperties[1];
                } else {
                    Array.Resize(ref groupProperties, groupProperties.Length + 1);
                }
                groupProperties[groupProperties.Length - 1] = nodeGroupProperties;
                m_GraphWindow.Graph.GroupProperties = groupProperties;
            }

            return nodeGroup;
        }

        /// <summary>
        /// Loads the specified node and ensures that there are the correct number of children.
        /// </summary>
        /// <param name="node">The runtime node that should be loaded.</param>
        /// <param name="index">The index of the runtime node.</param>
        /// <returns>True if the node properties were modified.</returns>
        private bool LoadNode(ILogicNode node, int index)
        {
            var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[index];
            var modified = false;
            if (nodeProperties.WatchedElements != null) {
                // The loop runs backwards because entries are removed while iterating.
                for (int i = nodeProperties.WatchedElements.Length - 1; i >= 0; --i) {
                    var watchedFieldBase = WatchedFieldUtility.FindWatchedFieldControl(node.GetType(), true);
                    if (watchedFieldBase == null) {
                        // The control doesn't exist on the node so it can't be displayed.
                        var watchedElements = nodeProperties.WatchedElements;
                        ArrayUtility.RemoveAt(ref watchedElements, i);
                        nodeProperties.WatchedElements = watchedElements;
                        modified = true;
                    } else {
                        var watchedElement = nodeProperties.WatchedElements[i];
                        var parentObject = watchedFieldBase.GetWatchedParent(node, watchedElement.ObjectIndex);
                        if (string.IsNullOrEmpty(watchedElement.FieldName) || parentObject == null) {
                            // The field is missing so it can't be displayed.
                            var watchedElements = nodeProperties.WatchedElements;
                            ArrayUtility.RemoveAt(ref watchedElements, i);
                            nodeProperties.WatchedElements = watchedElements;
                            modified = true;
                        } else {
                            var fieldInfo = parentObject.GetType().GetField(watchedElement.FieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            if (fieldInfo == null) {
                                // Probably an auto-property. All other types of watched fields are private and should be marked with the attribute.
                                var watchedElements = nodeProperties.WatchedElements;
                                ArrayUtility.RemoveAt(ref watchedElements, i);
                                nodeProperties.WatchedElements = watchedElements;
                                modified = true;
                                continue;
                            }
                        }
                    }
                }

                if (modified) {
                    // LogicNodeProperties is written back into the array, so changes to the local
                    // copy are kept.
                    m_GraphWindow.Graph.LogicNodeProperties[index] = nodeProperties;
                }
            }
            return modified;
        }

        /// <summary>
        /// Creates an editor node for the specified runtime node.
        /// </summary>
        /// <param name="node">The runtime node that should be represented within the GraphView.</param>
        /// <param name="nodeProperties">The runtime node's properties.</param>
        /// <param name="addNodeProperties">Should the graph's properties be updated?</param>
        /// <returns>The editor node that was created.</returns>
        private LogicNode CreateEditorLogicNode(ILogicNode node, LogicNodeProperties nodeProperties, bool addNodeProperties, bool newPosition)
        {
            if (node == null) {
                return null;
            }

            // Ensure the new node doesn't have the same id.
            if (m_NodeByGuid.ContainsKey(nodeProperties.GuidString)) {
                nodeProperties.GuidString = Guid.NewGuid().ToString();
            }

            if (addNodeProperties) {
                var logicNodeProperties = m_GraphWindow.Graph.LogicNodeProperties;
                if (logicNodeProperties == null) {
                    logicNodeProperties = new LogicNodeProperties[0];
                }
                ArrayUtility.Add(ref logicNodeProperties, nodeProperties);
                m_GraphWindow.Graph.LogicNodeProperties = logicNodeProperties;
            }

            // Create the editor representation.
            var logicNode = new LogicNode(m_GraphWindow, node, nodeProperties, newPosition);
            AddElement(logicNode);

            m_NodeByNodeIndex.Add(node.Index, logicNode);
            m_NodeByGuid.Add(nodeProperties.GuidString, logicNode);

            return logicNode;
        }

        /// <summary>
        /// Creates a visual connection with the specified parameters.
        /// </summary>
        /// <param name="outputNode">The output editor node of the connection.</param>
        /// <param name="inputNode">The input editor node of the connection.</param>
        /// <returns>The transition that was created.</returns>
        public Connection CreateConnection(EditorNode outputNode, EditorNode inputNode)
        {
            var outputSlot = GraphViewUtility.GetSlot(outputNode, Direction.Output);
            var inputSlot = GraphViewUtility.GetSlot(inputNode, Direction.Input);
            if (outputSlot != null && inputSlot != null) {
                var connection = outputSlot.ConnectTo(inputSlot);
                if (connection != null) {
                    // When a connection is added the ILogicNode must have its child added as well.
                    var logicNode = outputNode as LogicNode;
                    if (logicNode != null && m_GraphWindow.GraphEditor.IsTree) {
                        // If the node already exists then the child should be appended.
                        if (!m_NodeChildrenByNodeIndex.TryGetValue(logicNode.Node.Index, out var children)) {
                            children = new List<LogicNode>();
                        }
                        children.Add(inputNode as LogicNode);
                        m_NodeChildrenByNodeIndex[logicNode.Node.Index] = children;
                    } else {
                        // EventNodes are required to build the editor - the graph asset won't have an event node that specifies which node is first so it must be set here.
                        var eventNode = outputNode as EventNode;
                        if (eventNode != null) {
                            eventNode.Node.ConnectedIndex = (inputNode as LogicNode).Node.Index;
                        }
                    }
                }

                return connection;
            }
            return null;
        }

        /// <summary>
        /// Creates an editor event node for the specified runtime event node.
        /// </summary>
        /// <param name="eventNode">The runtime event node that should be represented within the GraphView.</param>
        /// <param name="nodeProperties">The event node properties.</param>
        /// <param name="addNodeProperties">Should the node properties be added?</param>
        /// <returns>The editor node that was created.</returns>
        private EventNode CreateEditorEventNode(IEventNode eventNode, NodeProperties nodeProperties, bool addNodeProperties)
        {
            if (eventNode == null) {
                return null;
            }

            if (addNodeProperties) {
                AddEditorEventNodeProperties(nodeProperties);
            }

            // Create the editor representation.
            var runtimeEventNodes = m_GraphWindow.Graph.EventNodeProperties;
            var editorNode = new EventNode(m_GraphWindow, eventNode, nodeProperties, ListUtility.IndexOf(runtimeEventNodes, nodeProperties));
            AddElement(editorNode);

            m_NodeByGuid.Add(nodeProperties.GuidString, editorNode);

            // Assume the graph has been initialized.
            if (m_GraphWindow.Graph.LogicNodes != null && eventNode.ConnectedIndex < m_GraphWindow.Graph.LogicNodes.Length) {
                CreateConnection(editorNode, m_NodeByNodeIndex[eventNode.ConnectedIndex]);
            }

            return editorNode;
        }

        /// <summary>
        /// Adds a node property to the list of event node properties.
        /// </summary>
        /// <param name="nodeProperties">The node properties on the event node.</param>
        private void AddEditorEventNodeProperties(NodeProperties nodeProperties)
        {
            var runtimeEventNodes = m_GraphWindow.Graph.EventNodeProperties;
            if (runtimeEventNodes == null) {
                runtimeEventNodes = new NodeProperties[0];
            }
            ArrayUtility.Add(ref runtimeEventNodes, nodeProperties);
            m_GraphWindow.Graph.EventNodeProperties = runtimeEventNodes;
        }

        /// <summary>
        /// Returns the new position which should focus on the specified position.
        /// </summary>
        /// <param name="focusCenter">The position to focus on.</param>
        /// <returns>The position to focus on.</returns>
        private Vector2 GetFocusPosition(Vector2 focusCenter)
        {
            // This returns the container translation that puts focusCenter at the horizontal
            // middle of the view, c_FocusOffset below its top. For example, with a width of 800,
            // layout.y of 20 and focusCenter (100, 50), the result is (400 - 100, 20 + 30 - 50) =
            // (300, 0).
            return new Vector2(resolvedStyle.width / 2, layout.y + c_FocusOffset) - (focusCenter);
        }

        /// <summary>
        /// Restores the selected nodes.
        /// </summary>
        private void RestoreSelection()
        {
            if (m_GraphWindow.EditorData == null) {
                return;
            }

            // Restore the selection.
            m_Selection.Clear();
            var nodes = m_GraphWindow.EditorData.SelectedNodes;
            if (nodes != null) {
                for (int i = 0; i < nodes.Count; ++i) {
                    if (!m_NodeByGuid.ContainsKey(nodes[i])) {
                        m_GraphWindow.EditorData.SelectedNodes.RemoveAt(i--);
                        continue;
                    }
                    AddToSelection(m_NodeByGuid[nodes[i]], false);
                }
            }
            var transitions = m_GraphWindow.EditorData.SelectedTransitions;
            if (transitions != null) {
                for (int i = 0; i < transitions.Count; ++i) {
                    var transition = GetTransition(new Guid(transitions[i].OutputNodeGuid), new Guid(transitions[i].InputNodeGuid));
                    if (transition == null) {
                        m_GraphWindow.EditorData.SelectedTransitions.RemoveAt(i--);
                        continue;
                    }
                    AddToSelection(transition, false);
                }
            }
            var nodeGroups = m_GraphWindow.EditorData.SelectedNodeGroups;
            if (nodeGroups != null) {
                for (int i = 0; i < nodeGroups.Count; ++i) {
                    if (!m_NodeGroupByGuid.ContainsKey(nodeGroups[i])) {
                        m_GraphWindow.EditorData.SelectedNodeGroups.RemoveAt(i);
                        continue;
                    }
                    AddToSelection(m_NodeGroupByGuid[nodeGroups[i]], false);
                }
            }
        }

        /// <summary>
        /// Selects all of the nodes in the GraphView.
        /// </summary>
        private void SelectAll()
        {
            ClearSelection();

            for (int i = 0; i < m_Nodes.Count; ++i) {
                AddToSelection(m_Nodes[i], false);
            }
            for (int i = 0; i < m_Connections.Count; ++i) {
                AddToSelection(m_Connections[i], false);
            }
            for (int i = 0; i < m_EventNodes.Count; ++i) {
                AddToSelection(m_EventNodes[i], false);
            }
            for (int i = 0; i < m_NodeGroups.Count; ++i) {
                AddToSelection(m_NodeGroups[i], false);
            }
        }

        /// <summary>
        /// Clears the current selection.
        /// </summary>
        public virtual void ClearSelection()
        {
            if (m_Selection == null) {
                return;
            }
            // Loop backwards because RemoveFromSelection modifies the selection.
            for (int i = m_Selection.Count - 1; i >= 0; --i) {
                RemoveFromSelection(m_Selection[i]);
            }
        }

        /// <summary>
        /// Additively selects the specified object.
        /// </summary>
        /// <param name="selectable">The selectable object to add to the selection.</param>
        /// <returns>True if added.</returns>
        public bool AddToSelection(ISelectable selectable)
        {
            m_SelectionTime = Time.realtimeSinceStartup;
            return AddToSelection(selectable, true);
        }

        /// <summary>
        /// Adds the specified element to the selection.
        /// </summary>
        /// <param name="selectable">The element to select.</param>
        /// <param name="checkForRemoval">Should the removed elements from the selection be tracked?</param>
        /// <returns>True if the element was selected successfully.</returns>
        public bool AddToSelection(ISelectable selectable, bool checkForRemoval)
        {
            // Already-selected elements are rejected, so the inspector is not updated twice.
            if (selectable.Selected) {
                return false;
            }

            var ge = selectable as GraphElement;
            if (ge == null || m_Selection.Contains(selectable)) {
                return false;
            }

            // Draw the element as selected before adding.
            ge.Selected = true;
            m_Selection.Add(ge);
            ge.MarkDirtyRepaint();

            // The editor window will keep track of the selected nodes so the element can be correctly displayed within the inspector tab.
            if (checkForRemoval) {
                // Nodes recorded in EditorData but no longer in m_Selection are deselected, which
                // keeps the two in step.
                var nodes = m_GraphWindow.EditorData.SelectedNodes;
                if (nodes != null) {
                    // Loop backwards because RemoveFromSelection modifies the selection.
                    for (int i = nodes.Count - 1; i > -1; --i) {
                        if (!m_NodeByGuid.TryGetValue(nodes[i], out var node)) {
                            continue;
                        }
                        if (!m_Selection.Contains(node)) {
                            RemoveFromSelection(node);
                        }
                    }
                }

                var transitions = m_GraphWindow.EditorData.SelectedTransitions;
                if (transitions != null) {
                    for (int i = transitions.Count - 1; i > -1; --i) {
                        var transition = GetTransition(new Guid(transitions[i].OutputNodeGuid), new Guid(transitions[i].InputNodeGuid));
                        if (transition == null) {
                            continue;
                        }
                        if (!m_Selection.Contains(transition)) {
                            RemoveFromSelection(transition);
                        }
                    }
                }
            }

            // Update the inspector.
            if (selectable is EditorNode) {
                m_GraphWindow.EditorData.AddSelectedNode((selectable as EditorNode).Guid);
                m_GraphWindow.ElementInspector.UpdateInspector(m_GraphWindow.EditorData.SelectedNodes.Count, selectable as EditorNode);
            }
            else if (selectable is Connection) {
                var transition = selectable as Connection;
                if (transition.Output != null && transition.Input != null) {
                    m_GraphWindow.EditorData.AddSelectedTransition(transition.Output.EditorNode.Guid, transition.Input.EditorNode.Guid);
                    m_GraphWindow.ElementInspector.UpdateInspector(m_GraphWindow.EditorData.SelectedTransitions.Count, transition);
                }
            }
            else if (selectable is NodeGroup) {
                m_GraphWindow.EditorData.AddSelectedNodeGroup((selectable as NodeGroup).GroupProperties.GetGuid());
            }
            UpdateNodeDescription();

            return true;
        }

        /// <summary>
        /// Update the node description for the selected node.
        /// </summary>
        private void UpdateNodeDescription()
        {
            m_NodeDescriptionContainer.style.display = DisplayStyle.None;
            if (!m_GraphWindow.GraphEditor.Settings.ShowNodeDescription) {
                return;
            }
            EditorNode editorNode;
            // A description is shown only when exactly one node is selected.
            if (m_GraphWindow.Graph != null && m_GraphWindow.EditorData.SelectedNodes != null && m_GraphWindow.EditorData.SelectedNodes.Count == 1 && m_NodeByGuid.TryGetValue(m_GraphWindow.EditorData.SelectedNodes[0], out editorNode)) {
                var runtimeNode = editorNode.RuntimeNode;
                var currentRuntimeNode = runtimeNode;
                var containerNode = editorNode.RuntimeNode as IContainerNode;
                if (containerNode != null) {
                    // A container holding a single inner node shows the inner node's description
                    // first, then falls back to the container's own.
                    if (containerNode.Nodes != null && containerNode.Nodes.Length == 1) {
                        runtimeNode = containerNode.Nodes[0];
                    }
                }
                var text = string.Empty;
                var description = runtimeNode.GetType().GetCustomAttribute<Description>();
                if (description != null) {
                    text = description.Text;
                }
                if (string.IsNullOrEmpty(text) && currentRuntimeNode != runtimeNode) {
                    description = currentRuntimeNode.GetType().GetCustomAttribute<Description>();
                    if (description != null) {
                        text = description.Text;
                    }
                }
                // A Description attribute is preferred; NodeDescription is used only when no text
                // was found.
                if (string.IsNullOrEmpty(text)) {
                    var nodeDescription = runtimeNode.GetType().GetCustomAttribute<NodeDescription>();
                    if (nodeDescription != null) {
                        text = nodeDescription.Description;
                    }
                    if (string.IsNullOrEmpty(text) && currentRuntimeNode != runtimeNode) {
                        nodeDescription = currentRuntimeNode.GetType().GetCustomAttribute<NodeDescription>();
                        if (nodeDescription != null) {
                            text = nodeDescription.Description;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(text)) {
                    m_NodeDescriptionLabel.text = text;
                    m_NodeDescriptionContainer.style.display = DisplayStyle.Flex;
                }
            }
        }

        /// <summary>
        /// Move all of the selected elements based on the specified delta amount.
        /// </summary>
        /// <param name="deltaAmount">The amount that the elements should be moved.</param>
        /// <returns>True if the elements were moved.</returns>
        public bool MoveSelectedElements(Vector2 deltaAmount)
        {
            // A zero delta returns false and does not fire ElementsMoved.
            if (deltaAmount.sqrMagnitude == 0) {
                return false;
            }

            // deltaAmount is in graph space and doesn't respect the window's scale.
            var graphScale = m_ContentViewContainer.transform.scale;
            var movedElements = new List<GraphElement>();
            // The container is scaled, so a screen-space delta is divided by the scale to get
            // graph units. For example, a delta of 10 at scale 0.5 moves the element 20 units.
            deltaAmount /= graphScale.x;
            for (int i = 0; i < m_Selection.Count; ++i) {
                if (!(m_Selection[i] is LogicNode) && !(m_Selection[i] is NodeGroup) && !(m_Selection[i] is EventNode)) {
                    continue;
                }
                // Only the first selected element is snapped to the grid. The delta it actually
                // moved by is then reused for every other element, so the selection keeps its
                // relative layout. A zero snapped delta means nothing moves, so the loop stops.
                var dragDiff = MoveElement(m_Selection[i] as GraphElement, deltaAmount, movedElements, i == 0, true);
                if (i == 0) {
                    deltaAmount = dragDiff;
                    if (deltaAmount.sqrMagnitude == 0) {
                        break;
                    }
                }
            }

            if (deltaAmount.sqrMagnitude > 0) {
                ElementsMoved(movedElements);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the specified elements based on the given delta amount.
        /// </summary>
        /// <param name="element">The element that is being moved.</param>
        /// <param name="deltaAmount">The amount that the element should move.</param>
        /// <param name="movedElements">An element that tracks the moved elements.</param>
        /// <param name="snapPosition">Should the element's position be snapped to the grid?</param>
        /// <param name="includeChildren">Should the children also be move?</param>
        /// <returns>The amount that the element should be moved.</returns>
        private Vector2 MoveElement(GraphElement element, Vector2 deltaAmount, List<GraphElement> movedElements, bool snapPosition, bool includeChildren)
        {
            // An element can be reached several ways: selected, as a child, or as a group member.
            // Tracking moved elements ensures each one moves only once.
            if (movedElements.Contains(element)) {
                return Vector2.zero;
            }

            if (element is LogicNode || element is EventNode) {
                var editorNode = element as EditorNode;
                var index = m_GraphWindow.GraphEditor.GetNodeIndex(editorNode.RuntimeNode);

                // The root position must be changed before the element.
                Vector3 position;
                float nodeWidth;
                if (element is LogicNode) {
                    var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[index];
                    position = nodeProperties.Position + deltaAmount;
                    nodeProperties.Position = position;
                    m_GraphWindow.Graph.LogicNodeProperties[index] = nodeProperties;
                    nodeWidth = nodeProperties.Width;
                } else {
                    var eventNodeProperties = m_GraphWindow.Graph.EventNodeProperties[index];
                    position = eventNodeProperties.Position + deltaAmount;
                    eventNodeProperties.Position = position;
                    m_GraphWindow.Graph.EventNodeProperties[index] = eventNodeProperties;
                    nodeWidth = eventNodeProperties.Width;
                }

                if (snapPosition) {
                    position = m_GridBackground.SnapPosition(position);
                    // The stored position and the element transform differ by half the node width,
                    // so the half width is removed to get the delta the element really moves. For
                    // example, with width 100, snapped position 200 and transform x 140, the delta
                    // is 200 - 140 - 50 = 10.
                    deltaAmount = position - element.Transform.position - new Vector3(nodeWidth / 2, 0);
                }

                var logicNode = element as LogicNode;
                if (logicNode != null && logicNode.AttachedEventNode != null) {
                    logicNode.AttachedEventNode.Transform.position += (Vector3)deltaAmount;
                }
            } else if (element is NodeGroup) {
                var nodeGroup = element as NodeGroup;
                var nodeRect = nodeGroup.GroupProperties.Rect;
                var newPosition = nodeRect.position + deltaAmount;
                nodeRect.position = newPosition;
                nodeGroup.GroupProperties.Rect = nodeRect;

                if (snapPosition) {
                    newPosition = m_GridBackground.SnapPosition(newPosition);
                    deltaAmount = newPosition - (Vector2)element.transform.position;
                }

                MoveContainedNodes(nodeGroup, deltaAmount, movedElements);
            }
            element.Transform.position += (Vector3)deltaAmount;
            movedElements.Add(element);

            // The children want to be able to specify if they should be moved.
            if (deltaAmount.sqrMagnitude != 0 && includeChildren) {
                // Move all of the children.
                List<LogicNode> children = null;
                if (element is LogicNode) {
                    m_NodeChildrenByNodeIndex.TryGetValue((element as LogicNode).Node.Index, out children);
                } else if (element is EventNode) {
                    var connectedIndex = (element as EventNode).Node.ConnectedIndex;
                    if (connectedIndex != ushort.MaxValue) {
                        m_NodeChildrenByNodeIndex.TryGetValue(connectedIndex, out children);
                        // A copy, so the cached children list is left as it is.
                        children = children == null ? new List<LogicNode>() : new List<LogicNode>(children);
                        children.Add(m_NodeByNodeIndex[connectedIndex]);
                    }
                }
                if (children != null) {
                    for (int i = 0; i < children.Count; ++i) {
                        MoveElement(children[i], deltaAmount, movedElements, false, true);
                    }
                }
            }

            return deltaAmount;
        }

        /// <summary>
        /// Moves all of the contained elements based on the given delta amount.
        /// </summary>
        /// <param name="nodeGroup">The group that contains the nodes.</param>
        /// <param name="deltaAmount">The amount that the element should move.</param>
        /// <param name="movedElements">An element that tracks the moved elements.</param>
        private void MoveContainedNodes(NodeGroup nodeGroup, Vector2 deltaAmount, List<GraphElement> movedElements)
        {
            var containedNodes = nodeGroup.ContainedNodes;
            for (int i = 0; i < containedNodes.Count; ++i) {
                var containedNode = containedNodes[i];
                if (containedNode == null || movedElements.Contains(containedNode)) {
                    continue;
                }
                // includeChildren must be set to false because the children my not be inside of the group.
                MoveElement(containedNode, deltaAmount, movedElements, false, false);
            }
        }

        /// <summary>
        /// Called when the elements have been moved.
        /// </summary>
        /// <param name="elements">The elements that have been moved.</param>
        private void ElementsMoved(List<GraphElement> elements)
        {
            if (elements == null || elements.Count == 0) {
                return;
            }

            var modified = false;

            // Determine the unique parent nodes of the moved elements.
            HashSet<LogicNode> uniqueParents = null;
            foreach (var element in elements) {
                var node = element as LogicNode;
                if (node == null) {
                    continue;
                }
                var treeNode = node.Node as ITreeLogicNode;
                if (treeNode == null || treeNode.ParentIndex == ushort.MaxValue) {
                    continue;
                }

                if (uniqueParents == null) {
                    uniqueParents = new HashSet<LogicNode>();
                }

                uniqueParents.Add(m_NodeByNodeIndex[treeNode.ParentIndex]);
            }
            // The order of the nodes within the children array need to be sorted based on their position. This must be done at runtime because Unity cannot serialize the type.
            if (!Application.isPlaying) {
                if (uniqueParents != null) {
                    // Allow the runtime graph to re-evaluate the children.
                    foreach (var parent in uniqueParents) {
                        // Each affected parent is re-sorted once, because uniqueParents holds no
                        // duplicates.
                        if (m_GraphWindow.GraphEditor.Move(parent.Node)) {
                            modified = true;
                        }
                    }
                }
            }

            GraphChanged(modified);
        }

        /// <summary>
        /// Removes the specified element from the selection.
        /// </summary>
        /// <param name="selectable">The element to remove.</param>
        /// <returns>True if the element was removed.</returns>
        public bool RemoveFromSelection(ISelectable selectable)
        {
            // An element that cannot be flagged Selected (an attached event node) is still removed
            // from the list.
            var ge = selectable as GraphElement;
            if (ge == null || !m_Selection.Contains(selectable)) {
                return false;
            }

            // Draw the element as unselected before removing.
            ge.Selected = false;
            m_Selection.Remove(selectable);
            ge.MarkDirtyRepaint();

            // Update the inspector.
            if (selectable is EditorNode) {
                var editorNode = selectable as EditorNode;
                m_GraphWindow.EditorData.RemoveSelectedNode(editorNode.Guid);
                EditorNode inspectorNode = null;
                // After a removal, the inspector shows the first node still selected, or nothing.
                if (m_GraphWindow.EditorData.SelectedNodes.Count > 0) {
                    inspectorNode = m_NodeByGuid[m_GraphWindow.EditorData.SelectedNodes[0]];
                }
                m_GraphWindow.ElementInspector.UpdateInspector(m_GraphWindow.EditorData.SelectedNodes.Count, inspectorNode);
            } else if (selectable is Connection) {
                var transition = selectable as Connection;
                m_GraphWindow.EditorData.RemoveSelectedTransition(transition.Output.EditorNode.Guid, transition.Input.EditorNode.Guid);
                Connection inspectorTransition = null;
                // As with nodes, the inspector shows the first connection still selected, or nothing.
                if (m_GraphWindow.EditorData.SelectedTransitions.Count > 0) {
                    var selectedTransition = m_GraphWindow.EditorData.SelectedTransitions[0];
                    inspectorTransition = GetTransition(new Guid(selectedTransition.OutputNodeGuid), new Guid(selectedTransition.InputNodeGuid));
                }
                m_GraphWindow.ElementInspector.UpdateInspector(m_GraphWindow.EditorData.SelectedTransitions.Count, inspectorTransition);
            } else if (selectable is NodeGroup) {
                var nodeGroup = selectable as NodeGroup;
                m_GraphWindow.EditorData.RemoveSelectedNodeGroup(nodeGroup.GroupProperties.GetGuid());
            }
            UpdateNodeDescription();

            return true;
        }

        /// <summary>
        /// Returns the transition with the specified GUIDs.
        /// </summary>
        /// <param name="outputNodeGuid">The output GUID of the transitions.</param>
        /// <param name="inputNodeGuid">The input GUID of the transitions.</param>
        /// <returns>The transition with the specified GUIDs.</returns>
        public Connection GetTransition(Guid outputNodeGuid, Guid inputNodeGuid)
        {
            if (!m_NodeByGuid.TryGetValue(outputNodeGuid.ToString(), out var outputNode)) {
                return null;
            }
            var slot = GraphViewUtility.GetSlot(outputNode, Direction.Output);
            var connections = slot.Connections;
            for (int i = 0; i < connections.Count; ++i) {
                if (connections[i].Input.EditorNode is LogicNode && (connections[i].Input.EditorNode as LogicNode).Guid == inputNodeGuid) {
                    return connections[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the specified element from the GraphView.
        /// </summary>
        /// <param name="element">The element that should be removed.</param>
        /// <param name="clearGraph">Is the graph being cleared?</param>
        /// <returns>True if the node was removed.</returns>
        public bool RemoveElement(VisualElement element, bool clearGraph = false)
        {
            if (element == null) {
                return false;
            }
            // A removed node is no longer a find result.
            if (m_FoundNodes != null && element is EditorNode) {
                m_FoundNodes.Remove((element as EditorNode).RuntimeNode);
            }

            var graphChange = false;
            HashSet<string> removedNodeGUIDs = null;
            var node = element as LogicNode;
            if (node != null) {
                graphChange = true;
                if (removedNodeGUIDs == null) {
                    removedNodeGUIDs = new HashSet<string>();
                }
                removedNodeGUIDs.Add(node.Guid.ToString());
                if (!clearGraph) {
                    // Undo is recorded before any change, so the deletion can be reverted as a
                    // whole.
                    m_GraphWindow.RecordUndo("Delete Node");
                    // The attached event node is removed first, while the node's index is still
                    // valid.
                    if (node.AttachedEventNode != null) {
                        RemoveElement(node.AttachedEventNode, false);
                    }

                    RemoveFromSelection(node);

                    // The connections must be removed if the node is being removed.
                    RemoveConnections(node, Direction.Input);
                    RemoveConnections(node, Direction.Output);

                    // The slots must be removed as well.
                    if (node.InputSlot != null && (node.InputSlot as Slot) != null) {
                        RemoveElement(node.InputSlot as Slot, clearGraph);
                    }
                    if (node.OutputSlot != null && (node.OutputSlot as Slot) != null) {
                        RemoveElement(node.OutputSlot as Slot, clearGraph);
                    }

                    var autoAddEventNodeAttribute = node.Node.GetType().GetCustomAttribute<AutoAddEventNode>();
                    if (autoAddEventNodeAttribute != null) {
                        // The auto-added event node is matched by this node's index, so it is
                        // removed before GraphEditor.Remove renumbers the nodes.
                        RemoveAutoAddedEventNode(autoAddEventNodeAttribute.EventNodeType, node.Node.Index);
                    }

                    m_GraphWindow.GraphEditor.Remove(node.Node);

                    // Update the node indicies on the event nodes.
                    if (m_GraphWindow.Graph.EventNodes != null) {
                        for (int i = 0; i < m_GraphWindow.Graph.EventNodes.Length; ++i) {
                            var runtimeEventNode = m_GraphWindow.Graph.EventNodes[i];
                            if (runtimeEventNode.ConnectedIndex == ushort.MaxValue) {
                                continue;
                            }
                            if (runtimeEventNode.ConnectedIndex == node.Node.Index) {
                                // The node the event node is pointed to has been removed - update the event node to not point anywhere.
                                runtimeEventNode.ConnectedIndex = ushort.MaxValue;
                            } else if (runtimeEventNode.ConnectedIndex > node.Node.Index) {
                                // GraphEditor.Remove shifts every later logic node down by one
                                // index, so event nodes pointing past the removed node are shifted
                                // too. For example, after removing index 2, an event node
                                // connected to 5 now points at 4.
                                runtimeEventNode.ConnectedIndex = (ushort)(runtimeEventNode.ConnectedIndex - 1);
                            }
                        }
                    }
                }
                m_Nodes.Remove(element);
                m_GraphElements.Remove(element);
            } else if (element is EventNode) {
                // When the graph is being cleared, only the editor side is removed; the runtime
                // graph is left as is.
                if (!clearGraph) {
                    m_GraphWindow.RecordUndo("Delete Node");
                    RemoveFromSelection(element as EditorNode);
                    RemoveConnections(element as EditorNode, Direction.Output);

                    // The slots must be removed as well.
                    var outputSlot = (element as EventNode).OutputSlot as Slot;
                    if (outputSlot != null) {
                        RemoveElement(outputSlot, clearGraph);
                    }

                    // Remove the runtime node.
                    m_GraphWindow.GraphEditor.Remove((element as EventNode).Node);
                    // Removing a runtime event node is serialized right away.
                    m_GraphWindow.SerializeGraph(false, false);
                }
                m_EventNodes.Remove(element);
                m_GraphElements.Remove(element);
            } else if (element is Connection) {
                var transition = element as Connection;
                if (!clearGraph && transition.Output != null && transition.Input != null) {
                    m_GraphWindow.RecordUndo("Disconnect Node");
                    RemoveFromSelection(transition);

                    // Disconnecting an event node only clears its connected index; logic node
                    // links go through GraphEditor.Disconnect.
                    if (transition.Output.EditorNode as EventNode != null) {
                        (transition.Output.EditorNode as EventNode).Node.ConnectedIndex = ushort.MaxValue;
                        graphChange = true;
                    } else {
                        if (transition.Output.EditorNode as LogicNode != null && m_GraphWindow.GraphEditor.Disconnect((transition.Output.EditorNode as LogicNode).Node, (transition.Input.EditorNode as LogicNode).Node)) {
                            graphChange = true;
                        }
                    }

                    transition.Input.Disconnect(transition);
                    transition.Output.Disconnect(transition);
                }
                m_Connections.Remove(element);
                m_GraphElements.Remove(element);
            } else if (element is Slot) {
                m_Slots.Remove(element);
            } else if (element is NodeGroup) {
                if (!clearGraph) {
                    m_GraphWindow.RecordUndo("Remove Group");
                    RemoveFromSelection(element as NodeGroup);
                    var nodeGroups = m_GraphWindow.Graph.GroupProperties;
                    for (int i = nodeGroups.Length - 1; i >= 0; --i) {
                        // The group is matched by GUID string, and only the first match from the
                        // end is removed.
                        if (nodeGroups[i].GuidString ==(element as NodeGroup).GroupProperties.GuidString) {
                            ArrayUtility.RemoveAt(ref nodeGroups, i);
                            break;
                        }
                    }
                    m_GraphWindow.Graph.GroupProperties = nodeGroups;
                }

                m_NodeGroups.Remove(element);
                m_GraphElements.Remove(element);
            } else if (element is GraphElement) {
                m_GraphElements.Remove(element);
            }
            element.RemoveFromHierarchy();

            if (graphChange && !clearGraph) {
                GraphChanged(true, removedNodeGUIDs);
            }

            return graphChange;
        }

        /// <summary>
        /// Clears all of the editor and runtime nodes from the graph.
        /// </summary>
        public void ClearGraph()
        {
            // Remove the editor nodes.
            for (int i = m_Connections.Count - 1; i >= 0; --i) {
                RemoveElement(m_Connections[i], true);
            }
            for (int i = m_Slots.Count - 1; i >= 0; --i) {
                RemoveElement(m_Slots[i] as VisualElement, true);
            }
            for (int i = m_EventNodes.Count - 1; i >= 0; --i) {
                RemoveElement(m_EventNodes[i], true);
            }
            for (int i = m_Nodes.Count - 1; i >= 0; --i) {
                RemoveElement(m_Nodes[i], true);
            }
            for (int i = m_NodeGroups.Count - 1; i >= 0; --i) {
                RemoveElement(m_NodeGroups[i], true);
            }
            // A final sweep removes any remaining graph element not covered by the typed lists.
            for (int i = m_GraphElements.Count - 1; i >= 0; --i) {
                RemoveElement(m_GraphElements[i], true);
            }
            // The lookups are cleared after the elements, because removal with clearGraph set does
            // not touch them.
            m_NodeByNodeIndex.Clear();
            m_NodeByGuid.Clear();
            m_NodeGroupByGuid.Clear();
            m_NodeChildrenByNodeIndex.Clear();

            // The selection should be cleared.
            m_GraphWindow.ElementInspector.ClearFields(true);
            m_GraphWindow.VariableInspector.ClearGraphVariables();
            // The selection is kept when the same graph is reloaded, so RestoreSelection can
            // reapply it.
            if (m_GraphWindow.Graph == null || m_GraphWindow.EditorData.GraphID != m_GraphWindow.Graph.GetHashCode()) {
                m_GraphWindow.EditorData.ClearSelection();
                ClearSelection();
            }

            ClearFindResults();
            UpdateStatusText();
            UpdateNodeDescription();
        }

        /// <summary>
        /// Adds a node with the specified selected object. This may be an object or a type depending on the filter type.
        /// </summary>
        /// <param name="selectedObject">An object or type that represents the selected node.</param>
        /// <param name="baseType">An optional type. The node will be cast to the specified type.</param>
        /// <param name="position">The position of the node.</param>
        public LogicNode AddNode(object selectedObject, Type baseType, Vector2 position)
        {
            if (selectedObject == null || m_GraphWindow.Graph == null) {
                return null;
            }

            // Allow the template to create a script which will be used for the node.
            if (typeof(INodeTemplate).IsAssignableFrom(baseType)) {
                // An empty path means the save dialog was cancelled.
                var templateSavePath = EditorUtility.SaveFilePanel("Save " + selectedObject.ToString(), "Assets", string.Empty, "cs");
                if (string.IsNullOrEmpty(templateSavePath)) {
                    return null;
                }
                var name = Path.GetFileNameWithoutExtension(templateSavePath);
                // Creation is refused if a type with this name already exists, because the
                // generated script would clash with it.
                if (TypeUtility.GetType(name) != null) {
                    EditorUtility.DisplayDialog("Node Creation Failed", "A node with the name '" + name + "' already exists. Please choose a different name.", "OK");
                    return null;
                }
                var nodeTemplate = Activator.CreateInstance(selectedObject as Type) as INodeTemplate;
                var scriptText = nodeTemplate.GetScript(name);
                File.WriteAllText(templateSavePath, scriptText);

                // The script needs to be recompiled before an actual node is created.
                var nodeType = m_GraphWindow.GetPlaceholderNodeType(nodeTemplate.BaseType, nodeTemplate.IsLogicNode);
                var logicNode = AddNode(nodeType, nodeTemplate.BaseType, position);

                var containerNode = logicNode.Node as IContainerNode;
                if (containerNode != null && containerNode.Nodes != null) {
                    for (int i = 0; i < containerNode.Nodes.Length; ++i) {
                        var innerNodePlaceholder = containerNode.Nodes[i] as IPlaceholderNode;
                        if (innerNodePlaceholder != null) {
                            innerNodePlaceholder.TargetType = name;
                        }
                    }
                }
                else {
                    (logicNode.Node as IPlaceholderNode).TargetType = name;
                }

                m_GraphWindow.SerializeGraph(true, true);

                AssetDatabase.Refresh();
                return logicNode;
            }

            var selectedNodeType = m_GraphWindow.GetNodeTypeFromSelection(selectedObject, baseType);
            // A type that does not implement ILogicNode is logged and nothing is created.
            if (!typeof(ILogicNode).IsAssignableFrom(selectedNodeType)) {
                Debug.LogError("Error: Unable to create node of type " + selectedNodeType.Name + " as it does not implement the ILogicNode interface.");
                return null;
            }

            m_GraphWindow.RecordUndo("Add " + m_GraphWindow.GraphEditor.NodeType.Name);

            // Create the runtime node.
            var node = Activator.CreateInstance(selectedNodeType, true) as ILogicNode;
            // A container node receives the selected object, unless the selection is the
            // container's own type.
            if (node is IContainerNode && (!(selectedObject is Type) || (Type)selectedObject != node.GetType())) {
                // If the node is a container then the selected object needs to be added.
                (node as IContainerNode).Add(selectedObject);
            }
            // Reset runs after the container contents are added and before the node enters the
            // graph.
            node.Reset();
            // Add the runtime node to the graph.
            m_GraphWindow.Graph.AddNode(node);

            // Add the editor node.
            var nodeProperties = new LogicNodeProperties(Guid.NewGuid(), position, 0, new LogicNodeProperties.NodeData(), m_GraphWindow.GraphEditor.DefaultNodeDisplayName, null);
            var editorNode = CreateEditorLogicNode(node, nodeProperties, true, true);

            var eventNodeAttribute = selectedNodeType.GetCustomAttribute<AutoAddEventNode>();
            if (eventNodeAttribute != null) {
                // Auto-added event nodes go above the new node. The gap is
                // c_InitialEventNodeOffset for trees and c_InitialAttachedEventNodeOffset
                // otherwise.
                CreateEditorEventNode(AddEventNode(eventNodeAttribute.EventNodeType, node.Index), new NodeProperties(Guid.NewGuid(), nodeProperties.Position - new Vector2(0, m_GraphWindow.GraphEditor.IsTree ? c_InitialEventNodeOffset : c_InitialAttachedEventNodeOffset)), true);
            } else if (node.Index == 0) {
                // Event nodes must be added if this is the first added node.
                EventNode initialEventNode = null;
                var initialEventType = m_GraphWindow.GraphEditor.InitialEventNodeType;
                for (int i = 0; i < m_EventNodes.Count; ++i) {
                    if (initialEventType.IsAssignableFrom(m_EventNodes[i].Node.GetType())) {
                        initialEventNode = m_EventNodes[i];
                        break;
                    }
                }
                if (initialEventNode == null) {
                    initialEventNode = CreateEditorEventNode(AddEventNode(initialEventType, ushort.MaxValue), new NodeProperties(Guid.NewGuid(), nodeProperties.Position - new Vector2(0, m_GraphWindow.GraphEditor.IsTree ? c_InitialEventNodeOffset : c_InitialAttachedEventNodeOffset)), true);
                }
                initialEventNode.Node.ConnectedIndex = editorNode.Node.Index;

                if (m_GraphWindow.GraphEditor.IsTree) {
                    // Trees show the event as a separate node with a connection; other graphs
                    // attach it to the node.
                    initialEventNode.OutputSlot.ConnectTo(editorNode.InputSlot);
                } else {
                    initialEventNode.AttachNode(editorNode.Node.Index);
                }
                initialEventNode.MarkDirtyRepaint();
            }

            return editorNode;
        }

        /// <summary>
        /// Returns the compatible target for the specified slot.
        /// </summary>
        /// <param name="startSlot">The slot that can be connected to the output of the compatible target.</param>
        /// <param name="mousePosition">The position of the mouse.</param>
        /// <returns>The compatible target for the specified port.</returns>
        public IConnectionSlot GetCompatibleTarget(IConnectionSlot startSlot, Vector2 mousePosition)
        {
            var startRuntimeNode = startSlot.EditorNode.RuntimeNode;
            foreach (var slot in m_Slots) {
                var endRuntimeNode = slot.EditorNode.RuntimeNode;
                // Can't directly connect to itself, to a logic node to another logic node, or to an event node.
                if (slot.Direction != startSlot.Direction &&
                    slot.EditorNode != startSlot.EditorNode &&
                    startSlot.Direction == Direction.Output &&
                    endRuntimeNode.GetType().GetCustomAttribute<DisableIncomingConnections>() == null) {

                    if (m_GraphWindow.GraphEditor.CanConnect(startSlot.Direction == Direction.Output ? startRuntimeNode : endRuntimeNode,
                                                            startSlot.Direction == Direction.Input ? startRuntimeNode : endRuntimeNode)) {
                        // Check to see if the slot has a connection point at the given location or the node contains the mouse location.
                        if (slot.ContainsPoint(slot.WorldToLocal(mousePosition)) || slot.EditorNode.ContainsPoint(slot.EditorNode.WorldToLocal(mousePosition))) {
                            return slot;
                        }
                    }
                }
            }

            // No slot found.
            return null;
        }

        /// <summary>
        /// Connects the two nodes together.
        /// </summary>
        /// <param name="transition">The transition that is being made.</param>
        public bool Connect(Connection transition)
        {
            var dirtyNodeIndicies = false;
            if (Connect(transition, ref dirtyNodeIndicies)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Connects the two nodes together.
        /// </summary>
        /// <param name="connection">The connection that is being made.</param>
        /// <param name="dirtyNodeIndicies">Have the node indicies changed?</param>
        private bool Connect(Connection connection, ref bool dirtyNodeIndicies)
        {
            if (connection == null) {
                return false;
            }

            var inputNode = connection.Input.EditorNode as LogicNode;
            if (connection.Output.EditorNode as EventNode != null) {
                // If this exact connection is already on the input slot, nothing is changed.
                if (inputNode.InputSlot.Connections != null) {
                    // Nothing needs to be modified if the specified transition already exists. There is no reason to re-create the transition.
                    for (int i = 0; i < inputNode.InputSlot.Connections.Count; ++i) {
                        if (inputNode.InputSlot.Connections[i] == connection) {
                            return true;
                        }
                    }
                }

                // An EventNode may only have a single transition. This means the old transition needs to be cleared if it already exists.
                var eventNode = connection.Output.EditorNode as EventNode;
                // An event node has at most one outgoing connection. Its previous target's input
                // connections are cleared before reconnecting.
                if (eventNode.Node.ConnectedIndex != ushort.MaxValue) {
                    RemoveConnections(m_NodeByNodeIndex[eventNode.Node.ConnectedIndex], Direction.Input);
                }
                // The new target's existing input connections are also removed, so it has only
                // this parent.
                RemoveConnections(connection.Input.EditorNode, Direction.Input);

                eventNode.Node.ConnectedIndex = inputNode.Node.Index;
                connection.Output.Connect(connection, connection.Input);
                GraphChanged(true);
                return true;
            } else {
                m_GraphWindow.RecordUndo("Connect Node");
                var outputNode = connection.Output.EditorNode as LogicNode;

                // Duplicate the event nodes so the event transition can be swapped if there is a duplicate transition.
                var eventNodes = new Dictionary<EventNode, LogicNode>();
                if (m_EventNodes != null) {
                    for (int i = 0; i < m_EventNodes.Count; ++i) {
                        var eventNode = m_EventNodes[i].Node;
                        if (eventNode.ConnectedIndex == ushort.MaxValue) {
                            continue;
                        }
                        // The event nodes are represented by the node and connected node. This is needed so the EventNode is connected to the correct node index after
                        // the swap occurs.
                        eventNodes.Add(m_EventNodes[i], m_NodeByNodeIndex[eventNode.ConnectedIndex]);
                    }
                }

                // The connection has been made in the user interface. Connect the runtime node as well.
                if (m_GraphWindow.GraphEditor.Connect(outputNode.Node, inputNode.Node, ref dirtyNodeIndicies, (runtimeConnection) =>
                {
                    connection.RuntimeConnection = runtimeConnection;
                })) {
                    connection.Output.Connect(connection, connection.Input);

                    // Update the event node transitions with their new indicies.
                    if (m_EventNodes != null) {
                        for (int i = 0; i < m_EventNodes.Count; ++i) {
                            var eventNode = m_EventNodes[i].Node;
                            if (eventNode.ConnectedIndex == ushort.MaxValue) {
                                continue;
                            }
                            // This reads the index the connected node has after the runtime
                            // connect, which may differ from the value stored before it.
                            eventNode.ConnectedIndex = eventNodes[m_EventNodes[i]].Node.Index;
                        }
                    }

                    GraphChanged(true);

                    // All of the child indexes should be set. Redraw the children to ensure they are in the correct location.
                    for (int i = 0; i < connection.Output.Connections.Count; ++i) {
                        if (connection == connection.Output.Connections[i]) {
                            continue;
                        }
                        connection.Output.Connections[i].MarkDirtyRepaint();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The graph has changed - rebuild the graph if needed.
        /// </summary>
        /// <param name="dirtyNodeIndicies">Have the node indicies changed?</param>
        private void GraphChanged(bool dirtyNodeIndicies, HashSet<string> removedNodeGUIDs = null)
        {
            // Not the most efficient way of doing it but it works.
            if (dirtyNodeIndicies) {
                // Both lookups are rebuilt from scratch from the current runtime indices and
                // parent indices.
                m_NodeByNodeIndex.Clear();
                m_NodeChildrenByNodeIndex.Clear();
                for (int i = 0; i < m_Nodes.Count; ++i) {
                    var editorNode = m_Nodes[i];
                    var treeLogicNode = editorNode.Node as ITreeLogicNode;
                    if (treeLogicNode != null && treeLogicNode.ParentIndex != ushort.MaxValue) {
                        if (!m_NodeChildrenByNodeIndex.TryGetValue(treeLogicNode.ParentIndex, out var children)) {
                            children = new List<LogicNode>();
                        }
                        children.Add(editorNode);
                        m_NodeChildrenByNodeIndex[treeLogicNode.ParentIndex] = children;
                    }
                    // Nodes listed as removed are never re-entered into the index lookup, so a
                    // stale index cannot resolve to them.
                    if (removedNodeGUIDs != null && removedNodeGUIDs.Contains(editorNode.Guid.ToString())) {
                        continue;
                    }
                    m_NodeByNodeIndex.Add(editorNode.Node.Index, editorNode);
                }
            }

            // Fire the event if the tree has changed.
            if (OnGraphChange != null) {
                OnGraphChange();
            }
        }

        /// <summary>
        /// Removes all of the connections on the specified port.
        /// </summary>
        /// <param name="node">The node whose connections should be removed.</param>
        /// <param name="direction">The direction of the connection to remove.</param>
        private void RemoveConnections(EditorNode node, Direction direction)
        {
            var slot = GraphViewUtility.GetSlot(node, direction);
            if (slot != null && slot.Connections != null) {
                for (int i = slot.Connections.Count - 1; i > -1; --i) {
                    RemoveElement(slot.Connections[i], false);
                }
                slot.DisconnectAll();
            }
        }

        /// <summary>
        /// Updates the status text.
        /// </summary>
        private void UpdateStatusText()
        {
            if (m_GraphWindow.Graph != null && m_GraphWindow.Graph.Parent != null) {
                var text = m_GraphWindow.Graph.Parent.name + " - " + m_GraphWindow.Graph.Name;

                // The subgraph should also be displayed.
                var graphComponent = m_GraphWindow.Graph as IGraphComponent;
                // The subgraph note is shown only in edit mode.
                if (graphComponent != null && graphComponent.Subgraph != null && !Application.isPlaying) {
                    text += " (Editing " + ObjectNames.NicifyVariableName(m_GraphWindow.GraphEditor.SubgraphType.Name) + ")";
                }
                m_StatusLabel.text = text;
            } else if (EditorApplication.isPlayingOrWillChangePlaymode) {
                m_StatusLabel.text = "Select a " + ObjectNames.NicifyVariableName(m_GraphWindow.GraphEditor.GraphType.Name);
            } else if (UnityEditor.Selection.activeGameObject != null) {
                var nodeName = ObjectNames.NicifyVariableName(m_GraphWindow.GraphEditor.NodeType.Name);
                // A leading capital vowel takes "an" instead of "a", for example "an Action".
                var startsWithVowel = nodeName[0] == 'A' || nodeName[0] == 'E' || nodeName[0] == 'I' || nodeName[0] == 'O' || nodeName[0] == 'U'; // Capitalized vowels.
                m_StatusLabel.text = "Press the Spacebar, Add a" + (startsWithVowel ? "n" : string.Empty) + " " + nodeName;
            } else {
                m_StatusLabel.text = "Select a GameObject";
            }
        }

        /// <summary>
        /// Updates the ContentViewContainer's transform.
        /// </summary>
        /// <param name="newPosition">The new position of the GraphView.</param>
        /// <param name="newScale">The new scale of the GraphView.</param>
        public void UpdateViewTransform(Vector3 newPosition, Vector3 newScale)
        {
            // If any component is NaN or infinite, the sum is too, so one check rejects the whole
            // transform.
            var sum = newPosition.x + newPosition.y + newPosition.z + newScale.x + newScale.y + newScale.z;

            if (float.IsInfinity(sum) || float.IsNaN(sum)) {
                return;
            }

            // Only x and y are rounded to the pixel grid; z and the scale are left as given.
            newPosition.x = GraphViewUtility.RoundToPixelGrid(newPosition.x);
            newPosition.y = GraphViewUtility.RoundToPixelGrid(newPosition.y);

            m_ContentViewContainer.transform.position = newPosition;
            m_ContentViewContainer.transform.scale = newScale;

            if (OnViewTransformChange != null) {
                OnViewTransformChange();
            }
        }

        /// <summary>
        /// Invoked when the view transform has changed.
        /// </summary>
        private void OnViewTransformChanged()
        {
            // The view transform is saved to EditorData, so it survives a reload.
            m_GraphWindow.EditorData.GraphPosition = ViewTransform.position;
            m_GraphWindow.EditorData.GraphScale = ViewTransform.scale.x;
        }

        /// <summary>
        /// Invoked when the selection changes.
        /// </summary>
        /// <param name="obj">The selected object. This value may be null.</param>
        private void OnSelectionChanged(UnityEngine.Object obj)
        {
            UpdateStatusText();
        }

        /// <summary>
        /// Build the context menu binding for the specified evt and selection.
        /// </summary>
        /// <param name="evt">The event that invoked the menu.</param>
        public void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            // No context menu is shown in play mode, or when the owner's callback vetoes it.
            if (Application.isPlaying || (OnCanShowContextMenu != null && !OnCanShowContextMenu())) {
                return;
            }

            if (evt.target is GraphView && (UnityEditor.Selection.activeObject is GameObject || UnityEditor.Selection.activeObject is IGraph)) {
                evt.menu.AppendAction("Create " + m_GraphWindow.GetAddNodeName(false), (a) =>
                {
                    ShowNodeCreationWindow(a.eventInfo.mousePosition);
                });
                evt.menu.AppendAction("Create Group", (action) =>
                {
                    CreateNodeGroup(new GroupProperties(ContentViewContainer.WorldToLocal(action.eventInfo.mousePosition)), true);
                    m_GraphWindow.SerializeGraph(false, true);
                }, DropdownMenuAction.AlwaysEnabled);
                evt.menu.AppendSeparator();
            }

            if (evt.target is EditorNode || evt.target is NodeGroup) {
                var evtTarget = evt.target;
                evt.menu.AppendAction("Cut", (a) =>
                {
                    SelectableCommandCallback(evtTarget as ISelectable, CutSelectionCallback);
                }, (a) =>
                {
                    return CanCopyObjectOrSelection(evtTarget) ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
                });
                evt.menu.AppendAction("Copy", (a) =>
                {
                    SelectableCommandCallback(evtTarget as ISelectable, CopySelectionCallback);
                }, (a) =>
                {
                    return CanCopyObjectOrSelection(evtTarget) ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
                });
            }

            if (evt.target is GraphView && m_CopiedGraph != null) {
                evt.menu.AppendAction("Paste", (a) =>
                {
                    SelectableCommandCallback(evt.target as ISelectable, PasteCallback);
                }, DropdownMenuAction.AlwaysEnabled);
            }

            if (evt.target is EditorNode || evt.target is NodeGroup || evt.target is Connection) {
                var evtTarget = evt.target;
                evt.menu.AppendAction("Delete", (a) =>
                {
                    SelectableCommandCallback(evtTarget as ISelectable, DeleteSelection);
                }, (a) =>
                {
                    // The selection must be removed.
                    if (!(evtTarget is EditorNode) && !(evtTarget is NodeGroup) && !ListUtility.Any(m_Selection, (s) => s is EditorNode || s is NodeGroup)) {
                        return DropdownMenuAction.Status.Disabled;
                    }
                    return DropdownMenuAction.Status.Normal;
                });
            }

            if (evt.target is EditorNode || evt.target is NodeGroup) {
                var evtTarget = evt.target;
                evt.menu.AppendAction("Duplicate", (a) =>
                {
                    SelectableCommandCallback(evtTarget as ISelectable, DuplicateSelectionCallback);
                }, (a) =>
                {
                    return CanCopyObjectOrSelection(evtTarget) ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
                });
            }

            var logicNode = evt.target as LogicNode;
            if (logicNode != null) {
                evt.menu.AppendSeparator();
                if (m_GraphWindow.GraphEditor.IsTree) {
                    for (int i = 0; i < m_GraphWindow.GraphEditor.EventNodeTypes.Length; ++i) {
                        if (m_GraphWindow.GraphEditor.EventNodeTypes[i].GetCustomAttribute<HideInFilterWindow>() != null) {
                            continue;
                        }
                        var index = i;
                        evt.menu.AppendAction(string.Format("Connect To/{0}", m_GraphWindow.GraphEditor.EventNodeTypes[index].Name), (a) =>
                        {
                            AddEventNode(m_GraphWindow.GraphEditor.EventNodeTypes[index], logicNode.GetPosition() - new Vector2(0, c_InitialEventNodeOffset), logicNode);
                        });
                    }
                } else {
                    var disable = logicNode.RuntimeNode.GetType().GetCustomAttribute<DisableIncomingConnections>() != null;
                    // Disable the option if the node is already connected to the a entry node.
                    if (!disable && m_GraphWindow.Graph.EventNodes != null) {
                        for (int i = 0; i < m_GraphWindow.Graph.EventNodes.Length; ++i) {
                            var runtimeNode = m_GraphWindow.Graph.EventNodes[i];
                            if (runtimeNode == null) {
                                continue;
                            }
                            if (runtimeNode.GetType() == m_GraphWindow.GraphEditor.InitialEventNodeType && runtimeNode.ConnectedIndex == logicNode.Node.Index) {
                                disable = true;
                                break;
                            }
                        }
                    }
                    evt.menu.AppendAction(string.Format("Set as {0}", m_GraphWindow.GraphEditor.InitialEventNodeType.Name), (a) =>
                    {
                        AddEventNode(m_GraphWindow.GraphEditor.InitialEventNodeType, logicNode.GetPosition() - new Vector2(0, c_InitialAttachedEventNodeOffset), logicNode);
                    }, disable ? DropdownMenuAction.Status.Disabled : DropdownMenuAction.Status.Normal);
                }
            }

            if (evt.target is GraphView && UnityEditor.Selection.activeGameObject != null) {
                evt.menu.AppendSeparator();
                var name = ObjectNames.NicifyVariableName(m_GraphWindow.GraphEditor.GraphType.Name);
                evt.menu.AppendAction("Add " + name, (a) =>
                {
                    m_GraphWindow.AddRemoveGraphComponent(true);
                }, DropdownMenuAction.AlwaysEnabled);
                evt.menu.AppendAction("Remove " + name, (a) =>
                {
                    m_GraphWindow.AddRemoveGraphComponent(false);
                }, (a) =>
                {
                    return (m_GraphWindow.Graph != null ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled);
                });
            }
        }

        /// <summary>
        /// Can the object or selection be cut, copied, or duplicated?
        /// </summary>
        /// <param name="target">The target to use with the cut, copy, or duplicate operation.</param>
        /// <returns>True if the target or selection can be modified.</returns>
        private bool CanCopyObjectOrSelection(object target)
        {
            if (target is LogicNode || target is NodeGroup) {
                return true;
            }

            var eventNode = target as EventNode;
            if (eventNode != null) {
                // Only event node types marked AllowMultipleTypes may be copied, because the
                // others may exist once per graph.
                if (eventNode.RuntimeNode.GetType().GetCustomAttribute<AllowMultipleTypes>() != null) {
                    return true;
                }
            }

            // Cut, copy and duplicate are enabled when any selected item is a logic node, a group,
            // or an event node whose type is marked AllowMultipleTypes.
            return ListUtility.Any(m_Selection, s => s is LogicNode || s is NodeGroup || (s is EventNode && (s as EventNode).RuntimeNode.GetType().GetCustomAttribute<AllowMultipleTypes>() != null));
        }

        /// <summary>
        /// A command is about to be executed. Handle it.
        /// </summary>
        /// <param name="evt">The event that invoked the command.</param>
        private void OnValidCommand(ValidateCommandEvent evt)
        {
            if (evt.commandName == "Copy") {
                evt.StopPropagation();
            }
            else if (evt.commandName == "Paste") {
                evt.StopPropagation();
            }
            else if (evt.commandName == "Duplicate") {
                evt.StopPropagation();
            }
            else if (evt.commandName == "Cut") {
                evt.StopPropagation();
            } else if (evt.commandName == "Delete") {
                evt.StopPropagation();
            } else if (evt.commandName == "SoftDelete") {
                evt.StopPropagation();
            } else if (evt.commandName == "SelectAll") {
                evt.StopPropagation();
            }
        }

        /// <summary>
        /// Invoke the command with the specified event.
        /// </summary>
        /// <param name="evt">The event that invoked the command.</param>
        private void OnExecuteCommand(ExecuteCommandEvent evt)
        {
            // While an element holds the mouse pointer capture (for example during a drag),
            // editing commands are ignored.
            if (PointerCaptureHelper.GetCapturingElement(panel, PointerId.mousePointerId) != null) {
                return;
            }

            if (evt.commandName == "Copy") {
                CopySelectionCallback();
                evt.StopPropagation();
            }
            else if (evt.commandName == "Paste") {
                PasteCallback();
                evt.StopPropagation();
            }
            else if (evt.commandName == "Duplicate") {
                DuplicateSelectionCallback();
                evt.StopPropagation();
            }
            else if (evt.commandName == "Cut") {
                CutSelectionCallback();
                evt.StopPropagation();
            } else if (evt.commandName == "Delete") {
                DeleteSelection();
                evt.StopPropagation();
            } else if (evt.commandName == "SoftDelete") {
                DeleteSelection();
                evt.StopPropagation();
            } else if (evt.commandName == "SelectAll") {
                SelectAll();
                evt.StopPropagation();
            }
            // Marking the IMGUI event used stops the host window from also running a command that
            // was handled here.
            if (evt.isPropagationStopped && evt.imguiEvent != null) {
                evt.imguiEvent.Use();
            }
        }

        /// <summary>
        /// Handles the mouse down event.
        /// </summary>
        /// <param name="evt">The event that invoked the command.</param>
        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button != (int)MouseButton.LeftMouse || m_GraphWindow.ExclusiveSelection) {
                return;
            }

            // Ignore previous handled mouse downs.
            if (Mathf.Approximately(m_SelectionTime, Time.realtimeSinceStartup)) {
                return;
            }
            // The action key keeps the selection for the rectangle selector to toggle.
            if (evt.modifiers != EventModifiers.Shift && !evt.actionKey) {
                ClearSelection();
                m_GraphWindow.EditorData.ClearSelection();
                m_GraphWindow.ElementInspector.ClearFields(true);
            }
        }

        /// <summary>
        /// Handles the key down event.
        /// </summary>
        /// <param name="evt">The event that invoked the command.</param>
        private void OnKeyDown(KeyDownEvent evt)
        {
            if (UnityEditor.Selection.activeGameObject == null && m_GraphWindow.Graph == null) {
                return;
            }
            if (evt.keyCode == KeyCode.Space && !evt.shiftKey) {
                ShowNodeCreationWindow(evt.originalMousePosition);
            }
        }

        /// <summary>
        /// Shows the node creation window.
        /// </summary>
        /// <param name="mousePosition">The mouse position.</param>
        private void ShowNodeCreationWindow(Vector2 mousePosition)
        {
            // Requests with the mouse outside the view, or in play mode, are ignored.
            if (!worldBound.Contains(mousePosition) || Application.isPlaying) {
                return;
            }
            FilterWindow.ShowFilterWindow(m_GraphWindow,new SearchWindowContext(m_GraphWindow.position.position + mousePosition), m_GraphWindow.GetAddNodeTypes(false, false),
                                                           FilterWindow.FilterType.NameSort, m_GraphWindow.GetAddNodeName(true), false, null, OnFilterWindowSelection);
        }

        /// <summary>
        /// Invoked when a selection has been made within the filter window.
        /// </summary>
        /// <param name="selectedObject">The selected object. This value may be null.</param>
        /// <param name="baseType">An optional type to use as the base class of the selected object.</param>
        /// <param name="windowPosition">The position of the window.</param>
        private void OnFilterWindowSelection(object selectedObject, Type baseType, Vector2 windowPosition)
        {
            if (m_GraphWindow.Graph == null) {
                m_GraphWindow.AddRemoveGraphComponent(true);
            }
            // The window-relative mouse position is converted to content space and then snapped to
            // the grid.
            var position = m_GridBackground.SnapPosition(m_ContentViewContainer.WorldToLocal(windowPosition - m_GraphWindow.position.position));

            // Event node types are routed to AddEventNode, everything else to AddNode.
            if (baseType == typeof(IEventNode)) {
                AddEventNode(selectedObject as Type, position, null);
            } else {
                AddNode(selectedObject, baseType, position);
            }

            m_GraphWindow.SerializeGraph(false, true);
        }

        /// <summary>
        /// Performs the specified callback on the given selectable object. The callback usually cuts, copies, or duplicates.
        /// </summary>
        /// <param name="selectable">The selectable that should have the callback performed on.</param>
        /// <param name="callback">The callback that should be invoked.</param>
        private void SelectableCommandCallback(ISelectable selectable, Action callback)
        {
            var revertSelection = false;
            // The target is added to the list without setting Selected, so cut, copy and duplicate
            // act on it. It is taken out again afterwards, leaving the visible selection
            // unchanged.
            if (selectable != null && !m_Selection.Contains(selectable)) {
                revertSelection = true;
                m_Selection.Add(selectable);
            }

            callback();

            if (revertSelection) {
                m_Selection.Remove(selectable);
            }
        }

        /// <summary>
        /// Copy the selected elements.
        /// </summary>
        private void CopySelectionCallback()
        {
            if (m_GraphWindow.Graph == null || m_Selection == null || m_Selection.Count == 0 || Application.isPlaying) {
                return;
            }

            // The copy graph stores the selected graph elements and can be pasted back later.
            if (m_CopiedGraph == null) {
                m_CopiedGraph = ScriptableObject.CreateInstance<CopiedGraph>();
                m_CopiedGraph.hideFlags = HideFlags.HideAndDontSave;
            }
            // A hidden, unsaved instance holds the copied elements between paste operations.
            m_CopiedGraph.Copy(m_GraphWindow, m_Selection);
        }

        /// <summary>
        /// Cut the selected elements.
        /// </summary>
        private void CutSelectionCallback()
        {
            CopySelectionCallback();
            DeleteSelection();
        }

        /// <summary>
        /// Pastes the copied elements into the graph.
        /// </summary>
        private void PasteCallback()
        {
            if (m_CopiedGraph == null || Application.isPlaying) {
                return;
            }
            if (m_GraphWindow.Graph == null) {
                m_GraphWindow.AddRemoveGraphComponent(true);
            }

            // Remove the current saved elements and pasted nodes.
            var nodes = m_GraphWindow.EditorData.SelectedNodes;
            if (nodes != null) {
                for (int i = nodes.Count - 1; i > -1; --i) {
                    RemoveFromSelection(m_NodeByGuid[nodes[i]]);
                }
            }
            var transitions = m_GraphWindow.EditorData.SelectedTransitions;
            if (transitions != null) {
                for (int i = transitions.Count - 1; i > -1; --i) {
                    var transition = GetTransition(new Guid(transitions[i].OutputNodeGuid), new Guid(transitions[i].InputNodeGuid));
                    RemoveFromSelection(transition);
                }
            }
            var nodeGroups = m_GraphWindow.EditorData.SelectedNodeGroups;
            if (nodeGroups != null) {
                for (int i = nodeGroups.Count - 1; i > -1; --i) {
                    RemoveFromSelection(m_NodeGroupByGuid[nodeGroups[i]]);
                }
            }

            // Pasted elements become the new selection, so the old one is cleared first.
            m_GraphWindow.EditorData.ClearSelection();
            m_GraphWindow.RecordUndo("Paste");

            // Paste the new graph elements.
            m_CopiedGraph.Paste(m_GraphWindow);
            m_GraphWindow.SerializeGraph(false, true);
            GraphChanged(true);
        }

        /// <summary>
        /// Duplicate the selected elements.
        /// </summary>
        private void DuplicateSelectionCallback()
        {
            CopySelectionCallback();
            PasteCallback();
        }

        /// <summary>
        /// Deletes the selected nodes.
        /// </summary>
        private void DeleteSelection()
        {
            if (Application.isPlaying) {
                return;
            }

            // Loop backwards because node.RemoveElement modifies the selection.
            for (int i = m_Selection.Count - 1; i >= 0; --i) {
                if (i >= m_Selection.Count || m_Selection[i] == null) {
                    continue;
                }

                RemoveElement(m_Selection[i] as VisualElement);
            }
            // The graph is serialized and the lookups are rebuilt once, after all deletions.
            m_GraphWindow.SerializeGraph(false, true);
            GraphChanged(true);
        }

        /// <summary>
        /// Adds a node to the graph that represents a copied node.
        /// </summary>
        /// <param name="node">The runtime node to copy.</param>
        /// <param name="nodeProperties">The editor node to copy.</param>
        public LogicNode AddCopiedNode(ILogicNode node, LogicNodeProperties nodeProperties)
        {
            var treeNode = node as ITreeLogicNode;
            if (treeNode != null) {
                // The connections will be reestablished soon.
                treeNode.ParentIndex = ushort.MaxValue;
            }

            // Offset the position so there is a visible difference in the UI.
            nodeProperties.Position += new Vector2(10, 10);

            m_GraphWindow.Graph.AddNode(node);

            // Add the editor node.
            return CreateEditorLogicNode(node, nodeProperties, true, false);
        }

        /// <summary>
        /// Adds a node to the graph that represents a copied node.
        /// </summary>
        /// <param name="node">The runtime node to copy.</param>
        /// <param name="nodeProperties">The editor node to copy.</param>
        public EventNode AddCopiedNode(IEventNode node, NodeProperties nodeProperties)
        {
            nodeProperties.Position += new Vector2(10, 10);
            m_GraphWindow.Graph.AddNode(node);

            // The paste selects the node once it is attached.
            return CreateEditorEventNode(node, nodeProperties, true);
        }

        /// <summary>
        /// Adds the initial event node.
        /// </summary>
        /// <param name="connectedIndex">The connected index of the event node.</param>
        public void AddInitialEventNode(int connectedIndex = -1)
        {
            // An empty graph gets no initial event node.
            if (m_GraphWindow.Graph.LogicNodes == null || m_GraphWindow.Graph.LogicNodes.Length == 0) {
                return;
            }

            // Find the connected index - it's the node that has a ParentIndex that equals the max ushort.
            if (connectedIndex == -1) {
                for (int i = 0; i < m_GraphWindow.Graph.LogicNodes.Length; ++i) {
                    var runtimeNode = m_GraphWindow.Graph.LogicNodes[i];
                    var treeLogicNode = runtimeNode as ITreeLogicNode;
                    if (treeLogicNode != null && treeLogicNode.ParentIndex == ushort.MaxValue) {
                        // The first node with no parent wins.
                        connectedIndex = runtimeNode.Index;
                        break;
                    }
                }
            }

            // -1 remains when no tree root exists, so no event node is attached.
            if (connectedIndex == -1) {
                return;
            }


            // The index lookups are rebuilt first, so the m_NodeByNodeIndex access below sees
            // current indices.
            GraphChanged(true);

            // Create another event node which points to the first node in the list.
            var node = m_NodeByNodeIndex[(ushort)connectedIndex];
            var nodeProperties = m_GraphWindow.Graph.LogicNodeProperties[connectedIndex];
            // Event nodes are required to build the editor - the graph asset won't have an event node that specifies which node is first so it must be set here.
            EventNode eventNode = null;
            if (m_EventNodes != null) {
                var initialEventType = m_GraphWindow.GraphEditor.InitialEventNodeType;
                for (int i = 0; i < m_EventNodes.Count; ++i) {
                    if (m_EventNodes[i].Node.GetType() == initialEventType) {
                        eventNode = m_EventNodes[i];
                        break;
                    }
                }
            }
            if (eventNode == null) {
                var initialEventType = m_GraphWindow.GraphEditor.InitialEventNodeType;
                eventNode = CreateEditorEventNode(AddEventNode(initialEventType, ushort.MaxValue), new NodeProperties(Guid.NewGuid(), nodeProperties.Position - new Vector2(0, c_InitialEventNodeOffset)), true);
            }
            // The event node is connected only if it is not already pointing at a node.
            if (eventNode.Node.ConnectedIndex == ushort.MaxValue) {
                eventNode.OutputSlot.ConnectTo(node.InputSlot);
                eventNode.Node.ConnectedIndex = node.Node.Index;
                eventNode.MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Adds an event node with the specified type at the specified position. The event node may already exist.
        /// </summary>
        /// <param name="eventNodeType">The type of the event node.</param>
        /// <param name="position">The position of the event node.</param>
        /// <param name="node">The attached node.</param>
        private void AddEventNode(Type eventNodeType, Vector3 position, LogicNode node)
        {
            // Disallow the multiple restrictions.
            IEventNode eventNode;
            var allowedMultipleTypes = eventNodeType.GetCustomAttribute<AllowMultipleTypes>();
            if (allowedMultipleTypes == null) {
                // The node may already exist.
                if (m_GraphWindow.Graph.EventNodes != null) {
                    for (int i = 0; i < m_GraphWindow.Graph.EventNodes.Length; ++i) {
                        if (m_GraphWindow.Graph.EventNodes[i].GetType() == eventNodeType) {
                            eventNode = m_GraphWindow.Graph.EventNodes[i];
                            var editorNode = m_NodeByGuid[m_GraphWindow.Graph.EventNodeProperties[i].GuidString];

                            if (eventNode.ConnectedIndex != ushort.MaxValue && editorNode.OutputSlot != null) {
                                // If an initial connection already exists then the connection should be removed and another created.
                                editorNode.OutputSlot.DisconnectAll();
                            }
                            // Without a target node, the reused event node is left unconnected.
                            eventNode.ConnectedIndex = node != null ? node.Node.Index : ushort.MaxValue;

                            // In trees the event node is moved to the requested position;
                            // otherwise it is attached to its node.
                            if (m_GraphWindow.GraphEditor.IsTree) {
                                editorNode.SetPosition(position);
                                var nodeProperties = m_GraphWindow.Graph.EventNodeProperties[i];
                                nodeProperties.Position = editorNode.GetPosition();
                                m_GraphWindow.Graph.EventNodeProperties[i] = nodeProperties;
                            } else {
                                (editorNode as EventNode).AttachNode(eventNode.ConnectedIndex);
                            }

                            if (eventNode.ConnectedIndex != ushort.MaxValue && editorNode.OutputSlot != null) {
                                // The node keeps one parent: its other event node or parent node is disconnected.
                                RemoveConnections(m_NodeByNodeIndex[eventNode.ConnectedIndex], Direction.Input);
                                editorNode.OutputSlot.ConnectTo(m_NodeByNodeIndex[eventNode.ConnectedIndex].InputSlot);
                            }

                            // The existing event node was reused, so no new one is created.
                            m_GraphWindow.SerializeGraph(false, false);
                            return;
                        }
                    }
                }
            }

            // Allow only one event per node - remove any nodes that have already connected with this node.
            if (node != null) {
                // A node connected to an event node of the same type keeps it, moved 50 units
                // above the node. An event node of another type is removed.
                var eventLogicNode = m_NodeByGuid[node.Guid.ToString()] as LogicNode;
                if (eventLogicNode.InputSlot.Connections != null && eventLogicNode.InputSlot.Connections.Count > 0) {
                    // The parent is connected to an event node.
                    var connectedEventNode = eventLogicNode.InputSlot.Connections[0].Output.EditorNode as EventNode;
                    if (connectedEventNode == null) {
                        // A parent node: the event node takes its place.
                        RemoveConnections(eventLogicNode, Direction.Input);
                    } else if (connectedEventNode.Node.GetType() == eventNodeType) {
                        // Don't create a new node - update the existing node.
                        connectedEventNode.SetPosition(node.GetPosition() - new Vector2(0, 50));
                        var index = m_GraphWindow.GraphEditor.GetNodeIndex(connectedEventNode.RuntimeNode);
                        var properties = m_GraphWindow.Graph.EventNodeProperties[index];
                        properties.Position = connectedEventNode.GetPosition();
                        m_GraphWindow.Graph.EventNodeProperties[index] = properties;
                        connectedEventNode.OutputSlot.Connections[0].MarkDirtyRepaint();
                        return;
                    }
                    RemoveElement(connectedEventNode);
                }
            }

            // The event node does not exist yet.
            eventNode = AddEventNode(eventNodeType, node != null ? node.Node.Index : ushort.MaxValue);
            if (eventNode == null) {
                return;
            }

            CreateEditorEventNode(eventNode, new NodeProperties(Guid.NewGuid(), position), true);
            m_GraphWindow.SerializeGraph(false, false);
        }

        /// <summary>
        /// Adds an event node with the specified type at the specified position. The event node may already exist.
        /// </summary>
        /// <param name="eventNodeType">The type of the event node.</param>
        /// <param name="connectedIndex">The connected node index.</param>
        public IEventNode AddEventNode(Type eventNodeType, ushort connectedIndex = ushort.MaxValue)
        {
            if (eventNodeType == null || m_GraphWindow.Graph == null) {
                return null;
            }
            m_GraphWindow.RecordUndo("Add Event Node");

            // Create the instance and add it to the runtime side.
            var eventNode = Activator.CreateInstance(eventNodeType, true) as IEventNode;
            // ushort.MaxValue means the event node is not connected to anything.
            eventNode.ConnectedIndex = connectedIndex;
            m_GraphWindow.Graph.AddNode(eventNode);

            return eventNode;
        }

        /// <summary>
        /// Removes an event node that was added from an AutoAdd attribute.
        /// </summary>
        /// <param name="eventNodeType">The type of the event node.</param>
        private void RemoveAutoAddedEventNode(Type eventNodeType, ushort connectedIndex)
        {
            var eventNodes = m_GraphWindow.Graph.EventNodes;
            if (eventNodes == null) {
                return;
            }

            // Search from the end of the  array because that's the order the nodes are created in.
            for (int i = eventNodes.Length - 1; i >= 0; --i) {
                var eventNode = eventNodes[i];
                if (eventNode == null) {
                    continue;
                }

                // Only an event node of this exact type that points at this node index matches.
                if (eventNode.GetType() == eventNodeType && eventNode.ConnectedIndex == connectedIndex) {
                    // Its element goes with it.
                    if (m_NodeByGuid.TryGetValue(m_GraphWindow.Graph.EventNodeProperties[i].GuidString, out var editorNode)) {
                        RemoveElement(editorNode);
                        return;
                    }
                    m_GraphWindow.GraphEditor.Remove(eventNode);
                    return;
                }
            }
        }

        /// <summary>
        /// Searches the graph for the node names or SharedVariables based on the specified search.
        /// </summary>
        /// <param name="nodeSearch">The name of the node to search for.</param>
        /// <param name="variableSearch">The SharedVariable to search for.</param>
        public void Find(string nodeSearch, SharedVariable variableSearch)
        {
            ClearFindResults();
            m_FoundNodes = m_GraphWindow.GraphEditor.Find(nodeSearch, variableSearch);
            SetFoundNodesColorState(Elements.ColorState.Identify);
        }

        /// <summary>
        /// Clears any find results.
        /// </summary>
        private void ClearFindResults()
        {
            SetFoundNodesColorState(Elements.ColorState.Default);
        }

        /// <summary>
        /// Sets the color state on the found nodes.
        /// </summary>
        /// <param name="colorState">The color state that should be set.</param>
        private void SetFoundNodesColorState(Elements.ColorState colorState)
        {
            if (m_FoundNodes == null) {
                return;
            }

            for (int i = 0; i < m_FoundNodes.Count; ++i) {
                var foundNode = m_FoundNodes[i];
                if (foundNode == null) {
                    continue;
                }

                var nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(foundNode);
                var nodeColorState = colorState;
                if (colorState == Elements.ColorState.Default) {
                    // When the highlight is cleared, the node's normal state is recomputed:
                    // disabled if it or its hierarchy is disabled, otherwise active if running,
                    // otherwise default.
                    if ((foundNode is ILogicNode && !m_GraphWindow.GraphEditor.IsNodeHierarchyEnabled(foundNode as ILogicNode)) ||
                        !m_GraphWindow.Graph.IsNodeEnabled(foundNode is ILogicNode, nodeIndex)) {
                        nodeColorState = Elements.ColorState.Disabled;
                    } else if (m_GraphWindow.Graph.IsNodeActive(foundNode is ILogicNode, nodeIndex)) {
                        nodeColorState = ColorState.Active;
                    }
                }

                var logicNode = foundNode as ILogicNode;
                if (logicNode != null) {
                    var editorNode = m_NodeByNodeIndex[logicNode.Index];
                    editorNode.SetColorState(nodeColorState);
                } else {
                    var eventNode = foundNode as IEventNode;
                    if (eventNode != null) {
                        // For event nodes, the index from GetNodeIndex is used as a position in
                        // m_EventNodes.
                        var editorNode = m_EventNodes[nodeIndex];
                        editorNode.SetColorState(nodeColorState);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the graph by the given amount.
        /// </summary>
        /// <param name="horizontalAmount">The horizontal scroll amount.</param>
        /// <param name="verticalAmount">The vertical scroll amount.</param>
        public void ScrollGraph(float horizontalAmount, float verticalAmount)
        {
            // A positive amount moves the content left or up.
            UpdateViewTransform(ViewTransform.position - new Vector3(horizontalAmount, verticalAmount, 0), ViewTransform.scale);
        }

        /// <summary>
        /// Called when the window has closed. Unregister all callbacks.
        /// </summary>
        private void OnDestroy()
        {
            // Every callback registered in the constructor is unregistered when the window closes.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            UnregisterCallback<ValidateCommandEvent>(OnValidCommand);
            UnregisterCallback<ExecuteCommandEvent>(OnExecuteCommand);
            UnregisterCallback<ContextualMenuPopulateEvent>(BuildContextualMenu);
            UnregisterCallback<MouseDownEvent>(OnMouseDown);
            UnregisterCallback<KeyDownEvent>(OnKeyDown);
            GraphEventHandler.UnregisterEvent(GraphEventType.SettingsChanged, UpdateNodeDescription);
            GraphEventHandler.UnregisterEvent(GraphEventType.StackedNodeChanged, UpdateNodeDescription);

            OnViewTransformChange -= OnViewTransformChanged;
            m_GraphWindow.OnSelectionChange -= OnSelectionChanged;
            m_GraphWindow.OnWindowClose -= OnDestroy;
        }
    }
}
