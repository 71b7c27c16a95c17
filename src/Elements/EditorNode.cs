using Opsive.GraphDesigner.Editor.Controls.NodeViews;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Editor.Manipulators;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Represents a graph node.
    /// </summary>
    public abstract class EditorNode : GraphElement
    {
        public const string c_DefaultIconGUID = "e0a8f1df788b6274a9a24003859dfa7e";

        private Texture2D m_DefaultIcon;
        protected GraphWindow m_GraphWindow;
        protected IConnectionSlot m_OutputSlot;
        protected VisualElement m_TitleContainer;
        protected Image m_Icon;
        protected VisualElement m_SelectionContainer;
        protected VisualElement m_NodeContainer;
        protected Label m_TitleLabel;
        protected CommentElement m_CommentElement;
        protected IconButton m_ErrorIndicator;
        private VisualElement m_NodeContents;
        protected NodeViewBase m_NodeView;
        protected Guid m_Guid;

        private IVisualElementScheduledItem m_FadeScheduledEvent;
        private Color[] m_StateColors;
        private bool m_LayoutInitialized;

        public abstract bool VerticalIcon { get; }
        public abstract object RuntimeNode { get; }

        protected virtual Color DefaultColor
        {
            get { return EditorGUIUtility.isProSkin ? new Color(0.247f, 0.247f, 0.247f, 0.9f) : new Color(0.737f, 0.737f, 0.737f, 0.9f); }
        }
        protected virtual Color ActiveColor
        {
            get { return EditorGUIUtility.isProSkin ? new Color(0, 0.47f, 0, 0.9f) : new Color(0, 0.77f, 0, 0.9f); }
        }
        protected virtual Color IndicateColor
        {
            get { return EditorGUIUtility.isProSkin ? new Color(0.735f, 0.411f, 0, 0.9f) : new Color(0.735f, 0.411f, 0, 0.9f); }
        }
        protected virtual Color DisabledColor
        {
            get { return EditorGUIUtility.isProSkin ? new Color(0.14f, 0.14f, 0.14f, 0.7f) : new Color(0.38f, 0.38f, 0.38f, 0.7f); }
        }
        protected virtual Color BorderColor { get { return new Color(0.1f, 0.1f, 0.1f, 1.0f); } }
        protected virtual Color DOTSBorderColor
        {
            get { return EditorGUIUtility.isProSkin ? new Color(0.41f, 0.61f, 0.41f, 1.0f) : new Color(0.2f, 0.87f, 0.2f, 1.0f); }
        }

        public Guid Guid { get { return m_Guid; } }
        public VisualElement SelectionContainer { get { return m_SelectionContainer; } }
        public IConnectionSlot OutputSlot { get { return m_OutputSlot; } }
        public virtual IConnectionSlot[] Slots { get { return new IConnectionSlot[] { m_OutputSlot }; } }

        private const float c_DisabledBorderAlphaMultiplier = 0.5f;

        private ColorState m_ColorState = ColorState.None;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="graphWindow">The window that the node is being added to.</param>
        /// <param name="runtimeNode">The runtime version of the node.</param>
        public EditorNode(GraphWindow graphWindow, object runtimeNode) : base(graphWindow.GraphView)
        {
            m_Layer = (int)Elements.Layer.Node;
            m_GraphWindow = graphWindow;

            style.alignItems = Align.Center;
            style.minWidth = graphWindow.GraphEditor.IsTree ? 110f : 90f;
            if (!graphWindow.GraphEditor.IsTree) {
                style.flexDirection = FlexDirection.Row;
            }

            m_NodeContainer = new VisualElement() { name = "node-container" };
            if (graphWindow.GraphEditor.IsTree) {
                m_NodeContainer.AddToClassList("tree-node-container");
            }

            // Add the title.
            m_TitleContainer = new VisualElement();
            m_TitleContainer.name = "title-container";
            m_TitleContainer.AddToClassList("horizontal-layout");
            m_NodeContainer.Add(m_TitleContainer);
            m_Icon = new Image();
            if (VerticalIcon) {
                m_Icon.name = "icon";
                m_TitleContainer.AddToClassList("vertical-layout");
            } else {
                m_Icon.name = "small-icon";
            }
            m_TitleContainer.Add(m_Icon);
            UpdateIcon(runtimeNode);
            m_TitleLabel = new Label();
            m_TitleLabel.name = "title-label";
            m_TitleContainer.Add(m_TitleLabel);

            // This VisualElement surrounds the node's title and content and handles the visual aspects of node selection.
            m_SelectionContainer = new VisualElement() { name = "selection-container" };
            Add(m_SelectionContainer);
            m_SelectionContainer.Add(m_NodeContainer);

            // The comment sits outside of the node's container.
            m_CommentElement = new CommentElement(this);
            Add(m_CommentElement);

            // Shows an indicator if there is a problem with the node that will prevent it from working.
            m_ErrorIndicator = new IconButton(EditorUtility.LoadAsset<Texture>(ErrorWindow.ErrorIcon), IconButton.ButtonStyle.NoBorder);
            m_ErrorIndicator.tooltip = "The node contains an error. Click to open the Error Window.";
            m_ErrorIndicator.name = "node-error-indicator";
            m_ErrorIndicator.style.display = DisplayStyle.None;
            m_ErrorIndicator.clickable.clicked += () => { ErrorWindow.ShowWindow(); };
            Add(m_ErrorIndicator);

            // The node's contents are rendered below the node's title.
            m_NodeContents = new VisualElement();
            m_NodeContents.name = "node-contents";
            m_NodeContainer.Add(m_NodeContents);

            style.position = Position.Absolute;

            // Register to the events.
            m_SelectionContainer.RegisterCallback<MouseEnterEvent>(OnMouseEnter);
            m_SelectionContainer.RegisterCallback<MouseLeaveEvent>(OnMouseExit);
            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            GraphEventHandler.RegisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapsedState);
            GraphEventHandler.RegisterEvent(GraphEventType.SettingsChanged, UpdateIcon);
            GraphEventHandler.RegisterEvent(GraphEventType.StackedNodeChanged, UpdateIcon);
            m_GraphWindow.OnGraphChange += OnGraphChanged;
            m_GraphWindow.GraphEditor.OnCheckForErrors += UpdateErrorState;

            ResolveStylesheet();

            // The array order must stay Default, Active, Indicate, Disabled, because entries are
            // read and written by casting a ColorState to an int index.
            m_StateColors = new Color[] { DefaultColor, ActiveColor, IndicateColor, DisabledColor };

            // Detaching undoes every subscription made above, so each new RegisterCallback,
            // RegisterEvent or += in the constructor needs a matching removal here.
            RegisterCallback<DetachFromPanelEvent>(c => {
                m_SelectionContainer.UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
                m_SelectionContainer.UnregisterCallback<MouseLeaveEvent>(OnMouseExit);
                UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                GraphEventHandler.UnregisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapsedState);
                GraphEventHandler.UnregisterEvent(GraphEventType.SettingsChanged, UpdateIcon);
                GraphEventHandler.UnregisterEvent(GraphEventType.StackedNodeChanged, UpdateIcon);
                m_GraphWindow.OnGraphChange -= OnGraphChanged;
                m_GraphWindow.GraphEditor.OnCheckForErrors -= UpdateErrorState;
            });
        }

        /// <summary>
        /// The node's geometry has changed.
        /// </summary>
        /// <param name="c">The event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            // Setup runs on the first geometry change that happens after the stylesheet is
            // attached. Until then the stylesheet is added again and setup waits for a later
            // geometry change. The flag keeps the manipulators from being added more than once.
            if (!m_LayoutInitialized) {
                // Sometimes the nodes could be deserialized before the stylesheet is resolved. Try resolving again.
                var stylesheet = EditorUtility.LoadAsset<StyleSheet>("79123a21d23d3484f99b8240f6b3f8c5");
                if (!styleSheets.Contains(stylesheet)) {
                    ResolveStylesheet();
                } else {
                    this.AddManipulator(new ContentDragger(m_GraphWindow.GraphView, false));
                    this.AddManipulator(new ContextualMenuManipulator(BuildContextualMenu));

                    // Lets the graph view reapply its current transform now that the node has a
                    // real layout.
                    m_GraphWindow.GraphView.OnViewTransformChange();

                    // A node with an output slot has its comment positioned absolutely beside it.
                    // Without a slot the comment flows below the node with a small top margin.
                    if (m_OutputSlot != null) {
                        m_CommentElement.style.position = Position.Absolute;
                        m_CommentElement.style.marginLeft = 2;
                    } else {
                        m_CommentElement.style.marginTop = 2;
                    }
                    // The comment is limited to the node's height as measured at initialization.
                    // Later resizes do not change this limit.
                    m_CommentElement.style.maxHeight = m_SelectionContainer.layout.height;

                    UpdateCollapsedState();
                    // Reapplies the current background so the border colours, which depend on the
                    // colour state and the node type, are set once the layout exists.
                    SetContainerColor(m_NodeContainer.style.backgroundColor.value);

                    m_LayoutInitialized = true;
                }
            }
            // Runs on every geometry change, including before initialization, so the comment and
            // the connections follow each resize.
            SetWidth(layout.width);
        }

        /// <summary>
        /// Resolve the stylesheet. Returns true if the stylesheet was resolved successfully.
        /// </summary>
        private bool ResolveStylesheet()
        {
            var stylesheet = EditorUtility.LoadAsset<StyleSheet>("79123a21d23d3484f99b8240f6b3f8c5");
            if (stylesheet == null) {
                return false;
            }

            styleSheets.Add(stylesheet);
            return true;
        }

        /// <summary>
        /// Sets the position of the node and updates any relevant information.
        /// </summary>
        /// <param name="newPos">The new node position.</param>
        /// <param name="width">The size of the node.</param>
        protected virtual void SetPosition(Vector3 newPos, float width)
        {
            // Snapping to the grid is the default for this overload.
            SetPosition(newPos, width, true);
        }

        /// <summary>
        /// Sets the position of the node and updates any relevant information.
        /// </summary>
        /// <param name="newPos">The new node position.</param>
        /// <param name="width">The size of the node.</param>
        /// <param name="snapPosition">Should the position be snapped to the grid?</param>
        protected void SetPosition(Vector3 newPos, float width, bool snapPosition)
        {
            // The UI element is positioned to the left of its expected position so the connection can be drawn around it (connect the correct side).
            // The editor node should be positioned directly in the center.
            base.SetPosition((snapPosition ? m_GraphView.GridBackground.SnapPosition(newPos)
                            : new Vector2(newPos.x, newPos.y)) - new Vector2(width / 2, 0));
        }

        /// <summary>
        /// Updates the node's width if the node has been resized.
        /// </summary>
        /// <param name="width">The width of the node.</param>
        protected virtual void SetWidth(float width)
        {
            // Ensure the comment stays in the correct position.
            m_CommentElement.UpdatePosition();

            // Make sure the connections are re-drawn when the node is resized.
            if (m_OutputSlot != null && m_OutputSlot.Connections != null) {
                for (int i = 0; i < m_OutputSlot.Connections.Count; ++i) {
                    m_OutputSlot.Connections[i].MarkDirtyRepaint();
                }
            }
        }

        /// <summary>
        /// Updates the node with the specified properties.
        /// </summary>
        /// <param name="nodeProperties">Properties exposed from the node by the user.</param>
        public void UpdateNodeProperties(NodeProperties nodeProperties)
        {
            // An empty display name falls back to the runtime type name made readable by
            // NicifyVariableName.
            m_TitleLabel.text = string.IsNullOrEmpty(nodeProperties.DisplayName) ? ObjectNames.NicifyVariableName(RuntimeNode.GetType().Name) : nodeProperties.DisplayName;
            m_CommentElement.SetComment(nodeProperties.Comment);

            // A colour alpha of 0 means no custom colour was chosen. A custom colour keeps its RGB
            // but always uses the default alpha (0.9), so the node stays as translucent as the
            // built-in colour.
            if (nodeProperties.Color.a != 0) {
                m_StateColors[(int)ColorState.Default] = new Color(nodeProperties.Color.r, nodeProperties.Color.g, nodeProperties.Color.b, DefaultColor.a);
            } else {
                m_StateColors[(int)ColorState.Default] = DefaultColor;
            }
            // The new default colour is applied right away only while the node shows its default
            // state. In any other state it appears the next time SetColorState switches back to
            // Default. A running fade is stopped first so it does not overwrite the new colour.
            if (m_ColorState == ColorState.Default) {
                if (m_FadeScheduledEvent != null && m_FadeScheduledEvent.isActive) {
                    m_FadeScheduledEvent.Pause();
                    m_FadeScheduledEvent = null;
                }
                SetContainerColor(m_StateColors[(int)m_ColorState]);
            }

            UpdateCollapsedState();

            // Ensure that any changes are re-drawn.
            MarkDirtyRepaint();

            // Ensure that the node is in the correct location if there is no comment.
            if (string.IsNullOrEmpty(nodeProperties.Comment)) {
                SetPosition(nodeProperties.Position);
            }
        }

        /// <summary>
        /// The icon values have changed for the runtime node. Update the icon.
        /// </summary>
        private void UpdateIcon()
        {
            UpdateIcon(RuntimeNode);
        }

        /// <summary>
        /// Updates the icon.
        /// </summary>
        /// <param name="node">The node to retrieve the icon from.</param>
        private void UpdateIcon(object node)
        {
            Texture2D icon = null;
            if (m_GraphWindow.GraphEditor.Settings.ShowNodeIcon) {
                var startNode = node;
                // A container node holding exactly one child takes its icon from that child. If
                // the child has no NodeIcon attribute, the container's own attribute is used
                // instead.
                if (node is IContainerNode containerNode) {
                    if (containerNode.Nodes != null && containerNode.Nodes.Length == 1) {
                        node = containerNode.Nodes[0];
                    }
                }
                var nodeIcon = node != null ? node.GetType().GetCustomAttribute<NodeIcon>() : null;
                if (nodeIcon == null && startNode != node) {
                    nodeIcon = startNode.GetType().GetCustomAttribute<NodeIcon>();
                }
                if (nodeIcon != null && !string.IsNullOrEmpty(nodeIcon.GetIcon(EditorGUIUtility.isProSkin))) {
                    // The icon can either be the GUID from the asset database or the relative path.
                    if (nodeIcon.GetIcon(EditorGUIUtility.isProSkin).StartsWith("Assets")) {
                        icon = AssetDatabase.LoadAssetAtPath<Texture2D>(nodeIcon.GetIcon(EditorGUIUtility.isProSkin));
                    } else {
                        icon = EditorUtility.LoadAsset<Texture2D>(nodeIcon.GetIcon(EditorGUIUtility.isProSkin));
                    }
                }
                // Use the default icon if an icon isn't specified.
                if (icon == null) {
                    if (m_DefaultIcon == null) {
                        m_DefaultIcon = EditorUtility.LoadAsset<Texture2D>(c_DefaultIconGUID);
                    }
                    icon = m_DefaultIcon;
                }
            }

            m_Icon.image = icon;
            m_Icon.style.display = icon != null ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Updates the node view used to display the inspector for the node.
        /// </summary>
        public void UpdateNodeView()
        {
            // The contents are cleared before the lookup so an old view never remains, even when
            // no view control exists for the new type.
            m_NodeContents.Clear();

            // Create a new node view based on the current runtime node.
            m_NodeView = NodeViewUtility.FindNodeViewControl(RuntimeNode.GetType(), true);
            if (m_NodeView == null) {
                return;
            }

            m_NodeView.AddNodeView(m_GraphWindow, m_NodeContents, RuntimeNode);
        }

        /// <summary>
        /// The mouse has entered the element.
        /// </summary>
        /// <param name="evt">The event.</param>
        public void OnMouseEnter(MouseEnterEvent evt)
        {
            // Do not show the hover if the node is already selected.
            if (m_Selected || !CanSelect) {
                return;
            }

            m_SelectionContainer.AddToClassList("hover");
        }

        /// <summary>
        /// Marks the element as selected or deselected.
        /// </summary>
        /// <param name="select">Should the element be selected or deselected?</param>
        protected override void Select(bool select)
        {
            base.Select(select);
            if (m_Selected) {
                m_SelectionContainer.AddToClassList("selected");
                // A selected node is brought in front of overlapping nodes.
                BringToFront();
            } else {
                m_SelectionContainer.RemoveFromClassList("selected");
            }
        }

        /// <summary>
        /// The mouse is no longer within the element.
        /// </summary>
        /// <param name="evt">The event.</param>
        public void OnMouseExit(MouseLeaveEvent evt)
        {
            m_SelectionContainer.RemoveFromClassList("hover");
        }

        /// <summary>
        /// Builds a context menu for the node.
        /// </summary>
        /// <param name="evt">The event containing menu information.</param>
        protected void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            // Multiple nodes have been selected.
            bool multipleNodesSelected = false;
            if (m_GraphView.Selection != null && m_GraphView.Selection.Count > 0) {
                for (int i = 0; i < m_GraphView.Selection.Count; ++i) {
                    var selectedElement = m_GraphView.Selection[i];
                    if (selectedElement is EditorNode && selectedElement != this) {
                        multipleNodesSelected = true;
                        break;
                    }
                }
            }

            // The index of the node in the graph.
            var properties = (this is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode)] : m_GraphWindow.Graph.EventNodeProperties[m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode)]);
            // Some nodes are part of a hierarchy.
            bool collapsedNode = m_GraphWindow.GraphEditor.IsNodeHierarchyCollapsed(RuntimeNode, true);
            bool enabledNode = m_GraphWindow.Graph.IsNodeEnabled(RuntimeNode is ILogicNode, m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode));

            // Allow the node to be enabled/disabled.
            evt.menu.AppendAction(enabledNode ? "Disable" : "Enable", (action) =>
            {
                // Enable/Disable all selected nodes as well.
                if (multipleNodesSelected) {
                    for (int i = 0; i < m_GraphView.Selection.Count; ++i) {
                        var selectedNode = m_GraphView.Selection[i] as EditorNode;
                        if (selectedNode == null || selectedNode == this) {
                            continue;
                        }
                        EnableDisableNodeHierarchy(m_GraphWindow, selectedNode, selectedNode.RuntimeNode, m_GraphWindow.GraphEditor.GetNodeIndex(selectedNode.RuntimeNode), !enabledNode);
                    }
                }

                var nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode);
                EnableDisableNodeHierarchy(m_GraphWindow, this, RuntimeNode, nodeIndex, !enabledNode);
            }, !Application.isPlaying ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled);

            // Allow the node to be collapsed/expanded.
            if (!multipleNodesSelected && m_GraphWindow.GraphEditor.CanCollapse(RuntimeNode)) {
                evt.menu.AppendAction(collapsedNode ? "Expand" : "Collapse", (action) =>
                {
                    var nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode);
                    CollapseExpandNode(m_GraphWindow, this, RuntimeNode, nodeIndex, !collapsedNode);
                }, DropdownMenuAction.Status.Normal);
            }

            evt.menu.AppendAction("Set Color", (action) =>
            {
                var nodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode);
                var nodeProperties = (this is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex]);
                // An unset colour (alpha 0) opens the picker on the default colour. Alpha is
                // forced to 1 because only the RGB part is kept when the colour is applied.
                var nodeColor = nodeProperties.Color.a == 0 ? DefaultColor : nodeProperties.Color;
                nodeColor.a = 1;
                UIElementsUtility.ShowColorPicker(nodeColor, (color) =>
                {
                    // Set the color to all selected nodes as well.
                    if (multipleNodesSelected) {
                        for (int i = 0; i < m_GraphView.Selection.Count; ++i) {
                            var selectedNode = m_GraphView.Selection[i] as EditorNode;
                            if (selectedNode == null || selectedNode == this) {
                                continue;
                            }
                            var selectedNodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(selectedNode.RuntimeNode);
                            var selectedNodeProperties = (selectedNode is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[selectedNodeIndex] : m_GraphWindow.Graph.EventNodeProperties[selectedNodeIndex]);
                            SetNodeColor(selectedNode, selectedNodeIndex, color);
                            selectedNode.UpdateNodeProperties(selectedNodeProperties);
                        }
                    }
                    SetNodeColor(this, m_GraphWindow.GraphEditor.GetNodeIndex(RuntimeNode), color);
                    // The graph is serialized once, after every selected node is coloured, so the colours are kept when it is reloaded.
                    m_GraphWindow.SerializeGraph();
                });
            }, !Application.isPlaying ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled);
            evt.menu.AppendSeparator();

            // Allow the scripts to be opened.
            AddOpenSelectMenuItem(evt, "Edit Script", true);
            AddOpenSelectMenuItem(evt, "Locate Script", false);
            evt.menu.AppendSeparator();

            // The graph view's own entries are appended after the node entries. Stopping
            // propagation keeps the menu from being populated a second time by parent elements.
            m_GraphWindow.GraphView.BuildContextualMenu(evt);
            evt.StopImmediatePropagation();
        }

        /// <summary>
        /// Collapses or expands the node.
        /// </summary>
        /// <param name="graphWindow">The window that the node belongs to.</param>
        /// <param name="editorNode">The node to update.</param>
        /// <param name="runtimeNode">The runtime node.</param>
        /// <param name="nodeIndex">The index of the node.</param>
        /// <param name="collapse">Should the node be collapsed?</param>
        public static void CollapseExpandNode(GraphWindow graphWindow, EditorNode editorNode, object runtimeNode, ushort nodeIndex, bool collapse)
        {
            // The properties entry is read, changed and written back at the same index. The logic
            // array needs a cast to its concrete element type.
            var nodeProperties = runtimeNode is ILogicNode ? graphWindow.Graph.LogicNodeProperties : graphWindow.Graph.EventNodeProperties;
            var properties = nodeProperties[nodeIndex];
            properties.Collapsed = collapse;
            if (runtimeNode is ILogicNode) {
                graphWindow.Graph.LogicNodeProperties[nodeIndex] = (LogicNodeProperties)properties;
            } else {
                graphWindow.Graph.EventNodeProperties[nodeIndex] = properties;
            }
            // The graph is serialized before the event is raised, so listeners see the saved
            // collapsed state.
            graphWindow.SerializeGraph(false, true);

            // Every node listens for this event and recomputes its visibility, so collapsing one
            // node can hide its whole hierarchy.
            GraphEventHandler.Invoke(GraphEventType.NodeCollapsedExpanded);
        }

        /// <summary>
        /// Enable or disable the node.
        /// </summary>
        /// <param name="graphWindow">The window that the node belongs to.</param>
        /// <param name="editorNode">The node to update.</param>
        /// <param name="runtimeNode">The runtime node.</param>
        /// <param name="nodeIndex">The index of the node.</param>
        /// <param name="enable">Should the node be enabled?</param>
        public static void EnableDisableNodeHierarchy(GraphWindow graphWindow, EditorNode editorNode, object runtimeNode, ushort nodeIndex, bool enable)
        {
            // Enable or disable the node.
            var disabledNodes = runtimeNode is ILogicNode ? graphWindow.Graph.DisabledLogicNodes : graphWindow.Graph.DisabledEventNodes;
            if (enable) {
                ArrayUtility.Remove(ref disabledNodes, nodeIndex);
            } else {
                if (disabledNodes == null) {
                    disabledNodes = new ushort[] { nodeIndex };
                } else {
                    ArrayUtility.Add(ref disabledNodes, nodeIndex);
                }
            }
            if (runtimeNode is ILogicNode) {
                graphWindow.Graph.DisabledLogicNodes = disabledNodes;
            } else {
                graphWindow.Graph.DisabledEventNodes = disabledNodes;
            }

            // Update the color state.
            editorNode.SetColorState(enable ? ColorState.Default : ColorState.Disabled);

            LogicNode logicNode = null;
            if (editorNode is LogicNode) {
                logicNode = editorNode as LogicNode;
            } else {
                // An event node passes the change on to the logic node it connects to.
                // ushort.MaxValue marks an event node that has no connection.
                var connectedIndex = (editorNode as EventNode).Node.ConnectedIndex;
                // Change the color state of the attached logic node.
                if (connectedIndex != ushort.MaxValue) {
                    logicNode = graphWindow.GraphView.NodeByNodeIndex[connectedIndex] as LogicNode;
                    logicNode.SetColorState(enable ? ColorState.Default : ColorState.Disabled);
                }
            }

            // Enable/Disable the hierarchy if needed.
            EnableDisableNodeHierarchy(graphWindow, logicNode, enable);
            graphWindow.SerializeGraph(false, true);
        }

        /// <summary>
        /// Enables or disables the hierarchy for the specified logic node.
        /// </summary>
        /// <param name="graphWindow">The window that the node belongs to.</param>
        /// <param name="logicNode">The node to enable or disable.</param>
        /// <param name="enable">Should the node be enabled?</param>
        private static void EnableDisableNodeHierarchy(GraphWindow graphWindow, LogicNode logicNode, bool enable)
        {
            if (logicNode == null) {
                return;
            }

            // The colour comes from whether the whole hierarchy is enabled, not from the enable
            // flag. A child under a disabled ancestor therefore stays drawn as disabled even when
            // it is enabled itself.
            logicNode.SetColorState(graphWindow.GraphEditor.IsNodeHierarchyEnabled(logicNode.Node) ? ColorState.Default : ColorState.Disabled);

            var outputSlot = logicNode.OutputSlot;
            // Recursion follows output connections depth first and stops at nodes without an
            // output slot or at inputs that are not logic nodes.
            if (outputSlot != null && outputSlot.Connections != null) {
                for (int i = 0; i < outputSlot.Connections.Count; ++i) {
                    var inputSlot = outputSlot.Connections[i].Input;
                    if (inputSlot != null) {
                        EnableDisableNodeHierarchy(graphWindow, outputSlot.Connections[i].Input.EditorNode as LogicNode, enable);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified color to the specified node.
        /// </summary>
        /// <param name="editorNode">The editor node to set the color to.</param>
        /// <param name="nodeIndex">The index of the node.</param>
        /// <param name="color">The color.</param>
        private void SetNodeColor(EditorNode editorNode, ushort nodeIndex, Color color)
        {
            var nodeProperties = editorNode.RuntimeNode is ILogicNode ? m_GraphWindow.Graph.LogicNodeProperties : m_GraphWindow.Graph.EventNodeProperties;
            var properties = nodeProperties[nodeIndex];
            properties.Color = color;
            nodeProperties[nodeIndex] = properties;
            if (editorNode.RuntimeNode is ILogicNode) {
                // The array is written back through the graph property so the change goes through
                // its setter.
                m_GraphWindow.Graph.LogicNodeProperties = (LogicNodeProperties[])nodeProperties;
            } else {
                m_GraphWindow.Graph.EventNodeProperties = nodeProperties;
            }

            // Refreshes the node's title, comment and colour from the stored properties.
            editorNode.UpdateNodeProperties(editorNode is LogicNode ? m_GraphWindow.Graph.LogicNodeProperties[nodeIndex] : m_GraphWindow.Graph.EventNodeProperties[nodeIndex]);
        }

        /// <summary>
        /// Adds an open or select menu item.
        /// </summary>
        /// <param name="evt">The dropdown menu event.</param>
        /// <param name="menuItemText">The text to display on the menu.</param>
        /// <param name="open">Should the script be opened? If false the script will be selected.</param>
        private void AddOpenSelectMenuItem(ContextualMenuPopulateEvent evt, string menuItemText, bool open)
        {
            var containerNode = RuntimeNode as IContainerNode;
            bool multipleScripts = false;
            // Each visible child of a container gets its own submenu entry. Children marked
            // HideInFilterWindow are left out.
            if (containerNode != null && containerNode.Nodes != null && containerNode.Nodes.Length > 0) {
                for (int i = 0; i < containerNode.Nodes.Length; ++i) {
                    // Do not include the style node information.
                    if (containerNode.Nodes[i].GetType().GetCustomAttribute<HideInFilterWindow>() != null) {
                        continue;
                    }

                    // The index is copied so each menu callback captures its own value instead of
                    // the shared loop variable.
                    var index = i;
                    evt.menu.AppendAction(menuItemText + "/" + ObjectNames.NicifyVariableName(containerNode.Nodes[i].GetType().Name), (action) =>
                    {
                        OpenSelectScript(containerNode.Nodes[index], open);
                    }, DropdownMenuAction.Status.Normal);
                    multipleScripts = true;
                }
            }
            // The container's own script becomes a submenu entry only when child entries were
            // added. Otherwise it is a single top-level item.
            evt.menu.AppendAction(menuItemText + (multipleScripts ? "/" + ObjectNames.NicifyVariableName(RuntimeNode.GetType().Name) : string.Empty), (action) =>
            {
                OpenSelectScript(RuntimeNode, open);
            }, DropdownMenuAction.Status.Normal);
        }

        /// <summary>
        /// Opens or selects the specified node's source file.
        /// </summary>
        /// <param name="node">The node to open or select.</param>
        /// <param name="open">Opens the script file.</param>
        private void OpenSelectScript(object node, bool open)
        {
            // Nothing happens when no script asset can be found for the node's type.
            var script = ElementInspector.GetMonoScript(node);
            if (script != null) {
                if (open) {
                    AssetDatabase.OpenAsset(script);
                } else {
                    Selection.activeObject = script;
                }
            }
        }

        /// <summary>
        /// Sets the color state of the node.
        /// </summary>
        /// <param name="colorState">The new node color state.</param>
        /// <param name="transitionDuration">How long should the transition between states last.</param>
        /// <param name="sourceNode">The source node of the change.</param>
        public virtual bool SetColorState(ColorState colorState, float transitionDuration = 0, object sourceNode = null)
        {
            // Returns false and leaves any running fade alone when the state is unchanged. Callers
            // can use the return value to tell whether anything changed.
            if (m_ColorState == colorState) {
                return false;
            }

            // Ensure the event isn't being paused by a previous event.
            m_ColorState = colorState;
            if (m_FadeScheduledEvent != null && m_FadeScheduledEvent.isActive) {
                m_FadeScheduledEvent.Pause();
                m_FadeScheduledEvent = null;
            }

            // Update the color.
            var color = m_StateColors[(int)m_ColorState];
            if (transitionDuration > 0) {
                // The fade starts from whatever colour is currently shown, which may be partway
                // through an earlier fade. It steps every 10 ms. For example, with a duration of
                // 0.5 s the colour is halfway after 0.25 s. Color.Lerp clamps its fraction at 1,
                // so a late final tick does not overshoot.
                var originalColor = m_NodeContainer.style.backgroundColor.value;
                var startTime = Time.realtimeSinceStartup;
                m_FadeScheduledEvent = schedule.Execute(() => {
                    SetContainerColor(Color.Lerp(originalColor, color, (Time.realtimeSinceStartup - startTime) / transitionDuration));
                }).Every(10).Until(() => Time.realtimeSinceStartup > startTime + transitionDuration);
            } else {
                SetContainerColor(color);
            }

            // The connection color may change.
            if (m_OutputSlot is Slot slot) {
                slot.SetColorState(colorState, transitionDuration);
            }

            // Some of the controls within the EditorNode may be grayed out.
            m_CommentElement.SetEnabled(!(m_ColorState == ColorState.Disabled));
            m_TitleContainer.SetEnabled(!(m_ColorState == ColorState.Disabled));
            m_NodeContents.SetEnabled(!(m_ColorState == ColorState.Disabled));
            if (m_NodeView != null) {
                m_NodeView.SetEnabled(!(m_ColorState == ColorState.Disabled));
            }

            return true;
        }

        /// <summary>
        /// Sets the container color.
        /// </summary>
        /// <param name="color">The background color of the container.</param>
        private void SetContainerColor(Color color)
        {
            m_NodeContainer.style.backgroundColor = color;

            // Disabled nodes halve the border alpha. For example, the default border alpha of 1.0
            // becomes 0.5.
            var colorAlpha = m_ColorState == ColorState.Disabled ? c_DisabledBorderAlphaMultiplier : 1;

            // Change the border different colors depending on whether it is a DOTS node.
            var borderColor = m_GraphWindow.GraphEditor.IsComponentNode(RuntimeNode) ? DOTSBorderColor : BorderColor;
            borderColor.a *= colorAlpha;
            m_NodeContainer.style.borderTopColor = borderColor;
            m_NodeContainer.style.borderRightColor = borderColor;
            m_NodeContainer.style.borderBottomColor = borderColor;
            m_NodeContainer.style.borderLeftColor = borderColor;
        }

        /// <summary>
        /// Updates the collapsed state of the node.
        /// </summary>
        private void UpdateCollapsedState()
        {
            // A node inside a collapsed hierarchy is removed from layout entirely rather than only
            // made invisible.
            style.display = m_GraphWindow.GraphEditor.IsNodeHierarchyCollapsed(RuntimeNode, false) ? DisplayStyle.None : DisplayStyle.Flex;
        }

        /// <summary>
        /// The state of the graph has changed.
        /// </summary>
        /// <param name="graph">A reference to the graph.</param>
        private void OnGraphChanged(IGraph graph)
        {
            UpdateErrorState();
        }

        // Update the state of the error indicator.
        private void UpdateErrorState()
        {
            var hasError = false;
            var graphErrors = m_GraphWindow.GraphEditor.GetErrors();
            if (graphErrors != null && graphErrors.Count > 0) {
                for (int i = 0; i < graphErrors.Count; ++i) {
                    // Errors are matched to this node by reference to its runtime node.
                    if (graphErrors[i].Target == RuntimeNode) {
                        hasError = true;
                        break;
                    }
                }
            }
            m_ErrorIndicator.style.display = hasError ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// The comment element represents the node's comment container.
        /// </summary>
        protected class CommentElement : VisualElement
        {
            private Label m_Text;

            private EditorNode m_EditorNode;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="editorNode">The node that the comment belongs to.</param>
            public CommentElement(EditorNode editorNode)
            {
                m_EditorNode = editorNode;
                name = "comment-element";
                // The comment ignores the mouse so clicks and drags pass through to the node and
                // the graph.
                pickingMode = PickingMode.Ignore;

                m_Text = new Label();
                m_Text.style.whiteSpace = WhiteSpace.Normal;
                m_Text.pickingMode = pickingMode;
                Add(m_Text);

                RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

                AddToClassList(EditorGUIUtility.isProSkin ? "comment-element-dark" : "comment-element-light");
            }

            /// <summary>
            /// The comment container's geometry has changed.
            /// </summary>
            /// <param name="evt">The event.</param>
            private void OnGeometryChanged(GeometryChangedEvent evt)
            {
                UpdatePosition();
            }

            /// <summary>
            /// Updates the comment to show the specified value.
            /// </summary>
            /// <param name="comment">The new comment value.</param>
            public void SetComment(string comment)
            {
                m_Text.text = comment;
                style.display = string.IsNullOrEmpty(comment) ? DisplayStyle.None : DisplayStyle.Flex;
            }

            /// <summary>
            /// Updates the position of the comment element.
            /// </summary>
            public void UpdatePosition()
            {
                // If the comment is a non-connected node then the comment should be centered.
                // Otherwise the comment should be placed to the corresponding side.
                if (m_EditorNode.OutputSlot == null) {
                    var widthDifference = m_EditorNode.SelectionContainer.layout.width - layout.width;
                    if (widthDifference < 0) {
                        style.left = widthDifference / 2;
                    } else {
                        style.left = StyleKeyword.Null;
                    }
                } else {
                    // A node with an output slot has its comment placed just right of the node and
                    // vertically centred on it. For example, heights of 40 and 20 give top = 10.
                    style.left = m_EditorNode.SelectionContainer.layout.width;
                    var heightDifference = m_EditorNode.SelectionContainer.layout.height - layout.height;
                    style.top = heightDifference / 2;
                }
            }

            ~CommentElement()
            {
                UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            }
        }
    }
}
