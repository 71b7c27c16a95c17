using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Manipulators
{

    /// <summary>
    /// Drags the content container so that it appears the elements are being moved.
    /// </summary>
    public class ContentDragger : GraphPanner
    {
        public event System.Action OnStart;
        public event System.Action OnEnd;

        private Vector2 m_Start;
        private Vector3 m_GraphPosition;
        private bool m_CanPan;
        private bool m_Dirty;

        protected override bool CanPan { get => m_CanPan; }
        protected override bool RequireMouseDown { get => true; }

        /// <summary>
        /// ContentDragger constructor.
        /// </summary>
        /// <param name="graphView">The graph view that the manipulator belongs to.</param>
        /// <param name="middleMouseActivation">Is the middle mouse used to activate the manipulator?</param>
        public ContentDragger(GraphView graphView, bool middleMouseActivation = false) : base(graphView)
        {
            m_GraphView = graphView;

            // In middle-mouse mode, dragging pans the whole graph, so edge scrolling is turned
            // off.
            m_CanPan = !middleMouseActivation;
            var activationFilter = new ManipulatorActivationFilter { button = MouseButton.LeftMouse };
            if (middleMouseActivation) {
                // In that mode the left button also needs Alt; otherwise a plain left press
                // activates.
                activationFilter.modifiers = EventModifiers.Alt;
            }
            activators.Add(activationFilter);
            if (middleMouseActivation) {
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.MiddleMouse });
            }
        }

        /// <summary>
        /// The mouse has been pressed.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseDown(MouseDownEvent e)
        {
            base.OnMouseDown(e);

            if (!m_Active) {
                return;
            }

            // Stored in content space so the grabbed point can be kept under the cursor.
            m_Start = m_GraphView.ContentViewContainer.WorldToLocal(e.mousePosition);
            m_GraphPosition = m_GraphView.ViewTransform.position;
            OnStart?.Invoke();
        }

        /// <summary>
        /// Pans the elements when they are near by the edge.
        /// </summary>
        /// <param name="ts">The time state.</param>
        protected override void Pan(TimerState ts)
        {
            base.Pan(ts);

            // Graph panning is handled in the base.
            if (target is GraphView) {
                return;
            }

            // After the view scrolls, selected elements move the opposite way so they stay under
            // the cursor; a view shift of +3 in x gives -3.
            var diff = m_GraphPosition - m_GraphView.ViewTransform.position;
            // The call comes before || so it still runs once m_Dirty is set.
            m_Dirty = m_GraphView.MoveSelectedElements(diff) || m_Dirty;
            m_GraphPosition = m_GraphView.ViewTransform.position;
        }

        /// <summary>
        /// The mouse has moved.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseMove(MouseMoveEvent e)
        {
            if (!m_Active) {
                return;
            }

            base.OnMouseMove(e);

            if (target is GraphView) {
                Vector2 diff = m_GraphView.ContentViewContainer.WorldToLocal(e.mousePosition) - m_Start;

                Vector3 scale = m_GraphView.ContentViewContainer.transform.scale;
                // Scaling the content-space difference puts the grabbed point back under the
                // cursor; at scale 2, a 10-unit diff shifts the view 20.
                m_GraphView.UpdateViewTransform(m_GraphView.ContentViewContainer.transform.position + Vector3.Scale(diff, scale), scale);
            } else {
                m_Dirty = m_GraphView.MoveSelectedElements(e.mouseDelta) || m_Dirty;
            }
        }

        /// <summary>
        /// The mouse has been released.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseUp(MouseUpEvent e)
        {
            base.OnMouseUp(e);

            // Undo is recorded and the graph saved only if some move reported a change.
            if (m_Dirty) {
                m_GraphView.GraphWindow.RecordUndo("Move Element");
                m_GraphView.GraphWindow.SerializeGraph(false, true);
            }
            m_Dirty = false;
            // OnEnd fires for every mouse up reaching this handler, even when no drag was active.
            OnEnd?.Invoke();
        }
    }
}
