using Opsive.GraphDesigner.Editor.Controls;
using Opsive.GraphDesigner.Editor.Controls.WatchedFields;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Inspectors;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Displays a visual element with a slot that is split into two sub slots.
    /// </summary>
    public class DoubleVerticalSlot : VisualElement, IConnectionSlot
    {
        private GraphView m_GraphView;
        private EditorNode m_EditorNode;
        private Direction m_Direction;
        private Capacity m_Capacity;

        private VisualElement m_LeftSlot;
        private VisualElement m_RightSlot;
        private VisualElement m_LeftContainer;
        private VisualElement m_RightContainer;
        private bool m_EventsRegistered;

        public Direction Direction { get { return m_Direction; } }
        public Capacity Capacity { get { return m_Capacity; } }
        public EditorNode EditorNode { get { return m_EditorNode; } }
        public List<Connection> Connections { get { return m_Connections; } }

        private List<Connection> m_Connections = new List<Connection>();

        /// <summary>
        /// Constructor for the DoubleVerticalSlot.
        /// </summary>
        /// <param name="graphView">The graph view of the slot.</param>
        /// <param name="node">The node that the slot belongs to.</param>
        /// <param name="direction">The direction (Input or Output) of the slot.</param>
        /// <param name="capacity">The capacity of the slot.</param>
        public DoubleVerticalSlot(GraphView graphView, EditorNode node, Direction direction, Capacity capacity)
        {
            pickingMode = PickingMode.Ignore;
            m_GraphView = graphView;
            m_EditorNode = node;
            m_Direction = direction;
            m_Capacity = capacity;

            m_GraphView.AddElement(this);

            m_LeftSlot = new VisualElement();
            m_LeftSlot.name = (graphView.GraphWindow.GraphEditor.IsTree ? "horizontal" : "vertical") + "-input-slot";
            m_LeftSlot.AddToClassList((graphView.GraphWindow.GraphEditor.IsTree ? "horizontal" : "vertical") + "-slot");
            Add(m_LeftSlot);

            m_RightSlot = new VisualElement();
            m_RightSlot.name = (graphView.GraphWindow.GraphEditor.IsTree ? "horizontal" : "vertical") + "-output-slot";
            m_RightSlot.AddToClassList((graphView.GraphWindow.GraphEditor.IsTree ? "horizontal" : "vertical") + "-slot");
            Add(m_RightSlot);

            m_LeftContainer = new VisualElement();
            m_LeftContainer.name = "vertical-slot-container";
            m_LeftContainer.AddToClassList("vertical-slot-container");
            m_LeftContainer.AddToClassList("vertical-input-slot-container");
            m_LeftContainer.AddToClassList("valid-slot");
            m_LeftSlot.Add(m_LeftContainer);

            m_RightContainer = new VisualElement();
            m_RightContainer.name = "vertical-slot-container";
            m_RightContainer.AddToClassList("vertical-slot-container");
            m_RightContainer.AddToClassList("vertical-output-slot-container");
            m_RightContainer.AddToClassList("valid-slot");
            m_RightSlot.Add(m_RightContainer);

            // Register and unregister events as the visual element is attached/detached to a panel. This is so that the events
            // must be re-registered if the inspector is opened again.
            RegisterUnregisterEvents(true);
            RegisterCallback<AttachToPanelEvent>(c => { RegisterUnregisterEvents(true); });
            RegisterCallback<DetachFromPanelEvent>(c => { RegisterUnregisterEvents(false); });

            // Some InspectorUtility methods are executed before the graph inspector is created so if the style sheet doesn't exist then the stylesheet must be added when
            // the geometry has changed.
            if (!ResolveStylesheet()) {
                // The stylesheet load is retried once, on the first geometry change, and the
                // callback then unregisters itself.
                RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            }
        }

        /// <summary>
        /// While the AttachToPanelEvent and DetachFromPanel don't seem to be unregistered or registered in order those events need to be able to
        /// be registered/unregistered without impacting the actual register state.
        /// </summary>
        /// <param name="register">True if the event should be registered.</param>
        private void RegisterUnregisterEvents(bool register)
        {
            // Attach and detach events may arrive out of order, so a call that matches the current
            // state does nothing and a callback is never registered twice.
            if (m_EventsRegistered == register) {
                return;
            }

            if (register) {
                m_LeftContainer.RegisterCallback<MouseDownEvent>(OnMouseDown);
                m_RightContainer.RegisterCallback<MouseDownEvent>(OnMouseDown);
            } else {
                m_LeftContainer.UnregisterCallback<MouseDownEvent>(OnMouseDown);
                m_RightContainer.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            }

            m_EventsRegistered = register;
        }

        /// <summary>
        /// Callback when the geometry has changed on the visual element.
        /// </summary>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            ResolveStylesheet();
            // Unregistering after the first call keeps the stylesheet from being added again on
            // later layout passes.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Attempts to resolve the inspector stylesheet.
        /// </summary>
        private bool ResolveStylesheet()
        {
            var styleSheet = EditorUtility.LoadAsset<StyleSheet>("cb51b84bf5a700b43a87507880638d70"); // StyleSheets/Slots.uss
            if (styleSheet == null) {
                return false;
            }

            styleSheets.Add(styleSheet);
            return true;
        }

        /// <summary>
        /// Called when the mouse goes down on the visual element.
        /// </summary>
        /// <param name="evt">The mouse event.</param>
        protected void OnMouseDown(MouseDownEvent evt)
        {
            // Only perform the action if it is a left click.
            if (evt.button != (int)MouseButton.LeftMouse) {
                return;
            }

            // The slot being dragged from fills only one end of the new connection: an output slot
            // becomes the connection's output and an input slot its input, with the other end left
            // null until the drag ends.
            new Connection(m_GraphView, (m_Direction == Direction.Output ? null : this), (m_Direction == Direction.Output ? this : null), evt.mousePosition);
            // Stopping propagation keeps the graph view from treating the same click as a
            // selection or a pan.
            evt.StopImmediatePropagation();
        }

        /// <summary>
        /// Creates a new connection and connects this DoubleVerticalSlot to the target DoubleVerticalSlot.
        /// </summary>
        /// <param name="other">The target connection.</param>
        public Connection ConnectTo(IConnectionSlot other)
        {
            if (other == null) {
                return null;
            }

            if (other.Direction == m_Direction) {
                return null; // Can't connect to a slot with the same direction.
            }

            // Returns the connection both slots already share, so connecting the same pair twice
            // yields the existing connection and never a second one.
            if (Connections != null && other.Connections != null) {
                for (int i = 0; i < Connections.Count; i++) {
                    for (int j = 0; j < other.Connections.Count; j++) {
                        if (Connections[i] == other.Connections[j]) {
                            return Connections[i]; // don't create duplicate connections.
                        }
                    }
                }
            }
            // The output slot always goes in the output position, whichever of the two slots this
            // call was made on.
            var newConnection = new Connection(m_GraphView, (m_Direction == Direction.Output ? other : this),
                                                      (m_Direction == Direction.Output ? this : other), Vector2.zero);
            Connect(newConnection, other);
            return newConnection;
        }

        /// <summary>
        /// Connects to a connection and updates the target connection slot to connect to this slot.
        /// </summary>
        /// <param name="connection">The target connection to connect.</param>
        /// <param name="other">The other connection.</param>
        public void Connect(Connection connection, IConnectionSlot other)
        {
            if (connection == null || (m_Connections.Contains(connection))) {
                return; // Since UIToolkit's port container is destroyed and recreated when removing/adding the collapsible container it
                        // will be possible for connect to be called multiple times with the same connection. This will result in the
                        // same connection to be added twice. Protect against this by returning early.
            }

            // Only one connection can exist if the slot is single.
            if (m_Capacity == Capacity.Single && m_Connections.Count > 0) {
                var otherSlot = (m_Connections[0].Input == this ? m_Connections[0].Output : m_Connections[0].Input);
                otherSlot.Disconnect(m_Connections[0]);
                Disconnect(m_Connections[0]);
            }

            m_Connections.Add(connection);
            if (other != null) {
                // Passing null as the other slot stops the recursion: the far slot records the
                // connection but does not call back into this slot.
                other.Connect(connection, null);
            }
        }

        /// <summary>
        /// Returns the position (in screen coordinates) where connected ports should be.
        /// </summary>
        /// <param name="connectedNodePosition">The connected node's port position.</param>
        public Vector2 GetPosition(Vector2 connectedNodePosition)
        {
            var rect = m_EditorNode.worldBound;
            var middleOfNode = rect.position.x + rect.width / 2.0f;
            // The port half that faces the connected node is chosen: a point right of the node's
            // horizontal centre uses the right container. For example, a node spanning x 100 to
            // 200 has its centre at 150, so a point at x 180 uses the right port.
            var portRect = (connectedNodePosition.x > middleOfNode ? m_RightContainer.worldBound : m_LeftContainer.worldBound);
            // Returns the centre of the chosen port; a 20 by 10 port at (40, 60) gives (50, 65).
            return portRect.position + new Vector2(portRect.width / 2.0f, portRect.height / 2.0f);
        }

        /// <summary>
        /// Removes the connection.
        /// </summary>
        /// <param name="connection">The connection to remove.</param>
        public void Disconnect(Connection connection)
        {
            if (connection == null || !m_Connections.Contains(connection)) {
                return;
            }

            // The connection is removed from the view before it leaves the list, so the list
            // lookup still finds it.
            m_GraphView.RemoveElement(m_Connections[m_Connections.IndexOf(connection)], true);
            m_Connections.Remove(connection);

            // Losing a connection can change whether the node's hierarchy is enabled, so the node
            // colour is worked out again.
            var colorState = (m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_EditorNode.RuntimeNode as ILogicNode) ? ColorState.Default : ColorState.Disabled);
            m_EditorNode.SetColorState(colorState);
        }

        /// <summary>
        /// Removes all the connections from the slot.
        /// </summary>
        public void DisconnectAll() {
            // Iterating backwards keeps the indexes valid while view elements are removed; the
            // list itself is cleared only after every element has been removed.
            for (int i = m_Connections.Count - 1; i >= 0; --i) {
                m_GraphView.RemoveElement(m_Connections[i], true);
            }
            m_Connections.Clear();
        }

        /// <summary>
        /// Converts from world position to a local position.
        /// </summary>
        /// <param name="position">The world position.</param>
        /// <returns>The local position.</returns>
        public Vector2 WorldToLocal(Vector2 position)
        {
            return VisualElementExtensions.WorldToLocal(this, position);
        }
    }
}
