using Opsive.Shared.Editor.UIElements.Controls;
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// A UIElements.Label control that can be converted to a text field.
    /// </summary>
    public class LabelTextFieldControl : LabelControl
    {
        private TextField m_TextField;
        private Action<string> m_OnChange;

        /// <summary>
        /// TextField getter.
        /// </summary>
        public TextField TextField { get { return m_TextField; } }

        /// <summary>
        /// Initialize the defaults.
        /// </summary>
        /// <param name="name">The name of the control.</param>
        /// <param name="onChange">Gets called when a double click occurs.</param>
        public LabelTextFieldControl(string name, Action<string> onChange) : this(name, null, null, onChange)
        {
        }

        /// <summary>
        /// Initialize the defaults.
        /// </summary>
        /// <param name="name">The name of the control.</param>
        /// <param name="tooltip">The tooltip of the control.</param>
        /// <param name="onChange">Gets called when a double click occurs.</param>
        public LabelTextFieldControl(string name, string tooltip, Action<string> onChange, WidthAdjustment widthAdjustment = WidthAdjustment.None) : this(name, tooltip, null, onChange, widthAdjustment)
        {
        }

        /// <summary>
        /// Initialize the defaults.
        /// </summary>
        /// <param name="name">The name of the control.</param>
        /// <param name="tooltip">The tooltip of the control.</param>
        /// <param name="control">The inspector control which includes the data provider bind.</param>
        /// <param name="onChange">Gets called when a double click occurs.</param>
        public LabelTextFieldControl(string name, string tooltip, VisualElement control, Action<string> onChange, WidthAdjustment widthAdjustment = WidthAdjustment.None) :
                                     base(name, tooltip, control, widthAdjustment)
        {
            {
                // The text field is built once and kept in place, only hidden or shown, so
                // switching between label and field never rebuilds it.
                m_TextField = new TextField();
                // The background color of 'Unity-text-input' is #3E3E3E by default which gives an ugly background.
                // When inspecting the label and a text field, the font size difference of the Label and Textfield cause them to have a different offset.
                // By setting(inspecting a Label and a TextField that do not have a style) the USS to the bStyle, the resulting vector2 values are:
                // Label - Offset: (0.0, -0.5), Size: (86.6, 17.0)
                // TextInput - Offset: (-1.6, -0.2), Size: (82.2, 16.6)
                // The above can be adjusted with the following modifications to Textfield (which is parent to Text input):
                // 1. Adjust margins of the text input: left = 0, top = 0, right = 0, bottom = 0
                // 2. Adjust margins of the Textfield: left = -0.5, top = -0.5, right = 2.5, bottom = 0.5.
                // 3. Set alignment of the text input text to middle left.
                // 4. Remove the text input outlines: left = 0, top = 0, right = 0, bottom = 0.
                var textInput = m_TextField.Q("unity-text-input");
                textInput.style.marginLeft = textInput.style.marginTop = textInput.style.marginRight = textInput.style.marginBottom = 0;
                m_TextField.style.marginTop = -0.5f;
                m_TextField.style.marginBottom = 0.5f;
                m_TextField.style.marginLeft = -0.5f;
                m_TextField.style.marginRight = 2.5f;
                m_TextField.style.alignItems = Align.FlexStart;
                textInput.style.borderLeftWidth = textInput.style.borderTopWidth = textInput.style.borderRightWidth = textInput.style.borderBottomWidth = 0;
                textInput.style.backgroundColor = Color.clear;

                // Index 1 places the field right after the label, in the spot the label takes
                // while it is shown.
                Insert(1, m_TextField);
                ShowTextField(false);
                m_OnChange = onChange;

                // Handlers are added on attach and removed on detach, so a control that leaves the
                // panel holds no live callbacks.
                RegisterCallback<AttachToPanelEvent>(c => {
                    RegisterCallback<MouseDownEvent>(OnMouseDown);
                    textInput.RegisterCallback<FocusOutEvent>(OnLostFocus);
                });
                RegisterCallback<DetachFromPanelEvent>(c => {
                    UnregisterCallback<MouseDownEvent>(OnMouseDown);
                    textInput.UnregisterCallback<FocusOutEvent>(OnLostFocus);
                });
            }
        }

        /// <summary>
        /// Turns the text field on when the label is double clicked.
        /// </summary>
        private void OnMouseDown(MouseDownEvent evt)
        {
            // Only a double click on an enabled label starts editing; single clicks pass through
            // untouched.
            if (evt.clickCount != 2 || !m_Label.enabledSelf) {
                return;
            }

            // The event is stopped so the double click is not also handled by the node or graph
            // underneath.
            evt.StopPropagation();
            evt.PreventDefault();
            // Editing turns on only while the label is showing; a double click while the field is
            // shown hides it again.
            ShowTextField(m_Label.style.display == DisplayStyle.Flex);
        }

        /// <summary>
        /// Shows or hides the textfield.
        /// </summary>
        /// <param name="show">True to show the text field.</param>
        public void ShowTextField(bool show)
        {
            if (show) {
                // The field takes the label's resolved size, so the layout does not jump when they
                // swap.
                m_TextField.style.width = m_Label.resolvedStyle.width;
                m_TextField.style.height = m_Label.resolvedStyle.height;
            }
            m_TextField.style.display = (show ? DisplayStyle.Flex : DisplayStyle.None);
            m_Label.style.display = (show ? DisplayStyle.None : DisplayStyle.Flex);
            if (show) {
                m_TextField.value = m_Label.text;
                // Focus goes to the inner text input, not the outer field, so that losing focus
                // raises the FocusOutEvent watched here.
                m_TextField.Q("unity-text-input").Focus();
                m_TextField.SelectAll();
            } else if (m_OnChange != null) {
                // The callback fires each time the field is hidden, including the first hide in
                // the constructor, with the label's current text.
                m_OnChange(m_Label.text);
            }
        }

        /// <summary>
        /// The text field has lost focus.
        /// </summary>
        private void OnLostFocus(FocusOutEvent evt)
        {
            // The label takes the edited text before hiding, so the change callback gets the new
            // value.
            m_Label.text = m_TextField.value;
            ShowTextField(false);
        }
    }
}
