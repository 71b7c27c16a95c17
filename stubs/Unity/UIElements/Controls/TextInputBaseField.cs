// Stand-in for the Unity engine: TextInputBaseField<T>, the UI toolkit's typed-text field, with its inner text input.
using System;

namespace UnityEngine.UIElements
{
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        public static new readonly string ussClassName = "unity-base-text-field";
        public static readonly string textInputUssName = "unity-text-input";
        public static new readonly string inputUssClassName = ussClassName + "__input";

        // The element that holds the text being edited (named "unity-text-input", as in the engine).
        public abstract class TextInputBase : VisualElement
        {
            private readonly TextElement m_TextElement;

            protected TextInputBase()
            {
                name = textInputUssName;
                focusable = true;
                m_TextElement = new TextElement();
                m_TextElement.pickingMode = PickingMode.Ignore;
                Add(m_TextElement);
            }

            public string text {
                get { return m_TextElement.text ?? string.Empty; }
                set { m_TextElement.text = value; }
            }
        }

        private sealed class TextInput : TextInputBase { }

        private readonly TextInputBase m_TextInput;
        private bool m_Focused;
        private bool m_SelectAll;
        private bool m_Typing;

        protected TextInputBaseField(string label, int maxLength) : base(label, new TextInput())
        {
            m_TextInput = (TextInputBase)visualInput;
            m_TextInput.AddToClassList(inputUssClassName);
            AddToClassList(ussClassName);
            this.maxLength = maxLength;
            // Focusing the field focuses its text input.
            delegatesFocus = true;
            m_TextInput.RegisterCallback<MouseDownEvent>(OnMouseDown);
            m_TextInput.RegisterCallback<FocusInEvent>(OnFocusIn);
            m_TextInput.RegisterCallback<KeyDownEvent>(OnKeyDown);
            m_TextInput.RegisterCallback<FocusOutEvent>(OnFocusOut);
        }

        public string text { get { return m_TextInput.text; } protected set { m_TextInput.text = value; } }
        public bool multiline { get; set; }
        public bool isDelayed { get; set; }
        public int maxLength { get; set; }

        // The next typed character replaces the whole text.
        public void SelectAll() { m_SelectAll = true; }

        protected abstract string ValueToString(TValueType value);
        protected abstract TValueType StringToValue(string str);

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            // While the user types, the text is theirs: "1." must not become "1".
            if (!m_Typing) {
                text = ValueToString(rawValue);
            }
        }

        // Host input: the user clicks into the field, selects all, types the text and presses Enter,
        // which commits the value (delayed fields too) and takes the focus out of the field (FocusOutEvent).
        public void HostType(string typed)
        {
            HostCheckUsable();
            BeginEditing();
            EditText(typed ?? string.Empty);
            Commit();
            EndEditing();
        }

        private void BeginEditing()
        {
            if (!m_Focused) {
                m_TextInput.Focus();
            }
            if (!m_Focused) {
                // No focus controller took it (OnFocusIn did not run): edit all the same.
                m_Focused = true;
                SelectAll();
            }
        }

        private void EndEditing()
        {
            m_TextInput.Blur();
            if (m_Focused) {
                // The focus was not held by a panel's focus controller: tell the listeners ourselves.
                using (var evt = FocusOutEvent.GetPooled(m_TextInput)) {
                    evt.target = m_TextInput;
                    m_TextInput.SendEvent(evt);
                }
            }
        }

        private void EditText(string newText)
        {
            if (maxLength >= 0 && newText.Length > maxLength) {
                newText = newText.Substring(0, maxLength);
            }
            if (!multiline) {
                newText = newText.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }
            m_SelectAll = false;
            text = newText;
            if (!isDelayed) {
                m_Typing = true;
                try {
                    value = StringToValue(newText);
                } finally {
                    m_Typing = false;
                }
            }
        }

        private void Commit()
        {
            value = StringToValue(text);
            text = ValueToString(rawValue);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button == 0 && enabledInHierarchy) {
                BeginEditing();
            }
        }

        private void OnKeyDown(KeyDownEvent evt)
        {
            if (!enabledInHierarchy) {
                return;
            }
            var current = m_SelectAll ? string.Empty : text;
            if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter) {
                if (multiline) {
                    EditText(current + "\n");
                } else {
                    // A single-line field lets Enter go on to its parents, which may act on it.
                    Commit();
                    EndEditing();
                    return;
                }
            } else if (evt.keyCode == KeyCode.Escape) {
                text = ValueToString(rawValue);
                EndEditing();
            } else if (evt.keyCode == KeyCode.Backspace) {
                EditText(current.Length > 0 ? current.Substring(0, current.Length - 1) : current);
            } else if (evt.character != '\0' && !char.IsControl(evt.character) && !evt.ctrlKey && !evt.commandKey && !evt.altKey) {
                EditText(current + evt.character);
            } else {
                return;
            }
            evt.StopPropagation();
        }

        // Taking the focus selects the whole text, so typing replaces it.
        private void OnFocusIn(FocusInEvent evt)
        {
            if (!m_Focused) {
                m_Focused = true;
                SelectAll();
            }
        }

        private void OnFocusOut(FocusOutEvent evt)
        {
            if (!m_Focused) {
                return;
            }
            m_Focused = false;
            if (isDelayed) {
                Commit();
            } else {
                text = ValueToString(rawValue);
            }
        }
    }
}
