// Replacement for part of the maker's shared library: where a popup window is asked to open.
using UnityEngine;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// The screen position requested for a popup window.
    /// </summary>
    public struct SearchWindowContext
    {
        public Vector2 screenMousePosition { get; }

        public SearchWindowContext(Vector2 screenMousePosition, float requestedWidth = 0, float requestedHeight = 0)
        {
            this.screenMousePosition = screenMousePosition;
        }
    }
}
