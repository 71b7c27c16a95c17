// Replacement for part of the maker's shared library: a row with a label and the control it names.
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// A row holding a label followed by a control.
    /// </summary>
    public class LabelControl : VisualElement
    {
        /// <summary>
        /// How wide the label is.
        /// </summary>
        public enum WidthAdjustment
        {
            Default,        // A fixed label width.
            None,           // No width is set: the label takes the width of its text.
            LabelWidth,     // The inspector label width.
            FillWidth,      // The label and the control share the row.
            FitInTextField, // The label takes the width of its text and may grow (editable titles).
            SuperShortHalf  // A very short label (fields watched inside a node).
        }

        private const float c_DefaultWidth = 120;
        private const float c_LabelWidth = 150;
        private const float c_SuperShortHalfWidth = 60;

        protected Label m_Label;
        protected VisualElement m_Control;

        public Label Label { get => m_Label; }
        public VisualElement Control { get => m_Control; }

        /// <summary>
        /// LabelControl constructor.
        /// </summary>
        /// <param name="label">The label text.</param>
        /// <param name="tooltip">The tooltip of the label (may be null or empty).</param>
        /// <param name="control">The control placed right of the label (may be null).</param>
        /// <param name="widthAdjustment">How wide the label is.</param>
        public LabelControl(string label, string tooltip, VisualElement control, WidthAdjustment widthAdjustment = WidthAdjustment.Default)
        {
            AddToClassList("flex-grow");
            AddToClassList("label-control");
            style.flexDirection = FlexDirection.Row;

            m_Label = new Label(label);
            if (!string.IsNullOrEmpty(tooltip)) {
                m_Label.tooltip = tooltip;
            }
            switch (widthAdjustment) {
                case WidthAdjustment.Default:
                    m_Label.style.width = c_DefaultWidth;
                    break;
                case WidthAdjustment.LabelWidth:
                    m_Label.style.width = c_LabelWidth;
                    break;
                case WidthAdjustment.SuperShortHalf:
                    m_Label.style.width = c_SuperShortHalfWidth;
                    break;
                case WidthAdjustment.FillWidth:
                    m_Label.style.flexGrow = 1;
                    m_Label.style.flexBasis = 0;
                    break;
                case WidthAdjustment.FitInTextField:
                    m_Label.style.flexShrink = 1;
                    break;
            }
            Add(m_Label);

            m_Control = control;
            if (m_Control != null) {
                m_Control.style.flexGrow = 1;
                if (widthAdjustment == WidthAdjustment.FillWidth) {
                    m_Control.style.flexBasis = 0;
                }
                Add(m_Control);
            }
        }
    }
}
