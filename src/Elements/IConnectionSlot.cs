using System.Collections.Generic;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Determines if the connection is an input or output.
    /// </summary>
    public enum Direction
    {
        Input,
        Output,
    }

    /// <summary>
    /// A Connection Slot is one end of a connection which is connected through a Connection.
    /// </summary>
    public interface IConnectionSlot
    {
        /// <summary>
        /// The editor node that owns this slot.
        /// </summary>
        EditorNode EditorNode { get; }
        List<Connection> Connections { get; }
        Direction Direction { get; }

        /// <summary>
        /// Connect attaches an existing connection, while ConnectTo creates a new one.
        /// </summary>
        void Connect(Connection connection, IConnectionSlot other);
        Connection ConnectTo(IConnectionSlot other);
        Vector2 GetPosition(Vector2 connectedNodePosition);
        void Disconnect(Connection connection);
        void DisconnectAll();
        /// <summary>
        /// Takes a point already in slot local space; convert with WorldToLocal first.
        /// </summary>
        bool ContainsPoint(Vector2 localPoint);
        Vector2 WorldToLocal(Vector2 position);
    }
}
