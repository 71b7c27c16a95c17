// The example consumer's hierarchy icon hook.
using Opsive.GraphDesigner.Editor;
using Opsive.GraphDesigner.Editor.Inspectors;
using UnityEditor;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Draws the graph icon beside the GameObjects that hold a graph, when the graph's settings ask for it.
    /// </summary>
    [InitializeOnLoad]
    public static class HierarchyIcon
    {
        private const string c_IconGuid = "e0a8f1df788b6274a9a24003859dfa7e";
        private static Texture2D s_Icon;

        /// <summary>
        /// Runs once when the editor loads, because of InitializeOnLoad, and hooks every hierarchy
        /// row draw.
        /// </summary>
        static HierarchyIcon()
        {
            EditorApplication.hierarchyWindowItemOnGUI += OnHierarchyItem;
        }

        private static void OnHierarchyItem(int instanceID, Rect selectionRect)
        {
            // Rows whose ID is not a GameObject are skipped.
            var gameObject = EditorUtility.InstanceIDToObject(instanceID) as GameObject;
            if (gameObject == null) {
                return;
            }
            GraphSettings settings = null;
            // TreeGraph is checked first, so an object holding both components uses the tree
            // settings.
            if (gameObject.GetComponent<TreeGraph>() != null) {
                settings = TreeGraphSettings.Instance;
            } else if (gameObject.GetComponent<FreeGraph>() != null) {
                settings = FreeGraphSettings.Instance;
            }
            if (settings == null || !settings.ShowHierarchyIcon) {
                return;
            }
            // The icon is loaded on first use and cached. If the load fails, it is tried again on
            // the next row.
            if (s_Icon == null) {
                s_Icon = Opsive.Shared.Editor.Utility.EditorUtility.LoadAsset<Texture2D>(c_IconGuid);
            }
            if (s_Icon != null) {
                GraphHierarchyIcon.DrawHierarchyIcon(s_Icon, selectionRect);
            }
        }
    }
}
