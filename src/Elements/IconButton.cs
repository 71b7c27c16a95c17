using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Customizes the Button to have an icon.
    /// </summary>
    public class IconButton : Button
    {
        /// <summary>
        /// The style picks which element name is set, and the names drive the default USS rules.
        /// </summary>
        public enum ButtonStyle
        {
            Normal,         // The default button style.
            NoBorder,       // No border style.
            NoBackground    // No border or background style.
        }
        private Image m_Image;

        /// <summary>
        /// Image getter.
        /// </summary>
        public Image Image { get { return m_Image; } }

        /// <summary>
        /// Initializes the button with the specified image and size.
        /// </summary>
        public IconButton(Texture icon, ButtonStyle buttonStyle = ButtonStyle.NoBorder) : this(icon, icon, buttonStyle)
        {
        }

        /// <summary>
        /// Initializes the button with two images, one to be used when the Unity editor is light and one for when the editor is dark.
        /// </summary>
        public IconButton(Texture darkIcon, Texture lightIcon, ButtonStyle buttonStyle = ButtonStyle.NoBorder)
        {
            // Use the names because the default USS styles have some flags for cursors, removal of backgrounds, and a size.
            if (buttonStyle == ButtonStyle.NoBorder) {
                name = "no-border-button";
            } else if (buttonStyle == ButtonStyle.NoBackground) {
                name = "no-background-button";
            }

            // The button is not focusable, so clicking it does not take keyboard focus away from
            // other fields.
            focusable = false;
            AddToClassList("link-cursor");

            m_Image = new Image();
            // The dark icon goes with the Pro (dark) skin and the light icon with the light skin;
            // the single-icon constructor passes the same texture for both.
            m_Image.image = (EditorGUIUtility.isProSkin ? darkIcon : lightIcon);
            m_Image.AddToClassList("link-cursor");
            Add(m_Image);
            // Padding is cleared so the icon fills the button.
            style.paddingBottom = style.paddingLeft = style.paddingRight = style.paddingTop = 0;
        }
    }
}
