// Stand-in for the Unity editor: the editor's UI toolkit fields (colour and object fields).
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor.UIElements
{
    public class ColorField : BaseField<Color>
    {
        public static new readonly string ussClassName = "unity-color-field";

        private readonly VisualElement m_Swatch;

        public ColorField() : this(null) { }

        public ColorField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            m_Swatch = new VisualElement();
            m_Swatch.AddToClassList(ussClassName + "__color-content");
            m_Swatch.pickingMode = PickingMode.Ignore;
            // Unlike Unity's ColorField, no click opens a colour picker; the swatch only shows the
            // value.
            visualInput.Add(m_Swatch);
            SetValueWithoutNotify(default(Color));
        }

        public override void SetValueWithoutNotify(Color newValue)
        {
            base.SetValueWithoutNotify(newValue);
            m_Swatch.style.backgroundColor = newValue;
        }
    }

    public class ObjectField : BaseField<UnityEngine.Object>
    {
        public static new readonly string ussClassName = "unity-object-field";

        private readonly Image m_Icon;
        private readonly Label m_Text;
        private Type m_ObjectType = typeof(UnityEngine.Object);

        public ObjectField() : this(null) { }

        public ObjectField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            visualInput.style.flexDirection = FlexDirection.Row;
            m_Icon = new Image();
            m_Icon.AddToClassList("unity-object-field-display__icon");
            m_Icon.pickingMode = PickingMode.Ignore;
            // The icon is never given an image, and no selector button is added, unlike Unity's
            // field, which shows the object's icon and a picker button.
            visualInput.Add(m_Icon);
            m_Text = new Label();
            m_Text.AddToClassList("unity-object-field-display__label");
            m_Text.pickingMode = PickingMode.Ignore;
            visualInput.Add(m_Text);
            UpdateDisplay();
        }

        public Type objectType {
            get { return m_ObjectType; }
            set { m_ObjectType = value ?? typeof(UnityEngine.Object); UpdateDisplay(); }
        }

        public bool allowSceneObjects { get; set; } = true;

        public override void SetValueWithoutNotify(UnityEngine.Object newValue)
        {
            base.SetValueWithoutNotify(newValue);
            UpdateDisplay();
        }

        // Host input: the user drops the object on the field or picks it in the object picker.
        // A game object given to a component field yields its component; anything the field cannot hold is refused.
        public void HostPick(UnityEngine.Object obj)
        {
            HostCheckUsable();
            if (obj != null) {
                if (obj is GameObject gameObject && typeof(Component).IsAssignableFrom(m_ObjectType)) {
                    obj = gameObject.GetComponent(m_ObjectType);
                } else if (obj is Component component && m_ObjectType == typeof(GameObject)) {
                    obj = component.gameObject;
                }
                // A refused object throws here, whereas in Unity a drop the field cannot take is
                // just not accepted.
                if (obj == null || !m_ObjectType.IsInstanceOfType(obj)) {
                    throw new ArgumentException("The field holds only " + m_ObjectType.Name + " objects");
                }
                var owner = obj is Component c ? c.gameObject : obj as GameObject;
                if (!allowSceneObjects && owner != null && owner.scene.IsValid()) {
                    throw new ArgumentException("The field does not take scene objects");
                }
            }
            value = obj;
        }

        private void UpdateDisplay()
        {
            var current = value;
            m_Text.text = current != null ? current.name + " (" + current.GetType().Name + ")" : "None (" + m_ObjectType.Name + ")";
        }
    }
}
