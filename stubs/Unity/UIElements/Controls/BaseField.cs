// Stand-in for the Unity engine: BaseField<T>, the labelled value field every UI toolkit control builds on.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";

        private TValueType m_Value;
        private readonly Label m_LabelElement;
        private readonly VisualElement m_VisualInput;

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            // The default stylesheet lays a field out as a row: label, then input.
            style.flexDirection = FlexDirection.Row;
            m_LabelElement = new Label();
            m_LabelElement.AddToClassList(labelUssClassName);
            m_VisualInput = visualInput ?? new VisualElement();
            m_VisualInput.AddToClassList(inputUssClassName);
            hierarchy.Add(m_VisualInput);
            this.label = label;
        }

        public Label labelElement { get { return m_LabelElement; } }

        internal VisualElement visualInput { get { return m_VisualInput; } }

        // The label text; the label element is in the field only while the text is not empty.
        public string label {
            get { return m_LabelElement.text; }
            set {
                m_LabelElement.text = value;
                if (string.IsNullOrEmpty(value)) {
                    m_LabelElement.RemoveFromHierarchy();
                } else if (m_LabelElement.parent != this) {
                    hierarchy.Insert(0, m_LabelElement);
                }
            }
        }

        protected TValueType rawValue { get { return m_Value; } set { m_Value = value; } }

        // Setting a different value sends a ChangeEvent (only while the field is on a panel, as the engine does).
        public virtual TValueType value {
            get { return m_Value; }
            set {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) {
                    return;
                }
                if (panel == null) {
                    SetValueWithoutNotify(value);
                    return;
                }
                var previousValue = m_Value;
                SetValueWithoutNotify(value);
                using (var evt = ChangeEvent<TValueType>.GetPooled(previousValue, m_Value)) {
                    evt.target = this;
                    SendEvent(evt);
                }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
            MarkDirtyRepaint();
        }

        // Throws unless a user could reach this field: it must be on a panel and enabled.
        internal void HostCheckUsable()
        {
            if (panel == null) {
                throw new InvalidOperationException(GetType().Name + " is not on a panel");
            }
            if (!enabledInHierarchy) {
                throw new InvalidOperationException(GetType().Name + " is disabled");
            }
            for (VisualElement e = this; e != null; e = e.hierarchy.parent) {
                if (e.style.display.value == DisplayStyle.None) {
                    throw new InvalidOperationException(GetType().Name + " is not displayed");
                }
            }
        }
    }
}
