using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor
{
    /// <summary>
    /// A text field which adds a UI element that represents a dynamically assiged value.
    /// </summary>
    public class DynamicVariableTextField : DefaultTextField
    {
        /// <summary>
        /// Icon texture loaded by asset GUID.
        /// </summary>
        private const string c_DynamicIconGUID = "84227f8e79a886441853838a41082ba0";
        private Image m_DynamicIcon;

        /// <summary>
        /// Update the icon any time the read value changes.
        /// </summary>
        public override string value { get => base.value;
            set { 
                base.value = value;
                // The icon shows only while the field holds a non-empty value.
                m_DynamicIcon.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            } }

        /// <summary>
        /// Initializes the default values.
        /// </summary>
        /// <param name="defaultText">The placeholder text.</param>
        public DynamicVariableTextField(string defaultText) : base(defaultText)
        {
            // A zero width lets the field take its size from the surrounding layout instead of its
            // text.
            style.width = 0;

            // Add a dynamic icon when the value is being used. 
            m_DynamicIcon = new Image();
            m_DynamicIcon.image = Opsive.Shared.Editor.Utility.EditorUtility.LoadAsset<Texture>(c_DynamicIconGUID);
            m_DynamicIcon.style.position = Position.Absolute;
            m_DynamicIcon.style.bottom = -1;
            m_DynamicIcon.style.right = 1;
            m_DynamicIcon.style.opacity = EditorGUIUtility.isProSkin ? 0.6f : 0.8f;
            m_DynamicIcon.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            // The icon is put first inside the text input, with absolute position so it sits in
            // the bottom-right corner over the text.
            this.Q<TextInputBaseField<string>.TextInputBase>().Insert(0, m_DynamicIcon);
        }

        /// <summary>
        /// Update the icon any time the read value changes.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            // The base constructor may call this before the icon has been created, so null is
            // checked here.
            if (m_DynamicIcon != null) {
                m_DynamicIcon.style.display = string.IsNullOrEmpty(newValue) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }
    }
}
