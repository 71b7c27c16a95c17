// Stand-in for the Unity engine: the UI toolkit's popup fields (a value chosen from a list of choices).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BasePopupField<TValueType, TValueChoice> : BaseField<TValueType>
    {
        public static new readonly string ussClassName = "unity-base-popup-field";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string arrowUssClassName = ussClassName + "__arrow";

        private List<TValueChoice> m_Choices = new List<TValueChoice>();
        private readonly TextElement m_TextElement;

        protected BasePopupField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            visualInput.style.flexDirection = FlexDirection.Row;
            m_TextElement = new TextElement();
            m_TextElement.AddToClassList(textUssClassName);
            m_TextElement.pickingMode = PickingMode.Ignore;
            visualInput.Add(m_TextElement);
            var arrow = new VisualElement();
            arrow.AddToClassList(arrowUssClassName);
            arrow.pickingMode = PickingMode.Ignore;
            visualInput.Add(arrow);
        }

        // Replacing the choices keeps the value (its index is looked up again).
        public virtual List<TValueChoice> choices {
            get { return m_Choices; }
            set {
                if (value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                m_Choices = value;
                SetValueWithoutNotify(rawValue);
            }
        }

        // The text shown for the selected value.
        public string text { get { return m_TextElement.text; } }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            UpdateText();
        }

        protected void UpdateText() { m_TextElement.text = GetValueToDisplay(); }

        protected abstract string GetValueToDisplay();
    }

    public class PopupField<T> : BasePopupField<T, T>
    {
        private int m_Index = -1;

        public PopupField(List<T> choices, int defaultIndex) : base(null)
        {
            if (choices == null) {
                throw new ArgumentNullException(nameof(choices));
            }
            this.choices = choices;
            index = defaultIndex;
            UpdateText();
        }

        // The index of the value within the choices (-1 when it is not one of them).
        public virtual int index {
            get { return m_Index; }
            set {
                if (value == m_Index) {
                    return;
                }
                this.value = value >= 0 && value < choices.Count ? choices[value] : default(T);
                m_Index = value;
            }
        }

        public override void SetValueWithoutNotify(T newValue)
        {
            m_Index = choices.IndexOf(newValue);
            base.SetValueWithoutNotify(newValue);
        }

        // The texts of the popup's menu, one a choice.
        public List<string> HostMenuItems()
        {
            var items = new List<string>();
            foreach (var choice in choices) {
                items.Add(choice?.ToString() ?? string.Empty);
            }
            return items;
        }

        // Host input: the user opens the popup and picks the item at index.
        public void HostPick(int index)
        {
            HostCheckUsable();
            if (index < 0 || index >= choices.Count) {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            value = choices[index];
        }

        // Host input: the user opens the popup and picks this choice.
        public void HostPick(T choice)
        {
            HostCheckUsable();
            var i = choices.IndexOf(choice);
            if (i < 0) {
                throw new ArgumentException("Not one of the popup's choices: " + choice);
            }
            value = choices[i];
        }

        protected override string GetValueToDisplay()
        {
            return value != null ? value.ToString() : string.Empty;
        }
    }
}
