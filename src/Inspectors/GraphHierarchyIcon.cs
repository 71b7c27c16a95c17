using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Inspectors
{
    /// <summary>
    /// Draws an icon within the Hierarchy.
    /// </summary>
    public static class GraphHierarchyIcon
    {
        private const float c_IconSize = 16;

        /// <summary>
        /// Draws the icon within the inspector.
        /// </summary>
        /// <param name="icon">The icon that should be drawn.</param>
        /// <param name="selectionRect">The target rect.</param>
        public static void DrawHierarchyIcon(Texture2D icon, Rect selectionRect)
        {
            var rect = new Rect(selectionRect);
            // Puts the icon flush against the right edge of the hierarchy row, c_IconSize wide.
            rect.x = rect.width + (selectionRect.x - c_IconSize);
            rect.width = c_IconSize;
            rect.height = c_IconSize;
            GUI.DrawTexture(rect, icon);
        }
    }
}
