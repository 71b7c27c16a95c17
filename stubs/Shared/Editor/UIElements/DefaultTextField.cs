// Replacement for part of the maker's shared library: a text field that shows a grey placeholder while it is empty.
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A TextField that shows placeholder text while its value is empty.
    /// </summary>
    public class DefaultTextField : TextField
    {
        private readonly Label m_DefaultLabel;

        /// <summary>
        /// The placeholder text.
        /// </summary>
        public string DefaultLabelText { get => m_DefaultLabel.text; set => m_DefaultLabel.text = value; }

        /// <summary>
        /// DefaultTextField constructor.
        /// </summary>
        /// <param name="defaultText">The placeholder shown while the field is empty.</param>
        public DefaultTextField(string defaultText)
        {
            m_DefaultLabel = new Label(defaultText);
            m_DefaultLabel.AddToClassList("default-text-field-label");
            m_DefaultLabel.pickingMode = PickingMode.Ignore;
            m_DefaultLabel.style.position = Position.Absolute;
            m_DefaultLabel.style.color = new UnityEngine.Color(0.5f, 0.5f, 0.5f, 1);
            this.Q<TextInputBase>().Add(m_DefaultLabel);
            UpdateDefaultLabel(value);
        }

        /// <summary>
        /// Sets the value (every change of the value comes through here), showing or hiding the placeholder.
        /// </summary>
        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            UpdateDefaultLabel(newValue);
        }

        /// <summary>
        /// Shows the placeholder only while the text is empty.
        /// </summary>
        private void UpdateDefaultLabel(string text)
        {
            // The base constructor sets the value before the placeholder exists.
            if (m_DefaultLabel == null) {
                return;
            }
            m_DefaultLabel.style.display = string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
