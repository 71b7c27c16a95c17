// Replacement for part of the maker's shared library: a row of tab buttons of which one is selected.
using System;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A row of ToolbarButton tabs. Selecting a tab (by a click or through Selected) calls the selection callback.
    /// </summary>
    public class TabToolbar : VisualElement
    {
        private const string c_SelectedClassName = "tab-toolbar-selected";

        private readonly ToolbarButton[] m_Buttons;
        private readonly Action<int> m_OnSelectionChange;
        private int m_Selected;

        /// <summary>
        /// The index of the selected tab. Setting it selects that tab and calls the selection callback.
        /// </summary>
        public int Selected {
            get => m_Selected;
            set {
                m_Selected = value;
                UpdateButtons();
                m_OnSelectionChange?.Invoke(m_Selected);
            }
        }

        /// <summary>
        /// TabToolbar constructor.
        /// </summary>
        /// <param name="toolbarStrings">The names of the tabs.</param>
        /// <param name="selected">The index of the tab selected at first (the callback is not called for it).</param>
        /// <param name="onSelectionChange">Called with the index of the tab selected.</param>
        /// <param name="equalWidth">Should the tabs share the width equally?</param>
        public TabToolbar(string[] toolbarStrings, int selected, Action<int> onSelectionChange, bool equalWidth)
        {
            AddToClassList("tab-toolbar");
            style.flexDirection = FlexDirection.Row;
            m_OnSelectionChange = onSelectionChange;
            m_Selected = selected;
            m_Buttons = new ToolbarButton[toolbarStrings.Length];
            for (int i = 0; i < toolbarStrings.Length; ++i) {
                var index = i;
                var button = new ToolbarButton();
                button.text = toolbarStrings[i];
                button.clicked += () => Selected = index;
                if (equalWidth) {
                    button.style.flexGrow = 1;
                    button.style.flexBasis = 0;
                }
                m_Buttons[i] = button;
                Add(button);
            }
            UpdateButtons();
        }

        /// <summary>
        /// Enables or disables the tab at the index.
        /// </summary>
        public void EnableButton(int index, bool enable)
        {
            m_Buttons[index].SetEnabled(enable);
        }

        /// <summary>
        /// Marks the selected tab.
        /// </summary>
        private void UpdateButtons()
        {
            for (int i = 0; i < m_Buttons.Length; ++i) {
                if (i == m_Selected) {
                    m_Buttons[i].AddToClassList(c_SelectedClassName);
                } else {
                    m_Buttons[i].RemoveFromClassList(c_SelectedClassName);
                }
            }
        }
    }
}
