using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using System.Collections.Generic;
using System;

namespace Opsive.GraphDesigner.Editor.Manipulators
{
    /// <summary>
    /// Shows the rectangle that the user is representing for the selection.
    /// </summary>
    public class RectangleSelector : GraphPanner
    {
        /// <summary>
        /// The rectangle is created once and re-added to the graph view on every drag, so one
        /// instance is reused across selections.
        /// </summary>
        private RectangleSelect m_Rectangle;

        /// <summary>
        /// Stored in the graph view's local space, so it is shifted by the pan offset when the view
        /// scrolls during a drag.
        /// </summary>
        private Vector2 m_StartMousePosition;
        /// <summary>
        /// View position at mouse down; the difference from the current position is how far the
        /// graph has panned since the drag began.
        /// </summary>
        private Vector3 m_StartGraphPosition;
        private List<ISelectable> m_NewSelection = new List<ISelectable>();
        /// <summary>
        /// Reused each pass to hold the selection the rectangle asks for, so anything else can be
        /// dropped from the selection.
        /// </summary>
        private HashSet<ISelectable> m_ModifiedSelectables = new HashSet<ISelectable>();
        private List<ISelectable> m_StartSelection = new List<ISelectable>();

        protected override bool CanPan { get { return true; } }
        protected override bool RequireMouseDown { get { return true; } }

        /// <summary>
        /// Initializes the RectangleSelector.
        /// </summary>
        /// <param name="graphView">The GraphView that the RectangleSelector is for.</param>
        public RectangleSelector(GraphView graphView) : base(graphView)
        {
            m_GraphView = graphView;
            // The plain left click starts a new selection, and the modifier variants below let the
            // drag toggle elements instead.
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Command });
            } else {
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
            }

            m_Rectangle = new RectangleSelect();
            m_Rectangle.style.position = Position.Absolute;
            // Zero offsets on every side stretch the element over the whole graph view, so the
            // drawn rectangle can reach any point in it.
            m_Rectangle.style.top = m_Rectangle.style.left = m_Rectangle.style.bottom = m_Rectangle.style.right = 0;
        }

        /// <summary>
        /// Register the callbacks.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();

            target.RegisterCallback<KeyDownEvent>(OnKeyDown);
            target.RegisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOutEvent);
        }

        /// <summary>
        /// Unregister the callbacks.
        /// </summary>
        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();

            target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
            target.UnregisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOutEvent);
        }

        /// <summary>
        /// The mouse button was clicked.
        /// </summary>
        /// <param name="e">The mouse down event.</param>
        protected override void OnMouseDown(MouseDownEvent e)
        {
            // While another part of the window holds exclusive selection, the rectangle must not
            // start or clear the selection.
            if (m_GraphView.GraphWindow.ExclusiveSelection) {
                return;
            }

            base.OnMouseDown(e);

            // m_Active is set by the base class only when an activator matched, so everything
            // below runs for accepted clicks only.
            if (!m_Active) {
                return;
            }

            // Without the action key a drag replaces the selection; with it the drag adds to or
            // toggles the existing one.
            if (!e.actionKey)
            {
                m_GraphView.ClearSelection();
            }
            m_StartSelection.Clear();
            m_StartSelection.AddRange(m_GraphView.Selection);

            m_GraphView.Add(m_Rectangle);
            m_StartGraphPosition = m_GraphView.ViewTransform.position;
            m_StartMousePosition = e.localMousePosition;
            // Start and End are equal until the mouse moves, so the rectangle paints nothing on a
            // plain click.
            m_Rectangle.End = m_Rectangle.Start = m_StartMousePosition;
        }

        /// <summary>
        /// Pan the graph.
        /// </summary>
        /// <param name="ts">The TimerState.</param>
        protected override void Pan(TimerState ts)
        {
            base.Pan(ts);

            // Moving the start corner by the pan offset keeps it pinned to the same graph point
            // while the view scrolls under it.
            var diff = m_StartGraphPosition - m_GraphView.ViewTransform.position;
            m_Rectangle.Start = m_StartMousePosition - new Vector2(diff.x, diff.y);
        }

        /// <summary>
        /// The mouse has been moved.
        /// </summary>
        /// <param name="e">The mouse move event.</param>
        protected override void OnMouseMove(MouseMoveEvent e)
        {
            // Moves outside the graph view are ignored, so the rectangle never extends past the
            // view's bounds.
            if (!m_Active || !m_GraphView.ContainsPoint(m_GraphView.WorldToLocal(e.mousePosition))) {
                return;
            }

            base.OnMouseMove(e);
            m_Rectangle.End = e.localMousePosition;
            SelectElements(e.actionKey);
            e.StopPropagation();
        }

        /// <summary>
        /// Selects the elements within the graph based on the current rectangle selection.
        /// </summary>
        /// <param name="actionKey">Is the action key down?</param>
        private void SelectElements(bool actionKey)
        {
            var rectangle = new Rect();
            // Start and End can be in any order, so min and max are taken per axis to give a
            // rectangle with positive width and height.
            rectangle.min = new Vector2(Math.Min(m_Rectangle.Start.x, m_Rectangle.End.x), Math.Min(m_Rectangle.Start.y, m_Rectangle.End.y));
            rectangle.max = new Vector2(Math.Max(m_Rectangle.Start.x, m_Rectangle.End.x), Math.Max(m_Rectangle.Start.y, m_Rectangle.End.y));

            // The inverse view matrix maps the rectangle from view space into content space,
            // undoing pan and zoom.
            rectangle = ComputeAxisAlignedBound(rectangle, m_GraphView.ViewTransform.matrix.inverse);

            m_NewSelection.Clear();
            // Find all of the visual elements that are in the rectangle.
            foreach (var element in m_GraphView.GraphElements)
            {
                // Each element is tested in its own local space, so the content-space rectangle is
                // converted per element.
                var elementRect = m_GraphView.ContentViewContainer.ChangeCoordinatesTo(element, rectangle);
                if (element is ISelectable selectable && selectable.CanSelect && element.Overlaps(elementRect))
                {
                    m_NewSelection.Add(selectable);
                }
            }

            var selection = m_GraphView.Selection;
            // The selection at the press (empty without the action key) with the covered elements toggled.
            m_ModifiedSelectables.Clear();
            m_ModifiedSelectables.UnionWith(m_StartSelection);
            m_ModifiedSelectables.SymmetricExceptWith(m_NewSelection);
            foreach (var selectable in m_ModifiedSelectables)
            {
                if (!selection.Contains(selectable)) {
                    m_GraphView.AddToSelection(selectable);
                }
            }
            if (selection != null)
            {
                // Walked backwards because RemoveFromSelection may shrink the list being iterated.
                for (var i = selection.Count - 1; i >= 0; --i)
                {
                    // Anything the rectangle no longer covers is dropped, so shrinking the drag
                    // deselects elements again.
                    if (m_ModifiedSelectables.Contains(selection[i]))
                        continue;
                    m_GraphView.RemoveFromSelection(selection[i]);
                }
            }
        }

        /// <summary>
        /// Compute the AABB of the rectangle after the transformation.
        /// </summary>
        /// <param name="rectangle">The rectangle the bounds should be computed on.</param>
        /// <param name="transform">The transform that should be applied.</param>
        /// <returns>The calculated rectangle.</returns>
        public Rect ComputeAxisAlignedBound(Rect rectangle, Matrix4x4 transform)
        {
            // Only two corners are mapped, which is enough while the matrix holds just scale and
            // translation and no rotation.
            Vector3 min = transform.MultiplyPoint3x4(rectangle.min);
            Vector3 max = transform.MultiplyPoint3x4(rectangle.max);
            // Need to handle the case where the value might be flipped.
            return Rect.MinMaxRect(Math.Min(min.x, max.x),
                                   Math.Min(min.y, max.y),
                                   Math.Max(min.x, max.x),
                                   Math.Max(min.y, max.y));
        }

        /// <summary>
        /// The mouse button was released.
        /// </summary>
        /// <param name="e">The mouse up event.</param>
        protected override void OnMouseUp(MouseUpEvent e)
        {
            if (!m_Active) {
                return;
            }

            base.OnMouseUp(e);
            var diff = m_StartGraphPosition - m_GraphView.ViewTransform.position;
            // Selection is refreshed only if the view panned, since panning moves elements under
            // the rectangle without any mouse move.
            if (diff != Vector3.zero)
            {
                SelectElements(e.actionKey);
            }
            m_GraphView.Remove(m_Rectangle);

            m_Rectangle.End = e.localMousePosition;
        }

        /// <summary>
        /// When the mouse is no longer captured the rectangle selector should no longer be active.
        /// </summary>
        /// <param name="e">The mouse capture out event.</param>
        private void OnMouseCaptureOutEvent(MouseCaptureOutEvent e)
        {
            if (!m_Active) {
                return;
            }

            // The mouse no longer is being captured thus the manipulator should not be active.
            m_Rectangle.RemoveFromHierarchy();
            // Losing capture, for example to another window, ends the drag and leaves the current
            // selection as it is.
            m_Active = false;
        }

        /// <summary>
        /// The key has been pressed. Escape should clear the selector.
        /// </summary>
        /// <param name="e">The key down event.</param>
        private void OnKeyDown(KeyDownEvent e)
        {
            if (e.keyCode != KeyCode.Escape || !m_Active) {
                return;
            }

            m_Rectangle.RemoveFromHierarchy();
            m_Active = false;
        }

        /// <summary>
        /// Shows a rectangle.
        /// </summary>
        private class RectangleSelect : ImmediateModeElement
        {
            // Selection
            private Color m_SelectionColor = new Color(0.188f, 0.4588f, 0.6862f, 0.5f);
            private Vector2 m_Start;
            private Vector2 m_End;

            /// <summary>
            /// The start position of the rectangle.
            /// </summary>
            public Vector2 Start {
                get { return m_Start; }
                set { m_Start = value; }
            }

            /// <summary>
            /// The end position of the rectangle.
            /// </summary>
            public Vector2 End {
                get { return m_End; }
                set { m_End = value; }
            }

            private Vector3[] m_Corners = new Vector3[4];

            /// <summary>
            /// Repaint the element.
            /// </summary>
            protected override void ImmediateRepaint()
            {
                // A zero-size rectangle would draw a degenerate quad and lines, so painting is
                // skipped.
                if (m_Start == m_End) {
                    return;
                }
                
                var rectangle = new Rect();
                rectangle.min = new Vector2(Math.Min(m_Start.x, m_End.x), Math.Min(m_Start.y, m_End.y));
                rectangle.max = new Vector2(Math.Max(m_Start.x, m_End.x), Math.Max(m_Start.y, m_End.y));
                
                m_Corners[0] = new Vector3(rectangle.xMin, rectangle.yMin, 0);
                m_Corners[1] = new Vector3(rectangle.xMax, rectangle.yMin, 0);
                m_Corners[2] = new Vector3(rectangle.xMax, rectangle.yMax, 0);
                m_Corners[3] = new Vector3(rectangle.xMin, rectangle.yMax, 0);

                // This empty Handles call runs before the raw GL calls, whose material state comes
                // from it.
                Handles.DrawPolyLine(new Vector3[] { Vector3.zero, Vector3.zero });
                GL.Begin(GL.QUADS);
                GL.Color(m_SelectionColor);
                for (int i = 0; i < 4; ++i)
                {
                    GL.Vertex(m_Corners[i]);
                }
                GL.End();

                var lineColor = new Color(m_SelectionColor.r, m_SelectionColor.g, m_SelectionColor.b, 1);
                DrawLine(m_Corners[0], m_Corners[1], lineColor);
                DrawLine(m_Corners[1], m_Corners[2], lineColor);
                DrawLine(m_Corners[2], m_Corners[3], lineColor);
                DrawLine(m_Corners[3], m_Corners[0], lineColor);
            }
            
            /// <summary>
            /// Draws a line between the start and end points.
            /// </summary>
            /// <param name="start">The starting position.</param>
            /// <param name="end">The ending position.</param>
            /// <param name="color">The color of the line.</param>
            private void DrawLine(Vector3 start, Vector3 end, Color color)
            {
                Handles.DrawPolyLine(new Vector3[] { Vector3.zero, Vector3.zero });
                GL.Begin(GL.LINES);
                GL.Color(color);
                GL.Vertex(start);
                GL.Vertex(end);
                GL.End();
            }
        }
    }
}
