// Stand-in for the Unity engine: the UI toolkit's ScrollView (content moved inside a viewport by scroll bars and the wheel).
using System;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }

    /// <summary>
    /// Unity's ScrollView also has ScrollTo, touch scrolling with elasticity and scroller
    /// visibility settings; this stub has none of them, and it shows each scroller only while its
    /// axis overflows, as Unity's default Auto visibility does.
    /// </summary>
    public class ScrollView : VisualElement
    {
        public static readonly string ussClassName = "unity-scroll-view";
        public static readonly string viewportUssClassName = ussClassName + "__content-viewport";
        public static readonly string contentUssClassName = ussClassName + "__content-container";
        public static readonly string hScrollerUssClassName = ussClassName + "__horizontal-scroller";
        public static readonly string vScrollerUssClassName = ussClassName + "__vertical-scroller";

        // Pixels scrolled by one wheel notch.
        private const float c_WheelScrollSize = 18;

        private readonly VisualElement m_ContentViewport;
        private readonly VisualElement m_ContentContainer;
        private ScrollViewMode m_Mode;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            var contentAndVerticalScroll = new VisualElement();
            contentAndVerticalScroll.name = "unity-content-and-vertical-scroll-container";
            contentAndVerticalScroll.style.flexDirection = FlexDirection.Row;
            hierarchy.Add(contentAndVerticalScroll);

            m_ContentViewport = new VisualElement();
            m_ContentViewport.name = "unity-content-viewport";
            m_ContentViewport.AddToClassList(viewportUssClassName);
            m_ContentViewport.style.overflow = Overflow.Hidden;
            contentAndVerticalScroll.Add(m_ContentViewport);
            m_ContentContainer = new VisualElement();
            m_ContentContainer.name = "unity-content-container";
            m_ContentContainer.AddToClassList(contentUssClassName);
            m_ContentViewport.Add(m_ContentContainer);

            verticalScroller = new Scroller(0, 0, v => UpdateContentTransform(), SliderDirection.Vertical);
            verticalScroller.AddToClassList(vScrollerUssClassName);
            contentAndVerticalScroll.Add(verticalScroller);
            horizontalScroller = new Scroller(0, 0, v => UpdateContentTransform(), SliderDirection.Horizontal);
            horizontalScroller.AddToClassList(hScrollerUssClassName);
            hierarchy.Add(horizontalScroller);

            mode = scrollViewMode;
            RegisterCallback<WheelEvent>(OnWheel);
            RegisterCallback<GeometryChangedEvent>(evt => UpdateScrollers());
            m_ContentContainer.RegisterCallback<GeometryChangedEvent>(evt => UpdateScrollers());
            UpdateScrollers();
        }

        public override VisualElement contentContainer { get { return m_ContentContainer; } }
        public Scroller horizontalScroller { get; private set; }
        public Scroller verticalScroller { get; private set; }

        public ScrollViewMode mode {
            get { return m_Mode; }
            set {
                m_Mode = value;
                m_ContentContainer.style.flexDirection = value == ScrollViewMode.Horizontal ? FlexDirection.Row : FlexDirection.Column;
                UpdateScrollers();
            }
        }

        // How far the content is scrolled; kept within what the content's size allows.
        public Vector2 scrollOffset {
            get { return new Vector2(horizontalScroller.value, verticalScroller.value); }
            set {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
                UpdateContentTransform();
            }
        }

        private bool CanScrollVertically { get { return m_Mode != ScrollViewMode.Horizontal; } }
        private bool CanScrollHorizontally { get { return m_Mode != ScrollViewMode.Vertical; } }

        // The scroll range is the part of the content that does not fit in the scroll view.
        private void UpdateScrollers()
        {
            var overflowX = CanScrollHorizontally ? Mathf.Max(0, m_ContentContainer.layout.width - layout.width) : 0;
            var overflowY = CanScrollVertically ? Mathf.Max(0, m_ContentContainer.layout.height - layout.height) : 0;
            horizontalScroller.highValue = overflowX;
            verticalScroller.highValue = overflowY;
            horizontalScroller.style.display = overflowX > 0 ? DisplayStyle.Flex : DisplayStyle.None;
            verticalScroller.style.display = overflowY > 0 ? DisplayStyle.Flex : DisplayStyle.None;
            if (overflowX > 0) {
                horizontalScroller.Adjust(layout.width / m_ContentContainer.layout.width);
            }
            if (overflowY > 0) {
                verticalScroller.Adjust(layout.height / m_ContentContainer.layout.height);
            }
            UpdateContentTransform();
        }

        private void UpdateContentTransform()
        {
            m_ContentContainer.transform.position = new Vector3(-horizontalScroller.value, -verticalScroller.value, 0);
        }

        private void OnWheel(WheelEvent evt)
        {
            var previous = scrollOffset;
            if (CanScrollVertically && verticalScroller.highValue > 0) {
                verticalScroller.value += evt.delta.y * c_WheelScrollSize;
            } else if (CanScrollHorizontally && horizontalScroller.highValue > 0) {
                horizontalScroller.value += (evt.delta.x != 0 ? evt.delta.x : evt.delta.y) * c_WheelScrollSize;
            }
            if (scrollOffset != previous) {
                UpdateContentTransform();
                evt.StopPropagation();
            }
        }
    }
}
