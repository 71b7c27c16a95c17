using Opsive.GraphDesigner.Editor.Views;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Provides a base class for all vertical slots.
    /// </summary>
    public class VerticalSlot : Slot
    {
        /// <summary>
        /// Constructor for the slot.
        /// </summary>
        /// <param name="graphView">A reference to the graph view.</param>
        /// <param name="node">The node that houses the slot.</param>
        /// <param name="direction">Whether the slot is an input or output slot.</param>
        /// <param name="capacity">The maximum number of connection the slot supports.</param>
        public VerticalSlot(GraphView graphView, EditorNode node, Direction direction, Capacity capacity) : 
            base(graphView, node, direction, capacity)
        {
        }
    }
}
