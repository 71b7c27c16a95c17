// Replacement for part of the maker's shared library: editor helpers (assets by GUID, dirty marking, undo, tooltips).
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Opsive.Shared.Editor.Utility
{
    /// <summary>
    /// Editor helpers.
    /// </summary>
    public static class EditorUtility
    {
        /// <summary>
        /// Loads the asset with the specified GUID through the asset database.
        /// </summary>
        /// <param name="guid">The GUID of the asset (from its .meta file).</param>
        /// <returns>The asset, or null if no asset has the GUID or it is not a T.</returns>
        public static T LoadAsset<T>(string guid) where T : Object
        {
            var path = AssetDatabase.GUIDToAssetPath(guid);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }
            return AssetDatabase.LoadAssetAtPath<T>(path);
        }

        /// <summary>
        /// Marks the object as changed so that it is saved. Null is ignored.
        /// </summary>
        public static void SetDirty(Object obj)
        {
            if (obj == null) {
                return;
            }
            UnityEditor.EditorUtility.SetDirty(obj);
        }

        /// <summary>
        /// Records the object for undo and marks it dirty.
        /// </summary>
        public static void RecordUndoDirtyObject(Object obj, string undoName)
        {
            if (obj == null) {
                return;
            }
            Undo.RecordObject(obj, undoName);
            UnityEditor.EditorUtility.SetDirty(obj);
        }

        /// <summary>
        /// Returns the text of the field's Tooltip attribute, or an empty string.
        /// </summary>
        public static string GetTooltip(FieldInfo field)
        {
            if (field == null) {
                return string.Empty;
            }
            var tooltip = field.GetCustomAttribute<TooltipAttribute>(true);
            return tooltip != null ? tooltip.tooltip : string.Empty;
        }
    }
}
