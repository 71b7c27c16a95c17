using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Controls.NodeViews
{
    /// <summary>
    /// Base NodeView control to hold reference field node.
    /// </summary>
    public abstract class NodeViewBase
    {
        /// <summary>
        /// Adds the custom node view to the parent.
        /// </summary>
        /// <param name="graphWindow">Reference to the GraphWindow.</param>
        /// <param name="parent">The visual element parent.</param>
        /// <param name="node">The logic node or NodeData the view is bound to.</param>
        public abstract void AddNodeView(GraphWindow graphWindow, VisualElement parent, object node);

        /// <summary>
        /// No-op by default; views that keep their own interactive elements can override it to
        /// follow the node's enabled state.
        /// </summary>
        public virtual void SetEnabled(bool enable) { }
    }
}
