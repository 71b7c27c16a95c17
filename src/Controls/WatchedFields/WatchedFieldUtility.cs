using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Controls.WatchedFields
{
    /// <summary>
    /// Finds the WatchedField Control type that maps to the specified type.
    /// </summary>
    public class WatchedFieldUtility : MonoBehaviour
    {
        /// <summary>
        /// Maps a target type (or generic definition) to the watched field control type; built once
        /// on first lookup.
        /// </summary>
        private static Dictionary<Type, Type> s_WatchedFieldControlBaseMap;

        /// <summary>
        /// Finds the WatchedFieldControl type that maps to the specified type.
        /// </summary>
        public static WatchedFieldBase FindWatchedFieldControl(Type type, bool searchBaseTypes)
        {
            if (s_WatchedFieldControlBaseMap == null) {
                PopulateControlObjects();
            }

            // Find the attribute based on the type.
            do {
                // If the type is generic then compare the general type.
                if (type.IsGenericType) {
                    type = type.GetGenericTypeDefinition();
                }
                if (s_WatchedFieldControlBaseMap.TryGetValue(type, out Type controlType)) {
                    return Activator.CreateInstance(controlType) as WatchedFieldBase;
                }
                type = type.BaseType;
            } while (searchBaseTypes && type != null && type != typeof(object));

            // Falls back to the default control, so a lookup never returns null.
            return Activator.CreateInstance(typeof(DefaultWatchedFieldControl)) as WatchedFieldBase;
        }

        /// <summary>
        /// Populates the control objects. This will allow the control to look up the null values on the system.
        /// </summary>
        private static void PopulateControlObjects()
        {
            s_WatchedFieldControlBaseMap = new Dictionary<Type, Type>();

            // Populate the attribute map.
            var controlTypes = UnitOptions.GetAllEditorTypes();
            for (int i = 0; i < controlTypes.Length; ++i) {
                if (!typeof(WatchedFieldBase).IsAssignableFrom(controlTypes[i])) {
                    continue;
                }

                var controlAttributes = controlTypes[i].GetCustomAttributes<ControlType>();
                if (controlAttributes != null) {
                    foreach (var controlAttribute in controlAttributes) {
                        // Dictionary.Add throws if two controls claim the same type.
                        s_WatchedFieldControlBaseMap.Add(controlAttribute.Type, controlTypes[i]);
                    }
                }
            }
        }
    }
}
