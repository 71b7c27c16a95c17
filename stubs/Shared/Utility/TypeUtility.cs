// Replacement for part of the maker's shared library: type lookup helpers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Finds types by name across the loaded assemblies, and attributes of fields.
    /// </summary>
    public static class TypeUtility
    {
        private static readonly Dictionary<string, Type> s_TypeByName = new Dictionary<string, Type>();

        /// <summary>
        /// Returns the type with the specified full (or assembly-qualified) name, searching every loaded assembly.
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <returns>The type, or null if no loaded assembly has it.</returns>
        public static Type GetType(string name)
        {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            lock (s_TypeByName) {
                if (s_TypeByName.TryGetValue(name, out var type)) {
                    return type;
                }
                type = Type.GetType(name, false);
                if (type == null) {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                        type = assembly.GetType(name, false);
                        if (type != null) {
                            break;
                        }
                    }
                }
                // A name that is not found is not cached: its assembly may be loaded later.
                if (type != null) {
                    s_TypeByName.Add(name, type);
                }
                return type;
            }
        }

        /// <summary>
        /// Returns the attribute of type T on the field, or null.
        /// </summary>
        public static T GetAttribute<T>(FieldInfo field) where T : Attribute
        {
            return field?.GetCustomAttribute<T>(true);
        }
    }
}
