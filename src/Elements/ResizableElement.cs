using Opsive.GraphDesigner.Editor.Manipulators;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.Shared.Editor.Utility;
using UnityEngine.UIElements;
using System;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// A target element that can be resized.
    /// </summary>
    public class ResizableElement : VisualElement
    {
        private VisualElement m_Target;
        private GraphView m_GraphView;

        /// <summary>
        /// Initializes the resizable element with the default values.
        /// </summary>
        /// <param name="target">The element that should be resized.</param>
        /// <param name="graphView">A reference to the graph view.</param>
        /// <param name="onValidate">The action to perform when checking whether the target should be resized.</param>
        /// <param name="onResized">The action to perform when resizing is complete.</param>
        public ResizableElement(VisualElement target, GraphView graphView, Func<bool> onValidate, Action onResized)
        {
            m_Target = target;
            m_GraphView = graphView;

            // The handle layout comes from this stylesheet, which places three columns with three
            // handles each around the target.
            styleSheets.Add(EditorUtility.LoadAsset<StyleSheet>("b89241537d9d3fb429f02a07292aace3"));

            // The column containers ignore picking so only the handles catch the mouse and the
            // target stays clickable between them.
            var left = new VisualElement()
            {
                name = "left",
                pickingMode = PickingMode.Ignore
            };
            // Corner handles combine two direction flags so one drag changes width and height
            // together.
            left.Add(CreateResizeElement("top-left-resize", Resizer.Direction.Left | Resizer.Direction.Top, onValidate, onResized));
            left.Add(CreateResizeElement("left-resize", Resizer.Direction.Left, onValidate, onResized));
            left.Add(CreateResizeElement("bottom-left-resize", Resizer.Direction.Left | Resizer.Direction.Bottom, onValidate, onResized));
            Add(left);

            var middle = new VisualElement()
            {
                name = "middle",
                pickingMode = PickingMode.Ignore
            };
            middle.Add(CreateResizeElement("top-resize", Resizer.Direction.Top, onValidate, onResized));
            // The center cell only fills the grid; it gets no resizer and lets clicks pass through
            // to the target.
            middle.Add(CreateResizeElement("middle-center", Resizer.Direction.None, onValidate, onResized));
            middle.Add(CreateResizeElement("bottom-resize", Resizer.Direction.Bottom, onValidate, onResized));
            Add(middle);

            var right = new VisualElement()
            {
                name = "right",
                pickingMode = PickingMode.Ignore
            };
            right.Add(CreateResizeElement("top-right-resize", Resizer.Direction.Top | Resizer.Direction.Right, onValidate, onResized));
            right.Add(CreateResizeElement("right-resize", Resizer.Direction.Right, onValidate, onResized));
            right.Add(CreateResizeElement("bottom-right-resize", Resizer.Direction.Right | Resizer.Direction.Bottom, onValidate, onResized));
            Add(right);

            // The overlay itself ignores picking so it never blocks clicks on the target's
            // content.
            pickingMode = PickingMode.Ignore;
        }

        /// <summary>
        /// Creates a new resize element.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="direction">The cursor direction to display.</param>
        /// <param name="onValidate">The action to perform when checking whether the target should be resized.</param>
        /// <param name="onResized">The action to perform when resizing is complete.</param>
        /// <returns>The created element.</returns>
        private VisualElement CreateResizeElement(string name, Resizer.Direction direction, Func<bool> onValidate, Action onResized)
        {
            var element = new VisualElement()
            {
                name = name
            };
            if (direction != Resizer.Direction.None) {
                // Each handle resizes the target, not itself, and asks onValidate before a change
                // and calls onResized when the drag ends.
                element.AddManipulator(new Resizer(graphView: m_GraphView, target: element, parent: m_Target, cursorDirection: direction, isResizable: true, onValidate, onResized: onResized));
            } else {
                element.pickingMode = PickingMode.Ignore;
            }
            return element;
        }
    }
}
