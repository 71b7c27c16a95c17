// Stand-in for the Unity engine: the UI toolkit's Scroller (a scroll bar: a slider between two step buttons).
using System;

namespace UnityEngine.UIElements
{
    public class Scroller : VisualElement
    {
        public static readonly string ussClassName = "unity-scroller";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";
        public static readonly string sliderUssClassName = ussClassName + "__slider";
        public static readonly string lowButtonUssClassName = ussClassName + "__low-button";
        public static readonly string highButtonUssClassName = ussClassName + "__high-button";

        private const float c_DefaultPageSize = 20;

        public event Action<float> valueChanged;

        public Scroller() : this(0, 0, null) { }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            AddToClassList(ussClassName);
            this.valueChanged = valueChanged;
            slider = new Slider(lowValue, highValue, direction, c_DefaultPageSize);
            slider.name = "unity-slider";
            slider.AddToClassList(sliderUssClassName);
            slider.RegisterValueChangedCallback(OnSliderValueChange);
            lowButton = new Button();
            lowButton.name = "unity-low-button";
            lowButton.AddToClassList(lowButtonUssClassName);
            lowButton.clicked += () => ScrollPage(-1f);
            highButton = new Button();
            highButton.name = "unity-high-button";
            highButton.AddToClassList(highButtonUssClassName);
            highButton.clicked += () => ScrollPage(1f);
            // The editor theme gives the step buttons a fixed size.
            lowButton.style.width = highButton.style.width = 16;
            Add(lowButton);
            Add(slider);
            Add(highButton);
            this.direction = direction;
        }

        public Slider slider { get; private set; }
        public Button lowButton { get; private set; }
        public Button highButton { get; private set; }

        public float value { get { return slider.value; } set { slider.value = value; } }
        public float lowValue { get { return slider.lowValue; } set { slider.lowValue = value; } }
        public float highValue { get { return slider.highValue; } set { slider.highValue = value; } }

        public SliderDirection direction {
            get { return slider.direction; }
            set {
                slider.direction = value;
                var horizontal = value == SliderDirection.Horizontal;
                style.flexDirection = horizontal ? FlexDirection.Row : FlexDirection.Column;
                if (horizontal) {
                    RemoveFromClassList(verticalVariantUssClassName);
                    AddToClassList(horizontalVariantUssClassName);
                } else {
                    RemoveFromClassList(horizontalVariantUssClassName);
                    AddToClassList(verticalVariantUssClassName);
                }
            }
        }

        // factor is the share of the content in view: the dragger takes that share of the track,
        // and a scroller with everything in view (factor >= 1) is disabled.
        public void Adjust(float factor)
        {
            SetEnabled(factor < 1f);
            slider.AdjustDragElement(factor);
        }

        // The step buttons move the value by a page towards the low or the high end.
        private void ScrollPage(float sign)
        {
            value += sign * slider.pageSize * (slider.lowValue < slider.highValue ? 1f : -1f);
        }

        private void OnSliderValueChange(ChangeEvent<float> evt)
        {
            valueChanged?.Invoke(slider.value);
        }
    }
}
