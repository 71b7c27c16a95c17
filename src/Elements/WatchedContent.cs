/*
 * Builds one horizontal row: a watch toggle button followed by the supplied content element, which
 * grows to fill the rest of the row. The button adds or removes a field of a logic node from the
 * watch list through the WatchedFieldBase control found for the node's type. Its background is
 * filled while the field is watched and clear otherwise.
 */
using Opsive.GraphDesigner.Editor.Controls;
using Opsive.GraphDesigner.Editor.Controls.WatchedFields;
using Opsive.GraphDesigner.Editor.Elements;
using Opsive.GraphDesigner.Editor.Inspectors;
using Opsive.GraphDesigner.Editor.Views;
using Opsive.GraphDesigner.Runtime;
using Opsive.GraphDesigner.Runtime.Variables;
using Opsive.Shared.Editor.Utility;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.GraphDesigner.Editor.Elements
{
    /// <summary>
    /// Displays the watch content.
    /// </summary>
    public class WatchedContent : VisualElement
    {
        /// <summary>
        /// Background for a watched field under the dark editor skin; the next value is used under
        /// the light skin.
        /// </summary>
        private static Color s_DarkWatchedButtonBackground = new Color(0.31f, 0.31f, 0.31f, 1f);
        private static Color s_LightWatchedButtonBackground = new Color(0.92f, 0.92f, 0.92f, 1f);

        private const string c_DarkWatchIcon = "e09bedb3c2061bc4dad17f12d44fafe2"; //Icons/DarkTheme/Watch.psd
        private const string c_LightWatchIcon = "b980d653775576f4c91ea7ec6c20c532"; // Icons/LightTheme/Watch.psd

        /// <summary>
        /// Constructor for the watched content.
        /// </summary>
        public WatchedContent(ILogicNode node, int index, FieldInfo field, VisualElement content, string displayName = "")
        {
            // Create the row and main elements.
            var row = new VisualElement();
            row.AddToClassList("horizontal-layout");

            // Watch button
            var watchButton = new IconButton(EditorUtility.LoadAsset<Texture>(c_DarkWatchIcon), EditorUtility.LoadAsset<Texture>(c_LightWatchIcon), IconButton.ButtonStyle.NoBackground);
            watchButton.tooltip = "Toggles the watch status of the variable allowing the variable to be viewed within the node.";
            watchButton.style.width = watchButton.style.height = 18f;
            watchButton.style.alignSelf = Align.FlexStart;
            // The control is looked up once when the row is built and is reused by the click
            // handler.
            WatchedFieldBase watchedFieldBase = WatchedFieldUtility.FindWatchedFieldControl(node.GetType(), true);
            watchButton.clicked += () =>
            {
                // An index of -1 means the field belongs directly to the node; otherwise
                // GetWatchedParent supplies the owning object. After toggling, the watch state is
                // queried again instead of being flipped locally, so the color follows the
                // control's actual state.
                watchedFieldBase.AddRemoveWatchedField(node, (index != -1 ? watchedFieldBase.GetWatchedParent(node, index) : node), index, field, displayName);
                if (watchedFieldBase.IsFieldWatched(node, (index != -1 ? watchedFieldBase.GetWatchedParent(node, index) : node), index, field)) {
                    watchButton.style.backgroundColor = (UnityEditor.EditorGUIUtility.isProSkin ? s_DarkWatchedButtonBackground : s_LightWatchedButtonBackground);
                } else {
                    watchButton.style.backgroundColor = Color.clear;
                }
            };
            // Specify the initial color.
            if (watchedFieldBase.IsFieldWatched(node, (index != -1 ? watchedFieldBase.GetWatchedParent(node, index) : node), index, field)) {
                // Same check as the click handler, so a field that is already watched shows
                // highlighted when the row is first built.
                watchButton.style.backgroundColor = (UnityEditor.EditorGUIUtility.isProSkin ? s_DarkWatchedButtonBackground : s_LightWatchedButtonBackground);
            } else {
                watchButton.style.backgroundColor = Color.clear;
            }
            row.Add(watchButton);

            // Field/Change container
            content.style.flexGrow = 1;
            row.Add(content);

            // Add the row and main elements to the container.
            Add(row);
        }
    }
}
