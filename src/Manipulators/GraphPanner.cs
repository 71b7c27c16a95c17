using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Manipulators
{
    /// <summary>
    /// Base manipulator which pans the graph view.
    /// </summary>
    public abstract class GraphPanner : MouseManipulator
    {
        /// <summary>
        /// Width in pixels of the band along each edge where edge scrolling starts.
        /// </summary>
        private const float c_TransitionPanOffset = 100f;

        protected GraphView m_GraphView;
        protected bool m_Active;
        private IVisualElementScheduledItem m_PanSchedule;
        private Vector3 m_PanDiff;

        protected abstract bool CanPan { get; }
        protected abstract bool RequireMouseDown { get; }

        /// <summary>
        /// GraphPanner constructor.
        /// </summary>
        /// <param name="graphView">The graph view that the manipulator belongs to.</param>
        public GraphPanner(GraphView graphView)
        {
            m_GraphView = graphView;
        }

        /// <summary>
        /// Callback that is triggered when the target is attached to the panel.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            // Pan.
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            // When the target is a child element, moves and releases over the rest of the graph
            // view must still reach this manipulator.
            if (!(target is GraphView)) {
                m_GraphView.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            }

            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            if (!(target is GraphView)) {
                m_GraphView.RegisterCallback<MouseUpEvent>(OnMouseUp);
            }

            // The mouse up can be received outside of the graph, such as in the breadcrumbs. Register the event anyways so the panning will stop.
            m_GraphView.GraphWindow.rootVisualElement.parent.RegisterCallback<MouseUpEvent>(OnMouseUp);

            // When panning aroudn the graph the mouse may move outside of the VisualElement, but inside the window. When the mouse comes back to the visual element
            // it will see the mouse down so it will begin the panning again. Register to the parent so the mouse will always be captured.
            m_GraphView.GraphWindow.rootVisualElement.parent.RegisterCallback<MouseMoveEvent>(OnMouseMove);
        }

        /// <summary>
        /// Callback that is triggered when the target is detached from the panel.
        /// </summary>
        protected override void UnregisterCallbacksFromTarget()
        {
            // Pan.
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            // These removals mirror the registrations above; a handler left on the graph view or
            // root parent would keep firing after detach.
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            if (!(target is GraphView)) {
                m_GraphView.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            }
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            if (!(target is GraphView)) {
                m_GraphView.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            }

            // The mouse up can be received outside of the graph, such as in the breadcrumbs. Unregister the event.
            m_GraphView.GraphWindow.rootVisualElement.parent.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            m_GraphView.GraphWindow.rootVisualElement.parent.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
        }

        /// <summary>
        /// The mouse has been pressed.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnMouseDown(MouseDownEvent e)
        {
            if (m_Active || !CanStartManipulation(e)) {
                return;
            }

            // Manipulators that don't require a press are activated from OnMouseMove instead.
            if (!RequireMouseDown) {
                return;
            }

            Activate();
        }

        /// <summary>
        /// Prepare the manipulator.
        /// </summary>
        private void Activate()
        {
            if (m_Active) {
                return;
            }

            m_Active = true;
            m_PanDiff = Vector3.zero;

            // Only enable the pan schedule if the graph can be panned.
            if (CanPan && m_PanSchedule == null) {
                // Created once and reused by later activations; it stays paused until the cursor
                // enters an edge band.
                m_PanSchedule = target.schedule.Execute(Pan).Every(10).StartingIn(10);
                m_PanSchedule.Pause();
            }
        }

        /// <summary>
        /// Pans the graph.
        /// </summary>
        /// <param name="ts">The time state.</param>
        protected virtual void Pan(TimerState ts)
        {
            // Subtracting scrolls toward the nearby edge: a negative x near the left edge raises
            // the view position.
            m_GraphView.UpdateViewTransform(m_GraphView.ViewTransform.position - m_PanDiff, m_GraphView.ViewTransform.scale);
        }

        /// <summary>
        /// The mouse has moved.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnMouseMove(MouseMoveEvent e)
        {
            // With a press required, an inactive or non-panning manipulator ignores moves;
            // otherwise the first move activates it.
            if (!m_Active || !CanPan) {
                // The graph may not be able to pan, but some manipulators (such as the ContentDragger) only fire when the mouse has been pressed.
                if (!m_Active && !RequireMouseDown) {
                    Activate();
                } else {
                    return;
                }
            }

            m_PanDiff = GetEffectivePanSpeed(m_GraphView.WorldToLocal(e.mousePosition));
            if (m_PanDiff != Vector3.zero) {
                m_PanSchedule.Resume();
            } else {
                m_PanSchedule.Pause();
            }
            // Stops the event so the graph view and root-parent registrations don't handle the
            // same move again.
            e.StopPropagation();
        }

        /// <summary>
        /// Returns the pan speed at which the graph should move.
        /// </summary>
        /// <param name="mousePos">The mouse position.</param>
        /// <returns>The pan speed at which the graph should move.</returns>
        private Vector2 GetEffectivePanSpeed(Vector2 mousePos)
        {
            // The new effective mouse position is clamped at the PanAreaLenght away from the rect.
            var effectiveMousePos = Vector2.zero;
            // Inside the band, speed rises linearly from 2 at its inner edge to 6 at the border; x
            // = 50 gives -((50/100) + 0.5) * 4 = -4.
            if (mousePos.x <= c_TransitionPanOffset) {
                effectiveMousePos.x = -(((c_TransitionPanOffset - mousePos.x) / c_TransitionPanOffset) + 0.5f) * 4;
            } else if (mousePos.x >= m_GraphView.contentContainer.layout.width - c_TransitionPanOffset) {
                effectiveMousePos.x = (((mousePos.x - (m_GraphView.contentContainer.layout.width - c_TransitionPanOffset)) / c_TransitionPanOffset) + 0.5f) * 4;
            }
            if (mousePos.y <= c_TransitionPanOffset) {
                effectiveMousePos.y = -(((c_TransitionPanOffset - mousePos.y) / c_TransitionPanOffset) + 0.5f) * 4;
            } else if (mousePos.y >= m_GraphView.contentContainer.layout.height - c_TransitionPanOffset) {
                effectiveMousePos.y = (((mousePos.y - (m_GraphView.contentContainer.layout.height - c_TransitionPanOffset)) / c_TransitionPanOffset) + 0.5f) * 4;
            }

            // Speed keeps rising past the border, so the length is capped at 10; x = -200 gives
            // -14, capped to -10.
            effectiveMousePos = Vector2.ClampMagnitude(effectiveMousePos, 10);
            return effectiveMousePos;
        }

        /// <summary>
        /// The mouse has been released.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnMouseUp(MouseUpEvent e)
        {
            if (!m_Active || !CanStopManipulation(e)) {
                return;
            }

            // Pausing stops edge scrolling on release; the schedule is kept for the next
            // activation.
            m_Active = false;
            if (m_PanSchedule != null) {
                m_PanSchedule.Pause();
            }
            target.ReleaseMouse();
            e.StopPropagation();
        }
    }
}
