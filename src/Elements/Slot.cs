using Opsive.GraphDesigner.Editor.Events;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.Shared.Editor.Utility;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Base class that represents a slot.
    /// </summary>
    public abstract class Slot : VisualElement, IConnectionSlot
    {
        /// <summary>
        /// Asset GUIDs for the collapsed-branch icon; the dark one is used under the Pro skin and
        /// the light one otherwise, picked once when the slot is built.
        /// </summary>
        private const string c_CollapsedIconDarkGUID = "98eddd8dea34cc1429daaebbc435b3b7";
        private const string c_CollapsedIconLightGUID = "c26e9105fdca0a54da087f5992aa9e61";

        private GraphView m_GraphView;
        private Direction m_Direction;
        private Capacity m_Capacity;
        private VisualElement m_Container;
        private EditorNode m_EditorNode;
        private Image m_CollapsedIcon;
        private List<Connection> m_Connections;
        private IVisualElementScheduledItem m_FadeScheduledEvent;
        private ColorState m_ColorState;
        private Color[] m_StateColors;

        /// <summary>
        /// Colours are read only once, in the constructor, to fill m_StateColors, so a skin switch
        /// is not reflected until the slot is rebuilt.
        /// </summary>
        private Color DefaultColor { get { return EditorGUIUtility.isProSkin ? new Color(0.541f, 0.541f, 0.541f, 0.952f) : new Color(0.433f, 0.433f, 0.433f, 0.952f); } }
        private Color ActiveColor { get { return EditorGUIUtility.isProSkin ? new Color(0.419f, 0.6039f, 0.419f, 0.952f) : new Color(0f, 0.47f, 0f, 0.952f); } }
        private Color IndicateColor { get { return EditorGUIUtility.isProSkin ? new Color(0.541f, 0.541f, 0.541f, 0.952f) : new Color(0.433f, 0.433f, 0.433f, 0.952f); } }
        private Color DisabledColor { get { return EditorGUIUtility.isProSkin ? new Color(0.318f, 0.318f, 0.318f, 0.952f) : new Color(0.318f, 0.318f, 0.318f, 0.952f); } }
        public Direction Direction { get { return m_Direction; } }
        public Capacity Capacity { get { return m_Capacity; } }
        public EditorNode EditorNode { get { return m_EditorNode; } }
        public List<Connection> Connections { get { return m_Connections; } }

        /// <summary>
        /// Constructor for the slot.
        /// </summary>
        /// <param name="graphView">A reference to the graph view.</param>
        /// <param name="node">The node that houses the slot.</param>
        /// <param name="direction">The direction of the node.</param>
        /// <param name="capacity">The maximum number of connection the slot supports.</param>
        public Slot(GraphView graphView, EditorNode node, Direction direction, Capacity capacity)
        {
            // The list must exist before any event registration, because drag and colour callbacks
            // read its Count.
            m_Connections = new List<Connection>();
            // Starting at None rather than Default makes the SetColorState(Default) call at the
            // end of the constructor pass its equality check and paint the initial colour.
            m_ColorState = ColorState.None;

            m_GraphView = graphView;
            m_EditorNode = node;
            m_Direction = direction;
            m_Capacity = capacity;

            // The slot is registered with the graph view before its own UI is built.
            m_GraphView.AddElement(this);

            // Set up the UI for the slot.
            name = (graphView.GraphWindow.GraphEditor.IsTree ? "horizontal-" : "vertical-") + (direction == Direction.Input ? "input-slot" : "output-slot");
            AddToClassList((graphView.GraphWindow.GraphEditor.IsTree ? "horizontal-" : "vertical-") + "slot");

            m_Container = new VisualElement();
            m_Container.name = graphView.GraphWindow.GraphEditor.IsTree ? "horizontal-slot-container" : "vertical-slot-container";
            if (graphView.GraphWindow.GraphEditor.IsTree) {
                m_Container.AddToClassList(direction == Direction.Input ? "horizontal-input-slot-container" : "horizontal-output-slot-container");
            } else {
                m_Container.AddToClassList(direction == Direction.Input ? "vertical-input-slot-container" : "vertical-output-slot-container");
            }
            m_Container.AddToClassList("valid-slot");
            Add(m_Container);

            // Only output slots get a collapsed icon, so m_CollapsedIcon stays null on input slots
            // and UpdateCollapsedIcon must only run for outputs.
            if (m_Direction == Direction.Output) {
                m_CollapsedIcon = new Image();
                m_CollapsedIcon.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_CollapsedIconDarkGUID : c_CollapsedIconLightGUID);
                m_CollapsedIcon.name = "collapsed-icon";
                Add(m_CollapsedIcon);

                UpdateCollapsedIcon();
            }

            // Registering here and again on attach is harmless because RegisterUnregisterEvents
            // ignores a request that matches the current state.
            RegisterUnregisterEvents(true);
            RegisterCallback<AttachToPanelEvent>(c =>
            {
                RegisterUnregisterEvents(true);
            });
            RegisterCallback<DetachFromPanelEvent>(c => {
                RegisterUnregisterEvents(false);
            });

            // The stylesheet cannot be loaded before the node has been added to the panel. If it has not been loaded then register the geometry change.
            if(!ResolveStylesheet()) {
                // Retried once on the first geometry change, which only happens after the element
                // is in a panel.
                RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            }

            // Store the color state in an array so it can be quickly accessed at runtime.
            m_StateColors = new Color[] { DefaultColor, ActiveColor, IndicateColor, DisabledColor };

            // Must run after m_StateColors is filled, since SetColorState indexes into it.
            SetColorState(ColorState.Default);
        }

        /// <summary>
        /// Called when the node is attached or detached from the panel. The element should have the same event registration state as whether it is attached to the panel.
        /// </summary>
        private bool m_EventsRegistered;
        /// <summary>
        /// Guarded by m_EventsRegistered so repeated attach or detach events never add duplicate
        /// handlers or remove ones that were never added.
        /// </summary>
        private void RegisterUnregisterEvents(bool register)
        {
            if (m_EventsRegistered == register) {
                return;
            }

            if (register) {
                RegisterCallback<MouseEnterEvent>(OnMouseEnter);
                RegisterCallback<MouseDownEvent>(OnMouseDown);
                RegisterCallback<MouseLeaveEvent>(OnMouseExit);
                GraphEventHandler.RegisterEvent<bool, IConnectionSlot>(GraphEventType.TransitionStartStopDrag, OnTransitionStartStopDrag);
                if (m_Direction == Direction.Output) {
                    GraphEventHandler.RegisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapsedIcon);
                }
            } else{
                UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
                UnregisterCallback<MouseDownEvent>(OnMouseDown);
                UnregisterCallback<MouseLeaveEvent>(OnMouseExit);
                GraphEventHandler.UnregisterEvent<bool, IConnectionSlot>(GraphEventType.TransitionStartStopDrag, OnTransitionStartStopDrag);
                // Unregistered for inputs too; removing a handler that was never added is expected
                // to do nothing.
                GraphEventHandler.UnregisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapsedIcon);
                m_EditorNode.SelectionContainer.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            }
            m_EventsRegistered = register;
        }

        /// <summary>
        /// Loads in the stylesheet.
        /// </summary>
        /// <returns>True if the stylesheet has been loaded in.</returns>
        private bool ResolveStylesheet()
        {
            var stylesheet = EditorUtility.LoadAsset<StyleSheet>("cb51b84bf5a700b43a87507880638d70");
            if(stylesheet == null) {
                return false;
            }

            styleSheets.Add(stylesheet);
            return true;
        }

        /// <summary>
        /// The geometry of the slot changed - load in the stylesheet again.
        /// </summary>
        /// <param name="c">The Geometry Changed event.</param>
        private void OnGeometryChanged(GeometryChangedEvent c)
        {
            ResolveStylesheet();
            // Removed right after one attempt, so a failed second load is not retried.
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// The mouse has entered the slot bounds.
        /// </summary>
        /// <param name="evt">The mouse enter event.</param>
        private void OnMouseEnter(MouseEnterEvent evt)
        {
            m_Container.AddToClassList("slot-container-highlight");
        }

        /// <summary>
        /// Starts a new connection.
        /// </summary>
        /// <param name="evt">The mouse down event.</param>
        protected void OnMouseDown(MouseDownEvent evt)
        {
            // Only the left mouse button starts a connection.
            if (evt.button != (int)MouseButton.LeftMouse) { return; }

            // The slot fills the end of the new connection that matches its own direction, and the
            // other end stays null until it is dropped on a slot. evt.mousePosition gives the
            // starting point of the loose end.
            new Connection(m_GraphView, m_Direction == Direction.Output ? null : this, m_Direction == Direction.Output ? this : null, evt.mousePosition);
            evt.StopImmediatePropagation();
        }

        /// <summary>
        /// The mouse has exited the boundaries of the slot.
        /// </summary>
        /// <param name="evt">The mouse exit event.</param>
        private void OnMouseExit(MouseLeaveEvent evt)
        {
            m_Container.RemoveFromClassList("slot-container-highlight");
        }

        /// <summary>
        /// Used when starting a new connection.
        /// </summary>
        /// <param name="other"></param>
        public Connection ConnectTo(IConnectionSlot other)
        {
            // Two inputs or two outputs can never be joined. In that case, or when other is null,
            // null is returned.
            if (other == null || other.Direction == m_Direction) {
                return null;
            }

            // If there is already a connection between the two then return the connection.
            if (Connections != null && other.Connections != null) {
                // Comparing the two connection lists returns the existing link, so calling this
                // twice for the same pair does not create a duplicate.
                for (int i = 0; i < Connections.Count; ++i) {
                    for (int j = 0; j < other.Connections.Count; ++j) {
                        if (Connections[i] == other.Connections[j]) {
                            return Connections[i];
                        }
                    }
                }
            }

            // Input and output ends are assigned by direction no matter which slot started the
            // call.
            var connection = new Connection(m_GraphView, m_Direction == Direction.Input ? this : other, m_Direction == Direction.Output ? this : other, Vector2.zero);
            Connect(connection, other);
            return connection;
        }

        /// <summary>
        /// Connects the slot to the other element.
        /// </summary>
        /// <param name="connection">The connection that connects the two elements.</param>
        /// <param name="other">The other element which the connection is connected to.</param>
        public virtual void Connect(Connection connection, IConnectionSlot other)
        {
            // The Contains check also ends the mutual call below: when other calls back into this
            // slot, the connection is already in the list.
            if (connection == null || m_Connections.Contains(connection)) {
                return;
            }

            // Only one connection can be made in this slot. Disconnect any existing connections.
            if (m_Capacity == Capacity.Single && m_Connections.Count > 0) {
                // Single-capacity slots drop their old link from both ends before taking the new
                // one, so the far slot's list stays consistent.
                var connectionSlot = (m_Connections[0].Input == this ? m_Connections[0].Output : m_Connections[0].Input);
                connectionSlot.Disconnect(m_Connections[0]);
                Disconnect(m_Connections[0]);
            }

            m_Connections.Add(connection);
            m_Container.AddToClassList("slot-container-highlight");

            if (other != null) {
                // other is told with a null partner so it records the connection without calling
                // back a second time.
                other.Connect(connection, null);
            }
        }

        /// <summary>
        /// Returns the position of the connection socket.
        /// </summary>
        /// <param name="connectedNodePosition">The position of the other node.</param>
        /// <returns>The position of the connection socket.</returns>
        public Vector2 GetPosition(Vector2 connectedNodePosition)
        {
            // The connectedNodePosition argument is ignored. The socket is always the world-space
            // centre of the container; for example, a container at (100, 50) of size 20×10 gives
            // (110, 55).
            return m_Container.worldBound.position + new Vector2(m_Container.worldBound.width / 2, m_Container.worldBound.height / 2);
        }

        /// <summary>
        /// Disconnects the specified connection.
        /// </summary>
        /// <param name="connection">The connection to disconnect.</param>
        public virtual void Disconnect(Connection connection)
        {
            if (connection == null || !m_Connections.Contains(connection)) {
                return;
            }

            // The connection element is removed from the graph view as well as from this slot's
            // list.
            m_GraphView.RemoveElement(m_Connections[m_Connections.IndexOf(connection)], true);
            m_Connections.Remove(connection);
            if (m_Connections.Count == 0) {
                m_Container.RemoveFromClassList("slot-container-highlight");
            }

            // Once a link is removed the node's colour goes back to Default, or to Disabled if its
            // hierarchy is not enabled.
            var colorState = m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_EditorNode.RuntimeNode as ILogicNode) ? ColorState.Default : ColorState.Disabled;
            m_EditorNode.SetColorState(colorState, 0);
        }

        /// <summary>
        /// Disconnects all of the connections.
        /// </summary>
        public virtual void DisconnectAll()
        {
            // Running in reverse so that removals do not disturb the indices still to be visited.
            // Far-end slots are not updated here.
            for (int i = m_Connections.Count - 1; i >= 0; --i) {
                m_GraphView.RemoveElement(m_Connections[i]);
            }
            m_Connections.Clear();
            m_Container.RemoveFromClassList("slot-container-highlight");
        }

        /// <summary>
        /// A transition drag has started or stopped - change the border color based on the validity of the drag.
        /// </summary>
        /// <param name="start">True if the drag has started.</param>
        /// <param name="slot">The slot that changed.</param>
        private void OnTransitionStartStopDrag(bool start, IConnectionSlot slot)
        {
            // It is a valid slot if the current slot doesn't match the selected slot and the slot count doesn't exceed the capacity.
            if (start) {
                // A slot is flagged invalid only when it is not the dragged slot and it either has
                // no links and shares the dragged slot's direction, or it is single-capacity with
                // more than one link. A single-capacity slot with exactly one link stays valid.
                if (slot != this && ((m_Connections.Count == 0 && slot.Direction == m_Direction) || (m_Connections.Count > 1 && m_Capacity == Capacity.Single))) {
                    m_Container.RemoveFromClassList("valid-slot");
                    m_Container.AddToClassList("invalid-slot");
                }
            } else {
                m_Container.RemoveFromClassList("invalid-slot");
                m_Container.AddToClassList("valid-slot");
            }
        }

        /// <summary>
        /// Changes the color state of the key to either be highlighted or non-highlighted.
        /// </summary>
        /// <param name="colorState">The color state of the slot.</param>
        /// <param name="transitionDuration">The duration of the transition.</param>
        /// <param name="sourceNode">The source node that changed the color state.</param>
        public void SetColorState(ColorState colorState, float transitionDuration = 0, object sourceNode = null)
        {
            // Repeating the same state does nothing, so a fade that is already running is not
            // restarted.
            if (m_ColorState == colorState) {
                return;
            }
            m_ColorState = colorState;

            // Any fade still running is stopped so that two schedules never write the colour at
            // the same time.
            if (m_FadeScheduledEvent != null && m_FadeScheduledEvent.isActive) {
                m_FadeScheduledEvent.Pause();
                m_FadeScheduledEvent = null;
            }

            // Transition into the next state.
            var color = m_StateColors[(byte)m_ColorState];
            if (transitionDuration > 0) {
                // The fade starts from the current colour, so an interrupted fade carries on
                // smoothly from wherever it stopped.
                Color originalColor = m_Container.style.backgroundColor.value;
                var startTime = Time.realtimeSinceStartup;
                // Runs every 10 ms. The Lerp fraction is clamped to 1, so the last tick holds the
                // target colour; with a duration of 0.5 s, for example, a tick at 0.25 s is
                // half-way.
                m_FadeScheduledEvent = schedule.Execute(() =>
                {
                    SetBackgroundColor(Color.Lerp(originalColor, color, (Time.realtimeSinceStartup - startTime) / transitionDuration));
                }).Every(10).Until(() => Time.realtimeSinceStartup > startTime + transitionDuration);
            } else {
                SetBackgroundColor(color);
            }

            // Colorize the connections as well as the children. Only needs to be done with input connections.
            if (m_Direction == Direction.Input) {
                // Only input slots pass the state on to their connections, so each connection is
                // coloured once, from its input end.
                for (int i = 0; i < m_Connections.Count; ++i) {
                    // The color state may only be supposed to change if it is connected to the source node.
                    if (sourceNode != null) {
                        var outputSlot = m_Connections[i].Output;
                        if (outputSlot != null && outputSlot.EditorNode != null && outputSlot.EditorNode.RuntimeNode == sourceNode) {
                            m_Connections[i].SetColorState(colorState, transitionDuration);
                        }
                    } else {
                        m_Connections[i].SetColorState(colorState, transitionDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the background color of the slot.
        /// </summary>
        /// <param name="color">The color to change to.</param>
        public void SetBackgroundColor(Color color)
        {
            m_Container.style.backgroundColor = color;
        }

        /// <summary>
        /// The parent node has collapsed/expanded - update the collapsed icon.
        /// </summary>
        private void UpdateCollapsedIcon()
        {
            // Passing true to IsNodeHierarchyCollapsed affects how collapse is checked for this
            // node's hierarchy; the icon is shown only while that check reports collapsed.
            bool collapsed = m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyCollapsed(m_EditorNode.RuntimeNode, true);
            m_CollapsedIcon.style.display = collapsed ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public Vector2 WorldToLocal(Vector2 position) { return VisualElementExtensions.WorldToLocal(this, position); }
    }
}
