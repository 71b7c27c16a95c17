using Opsive.GraphDesigner.Editor.Views;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Manipulators
{
    /// <summary>
    /// Zooms the graph view's content about the mouse with the mouse wheel, or scrolls it when the settings ask for that.
    /// </summary>
    public class ContentZoomer : Manipulator
    {
        private const float c_ScaleStep = 0.15f;
        private const float c_ScrollSpeed = 10f;

        public float minScale { get; set; } = Constants.MinScaleAmount;
        public float maxScale { get; set; } = Constants.MaxScaleAmount;

        /// <summary>
        /// Registers the callbacks on the target.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<WheelEvent>(OnWheel);
        }

        /// <summary>
        /// Unregisters the callbacks from the target.
        /// </summary>
        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<WheelEvent>(OnWheel);
        }

        /// <summary>
        /// The mouse wheel has been turned.
        /// </summary>
        /// <param name="evt">The wheel event.</param>
        private void OnWheel(WheelEvent evt)
        {
            var graphView = target as GraphView;
            if (graphView == null || evt.delta.y == 0) {
                return;
            }

            var settings = graphView.GraphWindow.GraphEditor?.Settings;
            if (settings != null && settings.MouseWheelScrollsGraph) {
                graphView.ScrollGraph(evt.delta.x * c_ScrollSpeed, evt.delta.y * c_ScrollSpeed);
                evt.StopPropagation();
                return;
            }

            // Turning the wheel towards the user (positive delta) zooms out.
            var viewTransform = graphView.ViewTransform;
            var scale = viewTransform.scale.x;
            var newScale = Mathf.Clamp(evt.delta.y > 0 ? scale / (1 + c_ScaleStep) : scale * (1 + c_ScaleStep), minScale, maxScale);
            // The content point under the mouse stays under the mouse.
            var mouse = graphView.WorldToLocal(evt.mousePosition);
            var contentPoint = (new Vector3(mouse.x, mouse.y, 0) - viewTransform.position) / scale;
            graphView.UpdateViewTransform(new Vector3(mouse.x, mouse.y, 0) - contentPoint * newScale, new Vector3(newScale, newScale, 1));
            evt.StopPropagation();
        }
    }
}
