// Stand-in for the Unity engine: the UI toolkit's sliders (a value between two bounds, dragged along a track).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum SliderDirection { Horizontal, Vertical }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        public static new readonly string ussClassName = "unity-base-slider";
        public static readonly string trackerUssClassName = ussClassName + "__tracker";
        public static readonly string draggerUssClassName = ussClassName + "__dragger";
        public static readonly string dragContainerUssClassName = ussClassName + "__drag-container";

        // With no stylesheet to stretch it, the track gets this length along the slider.
        private const float c_TrackLength = 100;
        private const float c_MinDraggerLength = 10;

        private TValueType m_LowValue;
        private TValueType m_HighValue;
        private SliderDirection m_Direction;
        private readonly VisualElement m_DragContainer;
        private readonly VisualElement m_Tracker;
        private readonly VisualElement m_Dragger;
        private bool m_Dragging;

        internal BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label, null)
        {
            AddToClassList(ussClassName);
            m_LowValue = start;
            m_HighValue = end;
            this.pageSize = pageSize;
            m_DragContainer = new VisualElement();
            m_DragContainer.name = "unity-drag-container";
            m_DragContainer.AddToClassList(dragContainerUssClassName);
            visualInput.Add(m_DragContainer);
            m_Tracker = new VisualElement();
            m_Tracker.name = "unity-tracker";
            m_Tracker.AddToClassList(trackerUssClassName);
            m_Tracker.pickingMode = PickingMode.Ignore;
            m_DragContainer.Add(m_Tracker);
            m_Dragger = new VisualElement();
            m_Dragger.name = "unity-dragger";
            m_Dragger.AddToClassList(draggerUssClassName);
            m_Dragger.pickingMode = PickingMode.Ignore;
            m_Dragger.style.position = Position.Absolute;
            m_DragContainer.Add(m_Dragger);
            this.direction = direction;
            m_DragContainer.RegisterCallback<MouseDownEvent>(OnMouseDown);
            m_DragContainer.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            m_DragContainer.RegisterCallback<MouseUpEvent>(OnMouseUp);
            m_DragContainer.RegisterCallback<GeometryChangedEvent>(evt => UpdateDraggerPosition());
        }

        public TValueType lowValue {
            get { return m_LowValue; }
            set {
                m_LowValue = value;
                this.value = rawValue;
                UpdateDraggerPosition();
            }
        }

        public TValueType highValue {
            get { return m_HighValue; }
            set {
                m_HighValue = value;
                this.value = rawValue;
                UpdateDraggerPosition();
            }
        }

        public float pageSize { get; set; }

        public SliderDirection direction {
            get { return m_Direction; }
            set {
                m_Direction = value;
                // Only the tracker's inline size changes here. Unity's slider also swaps
                // horizontal and vertical USS variant classes on itself and leaves sizes to its
                // stylesheet, so selectors on those classes match nothing in this stub.
                var horizontal = value == SliderDirection.Horizontal;
                if (horizontal) {
                    m_Tracker.style.width = c_TrackLength;
                    m_Tracker.style.height = StyleKeyword.Null;
                } else {
                    m_Tracker.style.height = c_TrackLength;
                    m_Tracker.style.width = StyleKeyword.Null;
                }
                UpdateDraggerPosition();
            }
        }

        // Values outside the bounds are brought back inside them.
        public override TValueType value {
            get { return base.value; }
            set { base.value = Clamp(value); }
        }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(Clamp(newValue));
            UpdateDraggerPosition();
        }

        internal abstract TValueType SliderLerpUnclamped(TValueType a, TValueType b, float interpolant);
        internal abstract float SliderNormalizeValue(TValueType currentValue, TValueType lowerValue, TValueType higherValue);

        private TValueType Clamp(TValueType v)
        {
            var min = m_LowValue;
            var max = m_HighValue;
            if (min.CompareTo(max) > 0) {
                min = m_HighValue;
                max = m_LowValue;
            }
            if (v.CompareTo(min) < 0) {
                return min;
            }
            return v.CompareTo(max) > 0 ? max : v;
        }

        private float TrackLength { get { return m_Direction == SliderDirection.Horizontal ? m_DragContainer.layout.width : m_DragContainer.layout.height; } }
        private float DraggerLength { get { return m_Direction == SliderDirection.Horizontal ? m_Dragger.layout.width : m_Dragger.layout.height; } }

        // The dragger's share of the track (a scroller shows how much of the content is in view this way).
        internal void AdjustDragElement(float factor)
        {
            var needed = factor < 1f;
            // Hiding here uses display None, which takes the dragger out of layout. Unity sets the
            // dragger's visible flag instead, so a hidden dragger keeps its layout space there.
            m_Dragger.style.display = needed ? DisplayStyle.Flex : DisplayStyle.None;
            if (!needed) {
                return;
            }
            // The length comes from the fixed track length, not from the drag container's laid-out
            // length as in Unity. It matches the real track only when the container is 100 long.
            var length = Mathf.Max(c_TrackLength * factor, c_MinDraggerLength);
            if (m_Direction == SliderDirection.Horizontal) {
                m_Dragger.style.width = length;
            } else {
                m_Dragger.style.height = length;
            }
            UpdateDraggerPosition();
        }

        private void UpdateDraggerPosition()
        {
            if (m_Dragger == null) {
                return;
            }
            var t = SliderNormalizeValue(rawValue, m_LowValue, m_HighValue);
            var offset = Mathf.Max(0, TrackLength - DraggerLength) * Mathf.Clamp01(t);
            if (m_Direction == SliderDirection.Horizontal) {
                m_Dragger.style.left = offset;
                m_Dragger.style.top = 0;
            } else {
                m_Dragger.style.top = offset;
                m_Dragger.style.left = 0;
            }
        }

        // The point on the track under the mouse sets the value (the dragger's centre goes there).
        private void SetValueFromPosition(Vector2 localPosition)
        {
            var free = TrackLength - DraggerLength;
            if (free <= 0) {
                return;
            }
            var position = m_Direction == SliderDirection.Horizontal ? localPosition.x : localPosition.y;
            var t = Mathf.Clamp01((position - DraggerLength / 2) / free);
            value = SliderLerpUnclamped(m_LowValue, m_HighValue, t);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button != 0 || !enabledInHierarchy) {
                return;
            }
            m_Dragging = true;
            m_DragContainer.CaptureMouse();
            // Any press on the track jumps the value to that point, whatever pageSize is. When
            // pageSize is not zero, Unity's slider instead steps by pageSize towards a press on
            // the track outside the dragger.
            SetValueFromPosition(evt.localMousePosition);
            evt.StopPropagation();
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (!m_Dragging) {
                return;
            }
            SetValueFromPosition(evt.localMousePosition);
            evt.StopPropagation();
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if (!m_Dragging || evt.button != 0) {
                return;
            }
            m_Dragging = false;
            m_DragContainer.ReleaseMouse();
            evt.StopPropagation();
        }
    }

    public class Slider : BaseSlider<float>
    {
        public static new readonly string ussClassName = "unity-slider";

        public Slider() : this(0, 10) { }

        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(null, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
        }

        internal override float SliderLerpUnclamped(float a, float b, float interpolant) { return Mathf.LerpUnclamped(a, b, interpolant); }

        internal override float SliderNormalizeValue(float currentValue, float lowerValue, float higherValue)
        {
            return higherValue == lowerValue ? 0 : (currentValue - lowerValue) / (higherValue - lowerValue);
        }
    }
}
