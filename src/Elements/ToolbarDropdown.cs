using Opsive.Shared.Editor.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Button with a dropdown image that has no border.
    /// </summary>
    public class ToolbarDropdown : VisualElement
    {
        /// <summary>
        /// Same dropdown arrow GUIDs as SplitButton, picked by editor skin.
        /// </summary>
        private const string c_DarkDropdownIconGUID = "cdb98bbb15f100a4d8b40593bc019371";
        private const string c_LightDropdownIconGUID = "6a83fed5a11b95442a2e3696aee90362";

        private Button m_Button;
        private Image m_Image;
        private System.Action m_Action;

        public event System.Action clicked
        {
            // Each handler is stored both on the button and in m_Action, so the arrow image, which
            // has no click event of its own, can call the same handlers.
            add { m_Button.clicked += value; m_Action += value; }
            remove { m_Button.clicked -= value; m_Action -= value; }
        }
        public virtual string text
        {
            get => m_Button.text;
            set => m_Button.text = value;
        }

        /// <summary>
        /// Class initializer.
        /// </summary>
        public ToolbarDropdown()
        {
            name = "toolbar-dropdown";
            AddToClassList(EditorGUIUtility.isProSkin ? "toolbar-dropdown-dark" : "toolbar-dropdown-light");

            // The main parent holder that aligns everything horizontally.
            var parent = new VisualElement();
            parent.AddToClassList("horizontal-layout");
            Add(parent);

            // The main button that trigger the default action.
            m_Button = new Button();
            // Not focusable, so clicking the button leaves keyboard focus where it was.
            m_Button.focusable = false;
            m_Button.name = "no-border-button";
            parent.Add(m_Button);

            // The dropdown image button that opens a menu.
            m_Image = new Image();
            m_Image.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_DarkDropdownIconGUID : c_LightDropdownIconGUID);
            // A mouse down on the arrow raises the same action as clicking the button, with no
            // separate menu.
            m_Image.RegisterCallback<MouseDownEvent>(c => m_Action?.Invoke());
            m_Image.style.paddingTop = 2f;
            // The negative margin pulls the arrow left, next to the button text.
            m_Image.style.marginLeft = -8f;
            parent.Add(m_Image);
        }
    }
}
