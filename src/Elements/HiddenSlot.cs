using Opsive.Shared.Editor.UIElements;
using Opsive.GraphDesigner.Editor.Views;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Opsive.GraphDesigner.Runtime;
namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Represents a Node slot that can be connected to other slots.
    /// </summary>
    public class HiddenSlot : IConnectionSlot
    {
        private GraphView m_GraphView;
        private Direction m_Direction;
        private Capacity m_Capacity;
        private EditorNode m_EditorNode;
        private List<Connection> m_Connections = new List<Connection>( );

        /// <summary>
        /// Direction getter.
        /// </summary>
        public Direction Direction { get { return m_Direction; } }

        /// <summary>
        /// Capacity getter.
        /// </summary>
        public Capacity Capacity { get { return m_Capacity; } }

        /// <summary>
        /// EditorNode getter.
        /// </summary>
        public EditorNode EditorNode { get { return m_EditorNode; } }

        /// <summary>
        /// Connections getter.
        /// </summary>
        public List<Connection> Connections { get { return m_Connections; } }

        /// <summary>
        /// Initialize the defaults.
        /// </summary>
        /// <param name="graphView">A reference to the GraphView.</param>
        /// <param name="node">The node that defines the slot.</param>
        /// <param name="direction">The direction of the connection.</param>
        /// <param name="capacity">The connection capacity.</param>
        public HiddenSlot(GraphView graphView, EditorNode node, Direction direction, Capacity capacity)
        {
            m_GraphView = graphView;
            m_EditorNode = node;
            m_Direction = direction;
            m_Capacity = capacity;
            graphView.AddElement(this);
        }

        /// <summary>
        /// Connect to the specified slot.
        /// </summary>
        /// <param name="other">The slot to connect to.</param>
        /// <returns>The connection that was created.</returns>
        public Connection ConnectTo(IConnectionSlot other)
        {
            if (other == null || other.Direction == m_Direction) {
                return null;
            }

            // The slots are already connected.
            if (Connections != null && other.Connections != null) {
                for (int i = 0; i < Connections.Count; ++i) {
                    for (int j = 0; j < other.Connections.Count; ++j) {
                        if (Connections[i] == other.Connections[j]) {
                            return Connections[i];
                        }
                    }
                }
            }

            // The slot whose direction is Input fills the connection's input end and the other
            // slot fills the output end, so either side can start the call with the same result.
            var connection = new Connection(m_GraphView, (m_Direction == Direction.Input ? this : other), (m_Direction == Direction.Output ? this : other),
                                            Vector2.zero);
            Connect(connection, other);
            return connection;
        }

        /// <summary>
        /// Create a connection between this and another slot.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void Connect(Connection connection, IConnectionSlot other)
        {
            // Returning on a known connection stops the mutual call below from recursing, since
            // the other slot calls back with a null other.
            if (connection == null || m_Connections.Contains(connection)) {
                return;
            }
            // Remove the connection if the capacity is set to Single and there is already an existing connection.
            if (m_Capacity == Capacity.Single && m_Connections.Count > 0) {
                // Under Single capacity the old connection is removed from the far slot first,
                // then from this one, so neither end keeps a stale entry.
                var otherSlot = (m_Connections[0].Input == this ? m_Connections[0].Output : m_Connections[0].Input);
                otherSlot.Disconnect(m_Connections[0]);

                Disconnect(m_Connections[0]);
            }

            m_Connections.Add(connection);
            if (other != null) {
                // Passing null as the other slot makes the far side add the connection without
                // calling back here again.
                other.Connect(connection, null);
            }
        }

        /// <summary>
        /// Returns the connection position.
        /// </summary>
        /// <param name="connectedNodePosition">The position of the connectedNode.</param>
        /// <returns>The connection position</returns>
        public Vector2 GetPosition(Vector2 connectedNodePosition)
        {
            // A hidden slot has no visual of its own, so connections attach to the centre of the
            // node's world bounds; the passed position is not used. For bounds at (100, 50) sized
            // 80 by 40 the result is (140, 70).
            var worldRect = m_EditorNode.worldBound;
            return worldRect.position + new Vector2(worldRect.width / 2, worldRect.height / 2);
        }

        /// <summary>
        /// Disconnect from the connection.
        /// </summary>
        /// <param name="connection">The connection that should be disconnected.</param>
        public void Disconnect(Connection connection)
        {
            if (connection == null || !m_Connections.Contains(connection)) {
                return;
            }

            // The graph element is removed before the list entry, while the index lookup can still
            // find it.
            m_GraphView.RemoveElement(m_Connections[m_Connections.IndexOf(connection)], true);
            m_Connections.Remove(connection);
            // Update the color if the node is not disabled.
            var colorState = (m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_EditorNode.RuntimeNode as ILogicNode) ? ColorState.Default : ColorState.Disabled);
            m_EditorNode.SetColorState(colorState);
        }

        /// <summary>
        /// Removes all of the connections.
        /// </summary>
        public void DisconnectAll()
        {
            // Walking backwards keeps the remaining indexes valid if removing an element changes
            // the list.
            for (int i = m_Connections.Count - 1; i >= 0; --i) {
                m_GraphView.RemoveElement(m_Connections[i], true);
            }
            m_Connections.Clear();
        }

        /// <summary>
        /// Determines if the local point is contained within the connection.
        /// </summary>
        /// <param name="localPoint">The local coordinates.</param>
        /// <returns>True if the local point is contained within the connection.</returns>
        public bool ContainsPoint(Vector2 localPoint)
        {
            return m_EditorNode.ContainsPoint(localPoint);
        }

        /// <summary>
        /// World position to local position converter.
        /// </summary>
        /// <param name="position">World position.</param>
        /// <returns>Local position.</returns>
        public Vector2 WorldToLocal(Vector2 position)
        {
            return m_EditorNode.WorldToLocal(position);
        }
    }
}
