using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Runtime;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Views
{
    /// <summary>
    /// Handles the visual elements responsible for panning the graph in the editor view.
    /// </summary>
    public class GraphScroller : VisualElement
    {
        /// <summary>
        /// Both scrollers start in the middle of a 0 to 100 range, so the graph can be panned
        /// either way from the start.
        /// </summary>
        private const float c_SliderStartValue = 50;
        private const float c_SliderMaxValue = 100;
        /// <summary>
        /// Each unit the slider moves pans the graph by 25, so moving from 50 to 54 pans by 100.
        /// </summary>
        private const float c_SliderScrollMultiplier = 25;
        private const float c_SliderWidth = 0.05f;

        private GraphView m_GraphView;
        private Scroller m_HorizontalScroller;
        private float m_HorizontalScrollerAmount;
        private Scroller m_VerticalScroller;
        private float m_VerticalScrollerAmount;

        // Prevents loops when the scroller changes the position.
        private bool m_ScrollGraph = true;

        /// <summary>
        /// Returns the graph view this graph scroller is a child of.
        /// </summary>
        public GraphView GraphView { get { return m_GraphView; } }

        public GraphScroller(GraphWindow graphWindow)
        {
            style.flexGrow = 1;
            style.flexShrink = 0;
            graphWindow.VerticalLayout.Add(this);

            var graphLayout = new VisualElement();
            graphLayout.AddToClassList("horizontal-layout");
            Add(graphLayout);

            m_GraphView = new GraphView(graphWindow);
            graphLayout.Add(m_GraphView);

            m_VerticalScroller = new Scroller();
            m_VerticalScrollerAmount = c_SliderStartValue;
            m_VerticalScroller.highValue = c_SliderMaxValue;
            m_VerticalScroller.valueChanged += (c) => {
                // Only the change since the last value is applied, so the slider pans relative to
                // where the graph already is.
                var change = c - m_VerticalScrollerAmount;
                m_VerticalScrollerAmount = c;
                if (m_ScrollGraph) {
                    m_GraphView.ScrollGraph(0, change * c_SliderScrollMultiplier);
                }
            };
            graphLayout.Add(m_VerticalScroller);

            m_HorizontalScroller = new Scroller();
            m_HorizontalScroller.direction = SliderDirection.Horizontal;
            m_HorizontalScrollerAmount = c_SliderStartValue;
            m_HorizontalScroller.highValue = c_SliderMaxValue;
            m_HorizontalScroller.valueChanged += (c) => {
                var change = c - m_HorizontalScrollerAmount;
                m_HorizontalScrollerAmount = c;
                if (m_ScrollGraph) {
                    m_GraphView.ScrollGraph(change * c_SliderScrollMultiplier, 0);
                }
            };
            Add(m_HorizontalScroller);

            // The vertical scroller isn't calculated until after the graph window has been rendered. Use a callback to initialize the scroller once it has been initialized.
            EventCallback<GeometryChangedEvent> callback = null;
            // Runs once on the first geometry change and then removes itself, because the vertical
            // scroller's width is only known after layout.
            callback = (c) =>
            {
                // The horizontal scroller leaves a margin as wide as the vertical scroller so the
                // two do not overlap in the corner.
                m_HorizontalScroller.style.marginRight = m_VerticalScroller.layout.width;
                m_HorizontalScroller.value = m_HorizontalScrollerAmount;
                m_HorizontalScroller.Adjust(c_SliderWidth);
                m_VerticalScroller.value = m_VerticalScrollerAmount;
                m_VerticalScroller.Adjust(c_SliderWidth);
                UnregisterCallback(callback);
            };
            RegisterCallback(callback);

            graphWindow.OnGraphChange += ResetSliders;
        }

        /// <summary>
        /// Called when the graph has changed.
        /// </summary>
        private void ResetSliders(IGraph graph)
        {
            if (graph == null) { return; }
            
            // When the graph changes, both sliders go back to the middle without panning the new
            // graph.
            m_ScrollGraph = false;
            m_HorizontalScroller.value = c_SliderStartValue;
            m_VerticalScroller.value = c_SliderStartValue;
            m_ScrollGraph = true;
        }

        /// <summary>
        /// Unregister any events registered for this scroller.
        /// </summary>
        ~GraphScroller()
        {
            var graphWindow = m_GraphView.GraphWindow;
            graphWindow.OnGraphChange -= ResetSliders;
        }
    }
}
