// Stand-in for the Unity engine: the simple UI toolkit elements (TextElement, Label, Button, Image, ImmediateModeElement).
using System;

namespace UnityEngine.UIElements
{
    public class TextElement : BindableElement
    {
        public static readonly string ussClassName = "unity-text-element";

        private string m_Text = string.Empty;

        public TextElement()
        {
            AddToClassList(ussClassName);
        }

        public virtual string text
        {
            get { return m_Text; }
            set {
                value = value ?? string.Empty;
                if (m_Text == value) { return; }
                m_Text = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>A text takes 8 px a character by 16 px a line; children widen it further.</summary>
        internal override Vector2 MeasureContent()
        {
            // Unity measures the text with the element's font. With this stub's fixed sizes,
            // "ab\ncde" comes to 24 by 32 px when no child is larger.
            var lines = m_Text.Split('\n');
            var longest = 0;
            foreach (var line in lines) {
                longest = Math.Max(longest, line.Length);
            }
            var children = base.MeasureContent();
            return new Vector2(Math.Max(longest * 8f, children.x), Math.Max(lines.Length * 16f, children.y));
        }
    }

    public class Label : TextElement
    {
        public new static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty) { }

        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";

        private Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        /// <summary>The manipulator that turns a press and release over the button into a click.</summary>
        public Clickable clickable
        {
            get { return m_Clickable; }
            set {
                if (m_Clickable != null && m_Clickable.target == this) {
                    this.RemoveManipulator(m_Clickable);
                }
                m_Clickable = value;
                if (m_Clickable != null) {
                    this.AddManipulator(m_Clickable);
                }
            }
        }

        public event Action clicked
        {
            add {
                if (m_Clickable == null) {
                    clickable = new Clickable(value);
                } else {
                    m_Clickable.clicked += value;
                }
            }
            remove {
                if (m_Clickable != null) {
                    m_Clickable.clicked -= value;
                }
            }
        }
    }

    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";

        public Image()
        {
            AddToClassList(ussClassName);
            tintColor = Color.white;
        }

        /// <summary>
        /// Setting the texture here neither repaints the element nor changes its layout, as Unity's
        /// Image does.
        /// </summary>
        public Texture image { get; set; }
        public Color tintColor { get; set; }
    }

    /// <summary>An element drawn by immediate calls; ImmediateRepaint runs when the element is repainted.</summary>
    public abstract class ImmediateModeElement : VisualElement
    {
        protected abstract void ImmediateRepaint();

        internal void RunImmediateRepaint() { ImmediateRepaint(); }
    }
}
