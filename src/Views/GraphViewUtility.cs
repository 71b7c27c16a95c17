using Opsive.GraphDesigner.Editor.Elements;
using System.Reflection;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Views
{
    /// <summary>
    /// Static methods which provide utility to a graph view.
    /// </summary>
    public static class GraphViewUtility
    {
        /// <summary>
        /// Cached after the first successful reflection lookup so later calls skip GetMethod; stays
        /// null while the lookup keeps failing, so a failed lookup is retried and logged on every
        /// call.
        /// </summary>
        private static MethodInfo s_RoundToPixelGrid;

        /// <summary>
        /// Returns the slot with the specified direction.
        /// </summary>
        /// <param name="node">The node that contains the slot.</param>
        /// <param name="direction">The direction of the slot that should be returned.</param>
        public static IConnectionSlot GetSlot(EditorNode node, Direction direction)
        {
            if (node == null) {
                return null;
            }

            // Returns the first non-null slot whose direction matches; null entries are skipped,
            // and null is returned when the node is null or no slot matches.
            for (int i = 0; i < node.Slots.Length; ++i) {
                if (node.Slots[i] == null) {
                    continue;
                }

                if (node.Slots[i].Direction == direction) {
                    return node.Slots[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the pixel rounded value.
        /// </summary>
        /// <param name="v">The number that should be rounded.</param>
        /// <returns>The pixel rounded value.</returns>
        public static float RoundToPixelGrid(float v)
        {
            // The method is looked up by name through reflection with both public and non-public
            // static flags, and the single float parameter type picks out the float overload.
            if (s_RoundToPixelGrid == null) {
                s_RoundToPixelGrid = typeof(GUIUtility).GetMethod("RoundToPixelGrid", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null, new System.Type[] { typeof(float) }, null);
                if (s_RoundToPixelGrid == null) {
                    Debug.LogError("Error: Unable to find the RoundToPixelGrid method. Please email support@vendor.example with your Unity version.");
                    // Falls back to the unrounded value so layout keeps working when the method
                    // cannot be found.
                    return v;
                }
            }

            // Static method, so the target is null; the boxed float result is unboxed back to
            // float.
            return (float)s_RoundToPixelGrid.Invoke(null, new object[] { v });
        }
    }
}
