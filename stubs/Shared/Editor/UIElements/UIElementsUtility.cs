// Replacement for part of the maker's shared library: UI helpers (list moves, popup choices, the colour picker).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// UI helpers.
    /// </summary>
    public static class UIElementsUtility
    {
        private static Action<Color> s_OnColorChanged;

        /// <summary>
        /// The colour the open colour picker started with (host side).
        /// </summary>
        public static Color ColorPickerColor { get; private set; }

        /// <summary>
        /// Moves the item at fromIndex so that it ends at toIndex.
        /// </summary>
        public static void MoveItemInList<T>(List<T> list, int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex || fromIndex < 0 || fromIndex >= list.Count) {
                return;
            }
            var item = list[fromIndex];
            list.RemoveAt(fromIndex);
            list.Insert(Mathf.Clamp(toIndex, 0, list.Count), item);
        }

        /// <summary>
        /// Replaces the choices of the popup field. The value is kept.
        /// </summary>
        public static void SetPopupFieldChoices(this PopupField<string> popupField, List<string> choices)
        {
            popupField.choices = choices;
        }

        /// <summary>
        /// Opens the colour picker on the colour. The callback receives the colour picked (see HostPickColor).
        /// </summary>
        public static void ShowColorPicker(Color color, Action<Color> onColorChanged)
        {
            ColorPickerColor = color;
            s_OnColorChanged = onColorChanged;
        }

        /// <summary>
        /// Host input: picks the colour in the open colour picker, which calls its callback and closes it.
        /// </summary>
        public static void HostPickColor(Color color)
        {
            if (s_OnColorChanged == null) {
                throw new InvalidOperationException("The colour picker is not open");
            }
            var onColorChanged = s_OnColorChanged;
            s_OnColorChanged = null;
            onColorChanged(color);
        }
    }
}
