using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Opsive.GraphDesigner.Editor.Controls.NodeViews
{
    /// <summary>
    /// Finds the NodeView control type that maps to the specified type.
    /// </summary>
    public class NodeViewUtility : MonoBehaviour
    {
        private static Dictionary<Type, Type> s_NodeViewControlBaseMap;
        
        /// <summary>
        /// Finds the NodeViewControl type that maps to the specified type.
        /// </summary>
        public static NodeViewBase FindNodeViewControl(Type type, bool searchBaseTypes)
        {
            if (s_NodeViewControlBaseMap == null) {
                PopulateControlObjects();
            }
            // The original type is kept because the base type walk overwrites type and interfaces
            // must come from the node type.
            var nodeType = type;

            // Find the attribute based on the type.
            do {
                // If the type is generic then compare the general type.
                if (type.IsGenericType) {
                    type = type.GetGenericTypeDefinition();
                }
                if (s_NodeViewControlBaseMap.TryGetValue(type, out Type controlType)) {
                    return Activator.CreateInstance(controlType) as NodeViewBase;
                }
                type = type.BaseType;
            } while (searchBaseTypes && type != typeof(object));

            // Interfaces are only checked after every class match has failed, so a class mapping
            // wins.
            var interfaces = nodeType.GetInterfaces();
            for (int i = 0; i < interfaces.Length; ++i) {
                if (s_NodeViewControlBaseMap.TryGetValue(interfaces[i], out Type controlType)) {
                    return Activator.CreateInstance(controlType) as NodeViewBase;
                }
            }

            // Unlike watched fields there is no default; callers must handle null as "no custom
            // view".
            return null;
        }

        /// <summary>
        /// Populates the control objects. This will allow the control to look up the null values on the system.
        /// </summary>
        private static void PopulateControlObjects()
        {
            s_NodeViewControlBaseMap = new Dictionary<Type, Type>();

            // Populate the attribute map.
            var controlTypes = UnitOptions.GetAllEditorTypes();
            for (int i = 0; i < controlTypes.Length; ++i) {
                if (!typeof(NodeViewBase).IsAssignableFrom(controlTypes[i])) {
                    continue;
                }

                var controlAttributes = controlTypes[i].GetCustomAttributes<ControlType>();
                if (controlAttributes != null) {
                    foreach (var controlAttribute in controlAttributes) {
                        // Dictionary.Add throws if two views claim the same type.
                        s_NodeViewControlBaseMap.Add(controlAttribute.Type, controlTypes[i]);
                    }
                }
            }
        }
    }
}
