using Opsive.GraphDesigner.Runtime;
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Visual element which represents the IEventNode node in the graph.
    /// </summary>
    public class EventNode : EditorNode
    {
        private IEventNode m_EventNode;
        private LogicNode m_AttachedNode;

        /// <summary>
        /// An event node attached to a logic node is never selected on its own; clicks fall through
        /// to selection of the attached node.
        /// </summary>
        public override bool CanSelect { get => m_AttachedNode == null; }
        public override bool VerticalIcon { get => false; }
        public override object RuntimeNode { get => m_EventNode; }
        protected override Color DefaultColor { get => m_GraphWindow.GraphEditor.IsTree ? base.DefaultColor : (EditorGUIUtility.isProSkin ? new Color(0.197f, 0.197f, 0.197f, 0.9f) : new Color(0.697f, 0.697f, 0.697f, 0.9f) );}
        public IEventNode Node { get => m_EventNode; }

        /// <summary>
        /// Initializes the EventNode.
        /// </summary>
        /// <param name="graphWindow">The GraphWindow that the node is being displayed within.</param>
        /// <param name="eventNode">The IEventNode that is associated with this node.</param>
        /// <param name="nodeProperties">The NodeProperties that belongs to the EventNode.</param>
        /// <param name="index">The index of the node.</param>
        public EventNode(GraphWindow graphWindow, IEventNode eventNode, NodeProperties nodeProperties, int index) : base(graphWindow, eventNode)
        {
            m_EventNode = eventNode;

            // The guid comes from the stored properties so the view keeps the identity used by
            // NodeByGuid lookups.
            m_Guid = nodeProperties.GetGuid();

            style.alignItems = Align.Center;
            style.position = Position.Absolute;
            // In a tree the event node is a root, so only an output slot is created and it places
            // itself from its own stored position.
            if (graphWindow.GraphEditor.IsTree) {
                // The event node is always top so hide the input slot.
                m_OutputSlot = new HorizontalSlot(graphWindow.GraphView, this, Direction.Output, Capacity.Single);
                m_SelectionContainer.Add(m_OutputSlot as VisualElement);
                SetPosition(nodeProperties.Position, nodeProperties.Width);
            } else {
                // Outside a tree the node has no slots and is positioned by the logic node it
                // attaches to, if any.
                AttachNode(m_EventNode.ConnectedIndex);
                m_TitleContainer.AddToClassList("graph-event-title-container");
            }
            UpdateNodeView();

            UpdateNodeProperties(nodeProperties);

            // The enabled check passes false to ask about the event node array, using the index
            // given by the caller.
            SetColorState(graphWindow.Graph.IsNodeEnabled(false, index) ? ColorState.Default : ColorState.Disabled);
        }

        /// <summary>
        /// Attaches the node to the specified connection index.
        /// </summary>
        /// <param name="connectedIndex">The index that the node should be attached to.</param>
        public void AttachNode(ushort connectedIndex)
        {
            // The previous logic node's back reference is cleared first so two event nodes never
            // claim one logic node.
            if (m_AttachedNode != null) {
                m_AttachedNode.AttachedEventNode = null;
            }
            // ushort.MaxValue marks an unattached node; it then keeps whatever position it already
            // has.
            if (connectedIndex == ushort.MaxValue) {
                m_AttachedNode = null;
                return;
            }

            var connectedNode = m_GraphWindow.Graph.LogicNodeProperties[connectedIndex];
            // The logic node view must already exist in NodeByGuid, so logic nodes have to be
            // built before event nodes.
            m_AttachedNode = m_GraphWindow.GraphView.NodeByGuid[connectedNode.GuidString] as LogicNode;
            m_AttachedNode.AttachedEventNode = this;
            SetPosition(connectedNode.Position, connectedNode.Width);
        }

        /// <summary>
        /// Positions the node based on siblings or attached node.
        /// </summary>
        /// <param name="newPos">The new position of the node.</param>
        /// <param name="width">The size of the actual element being positioned.</param>
        protected override void SetPosition(Vector3 newPos, float width)
        {
            // Position it over the connected node if it's the parent. Set the default position otherwise.
            if (m_AttachedNode != null) {
                var connectedNode = m_GraphWindow.Graph.LogicNodeProperties[m_AttachedNode.Node.Index];
                // Centres the event node above the logic node: a 200 wide logic node with a 120
                // wide event node gives an xOffset of 40.
                var xOffset = (connectedNode.Width - width) / 2;
                // The snapped logic node position is used and the node is shifted up by the
                // attached offset, so it sits directly above.
                var newPosition = m_GraphView.GridBackground.SnapPosition(connectedNode.Position) + new Vector2(xOffset, -m_GraphWindow.GraphView.InitialAttachedEventNodeOffset);
                SetPosition(newPosition, connectedNode.Width, false);
            } else {
                base.SetPosition(newPos, width);
            }
        }

        /// <summary>
        /// Sets the width of the node.
        /// </summary>
        /// <param name="width">The width of the node.</param>
        protected override void SetWidth(float width)
        {
            // Null event properties mean the graph is being swapped, so width changes are ignored.
            if (m_GraphWindow.Graph.EventNodeProperties == null) {
                // The window is in the process of changing.
                return;
            }
            // The node may not exist yet.
            var eventNodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(m_EventNode);
            if (eventNodeIndex == ushort.MaxValue) {
                return;
            }
            var nodeProperties = m_GraphWindow.Graph.EventNodeProperties[eventNodeIndex];
            var xDiff = width - nodeProperties.Width;

            // No position or index change.
            if (xDiff == 0) {
                return;
            }

            // The properites need to know about the new width.
            nodeProperties.Width = width;
            // The struct copy is stored back before positioning because SetPosition reads the
            // width from the array.
            m_GraphWindow.Graph.EventNodeProperties[eventNodeIndex] = nodeProperties;

            // Update the nodes position with the updated width.
            SetPosition(nodeProperties.Position, nodeProperties.Width);

            base.SetWidth(width);
        }

        /// <summary>
        /// Called when the node changes position.
        /// </summary>
        /// <param name="newPos">The new location of the node.</param>
        public override void SetPosition(Vector3 newPos)
        {
            var eventNodeIndex = m_GraphWindow.GraphEditor.GetNodeIndex(m_EventNode);
            // The node may not exist yet. Also, the position should not be modified if this event node is attached.
            if (m_AttachedNode != null || eventNodeIndex == ushort.MaxValue) {
                return;
            }

            // Call set position with the actual node width rather than the width of this node.
            SetPosition(newPos, m_GraphWindow.Graph.EventNodeProperties[eventNodeIndex].Width);
        }
    }
}
