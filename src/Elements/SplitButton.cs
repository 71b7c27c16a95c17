using Opsive.Shared.Editor.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Custom class which shows a split button on the Inspector.
    /// </summary>
    public class SplitButton : VisualElement
    {
        /// <summary>
        /// Dropdown arrow icon GUIDs for the dark and light editor skins.
        /// </summary>
        private const string c_DarkDropdownIconGUID = "cdb98bbb15f100a4d8b40593bc019371";
        private const string c_LightDropdownIconGUID = "6a83fed5a11b95442a2e3696aee90362";

        private Button m_PrimaryButton;
        private Image m_DropdownArrow;
        private string[] m_Options;
        private int m_SelectedIndex;

        public Button PrimaryButton => m_PrimaryButton;
        public string text { get => m_PrimaryButton.text; set => m_PrimaryButton.text = value; }
        public int SelectedIndex => m_SelectedIndex;

        public event System.Action OnPrimaryButtonClicked;
        public event System.Action<int> OnOptionSelected;

        public SplitButton(string buttonText, string[] options)
        {
            m_Options = options;

            // The main parent holder that aligns everything horizontally.
            var parent = new VisualElement();
            parent.AddToClassList("horizontal-layout");
            Add(parent);

            // The main button that trigger the default action.
            m_PrimaryButton = new Button();
            m_PrimaryButton.name = "split-primary-button";
            m_PrimaryButton.text = buttonText;
            // A wrapper lambda is used so that subscribers added to OnPrimaryButtonClicked after
            // construction still fire.
            m_PrimaryButton.clicked += () => { OnPrimaryButtonClicked?.Invoke(); };
            parent.Add(m_PrimaryButton);

            // The dropdown image button that opens a menu.
            m_DropdownArrow = new Image();
            m_DropdownArrow.name = "split-dropdown-button";
            m_DropdownArrow.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_DarkDropdownIconGUID : c_LightDropdownIconGUID);
            // A mouse down on the arrow opens the menu; the arrow is an Image, so it raises no
            // click event of its own.
            m_DropdownArrow.RegisterCallback<MouseDownEvent>(OnDropdownClicked);
            parent.Add(m_DropdownArrow);
        }

        /// <summary>
        /// Opens a context menu when dropdown is clicked.
        /// </summary>
        private void OnDropdownClicked(MouseDownEvent evt)
        {
            // When there are no options the arrow does nothing.
            if (m_Options == null || m_Options.Length == 0) { return; }

            GenericMenu menu = new GenericMenu();

            for (int i = 0; i < m_Options.Length; i++)
            {
                // The index is copied into a local so that each menu item's closure keeps its own
                // value and not the final loop counter.
                int index = i;
                // The tick mark follows m_SelectedIndex, which starts at 0, so the first option
                // appears selected before any choice is made.
                menu.AddItem(new GUIContent(m_Options[i]), i == m_SelectedIndex, () => SelectOption(index));
            }
            menu.ShowAsContext();
        }

        /// <summary>
        /// Sets the selected option in the dropdown.
        /// </summary>
        /// <param name="index">The index of the selected option.</param>
        public void SelectOption(int index)
        {
            // Out-of-range indexes and a null option list are ignored, leaving the selection
            // unchanged and raising no event.
            if (m_Options == null || index < 0 || index >= m_Options.Length) { return; }

            m_SelectedIndex = index;
            OnOptionSelected?.Invoke(index);
        }
    }
}
