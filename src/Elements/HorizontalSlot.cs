using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;
using Opsive.GraphDesigner.Runtime;
namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Represents a Node slot that can be connected to in the horizontal axis.
    /// </summary>
    public class HorizontalSlot : Slot
    {
        /// <summary>
        /// Initialize the defaults.
        /// </summary>
        /// <param name="graphView">A reference to the GraphView.</param>
        /// <param name="node">The node that defines the slot.</param>
        /// <param name="direction">The direction of the connection.</param>
        /// <param name="capacity">The connection capacity.</param>
        public HorizontalSlot(GraphView graphView, EditorNode node, Direction direction, Capacity capacity) : base(graphView, node, direction, capacity)
        {
        }
    }
}
