using Opsive.GraphDesigner.Runtime;

namespace Opsive.GraphDesigner.Editor.Controls.WatchedFields
{
    /// <summary>
    /// Control for drawing watched fields inside a node.
    /// </summary>
    public class DefaultWatchedFieldControl : WatchedFieldBase
    {
        /// <summary>
        /// Gets the value of the watched field for the specified node.
        /// </summary>
        /// <param name="node">The node that has the watched field.</param>
        /// <param name="index">Optional index in-case the field belongs to an array/list.</param>
        /// <returns>The watched field value.</returns>
        public override object GetWatchedParent(ILogicNode node, int index) { return node; }
    }
}
