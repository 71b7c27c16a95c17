// Stand-in for the Unity engine: the UI toolkit's Toggle (a check box that flips when clicked) and Foldout.
namespace UnityEngine.UIElements
{
    public class Toggle : BaseField<bool>
    {
        public static new readonly string ussClassName = "unity-toggle";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string textUssClassName = ussClassName + "__text";

        private readonly VisualElement m_Checkmark;
        private Label m_Text;

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            visualInput.style.flexDirection = FlexDirection.Row;
            m_Checkmark = new VisualElement();
            m_Checkmark.name = "unity-checkmark";
            m_Checkmark.AddToClassList(checkmarkUssClassName);
            visualInput.Add(m_Checkmark);
            this.AddManipulator(new Clickable(OnClick));
        }

        // The text shown beside the check box (not the field label).
        public string text {
            get { return m_Text != null ? m_Text.text : null; }
            set {
                if (string.IsNullOrEmpty(value)) {
                    if (m_Text != null) {
                        m_Text.RemoveFromHierarchy();
                        m_Text = null;
                    }
                    return;
                }
                if (m_Text == null) {
                    m_Text = new Label();
                    m_Text.AddToClassList(textUssClassName);
                    visualInput.Add(m_Text);
                }
                m_Text.text = value;
            }
        }

        /// <summary>
        /// Only a click flips the value here. Unity's Toggle also flips when the user submits with
        /// the keyboard while it has focus.
        /// </summary>
        private void OnClick()
        {
            if (enabledInHierarchy) {
                value = !value;
            }
        }
    }

    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-foldout";
        public static readonly string toggleUssClassName = ussClassName + "__toggle";
        public static readonly string contentUssClassName = ussClassName + "__content";

        private readonly Toggle m_Toggle;
        private readonly VisualElement m_Container;
        private bool m_Value;

        public Foldout()
        {
            AddToClassList(ussClassName);
            m_Toggle = new Toggle();
            m_Toggle.AddToClassList(toggleUssClassName);
            // Clicking the toggle opens or closes the foldout; the foldout then sends its own change.
            m_Toggle.RegisterValueChangedCallback(evt => {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            hierarchy.Add(m_Toggle);
            m_Container = new VisualElement();
            m_Container.name = "unity-content";
            m_Container.AddToClassList(contentUssClassName);
            hierarchy.Add(m_Container);
            SetValueWithoutNotify(true);
        }

        public override VisualElement contentContainer { get { return m_Container; } }

        public string text { get { return m_Toggle.text; } set { m_Toggle.text = value; } }

        public bool value {
            get { return m_Value; }
            set {
                if (m_Value == value) {
                    return;
                }
                if (panel == null) {
                    SetValueWithoutNotify(value);
                    return;
                }
                using (var evt = ChangeEvent<bool>.GetPooled(m_Value, value)) {
                    evt.target = this;
                    SetValueWithoutNotify(value);
                    SendEvent(evt);
                }
            }
        }

        // Open shows the content, closed hides it.
        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
