// Stand-in for the Unity editor: reads and writes the serialized fields of an object (public fields and [SerializeField] private ones), as Undo and the prefab copy need.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    internal static class SerializedFields
    {
        /// <summary>The serialized fields of the type and its bases, stopping at the stand-in's own classes.</summary>
        public static List<FieldInfo> Of(Type type)
        {
            var fields = new List<FieldInfo>();
            var standIn = typeof(UnityEngine.Object).Assembly;
            for (; type != null && type.Assembly != standIn; type = type.BaseType) {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) { continue; }
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) { fields.Add(field); }
                }
            }
            return fields;
        }

        /// <summary>The values of the serialized fields, with arrays and lists copied one level.</summary>
        public static Dictionary<FieldInfo, object> Snapshot(object target)
        {
            var values = new Dictionary<FieldInfo, object>();
            foreach (var field in Of(target.GetType())) { values[field] = CopyValue(field.GetValue(target)); }
            return values;
        }

        /// <summary>Writes the values back (fresh copies, so the snapshot can be used again).</summary>
        public static void Restore(object target, Dictionary<FieldInfo, object> values)
        {
            foreach (var pair in values) {
                if (pair.Key.DeclaringType.IsInstanceOfType(target)) { pair.Key.SetValue(target, CopyValue(pair.Value)); }
            }
        }

        /// <summary>Copies the serialized fields of one object onto another of the same type.</summary>
        public static void Copy(object source, object destination) { Restore(destination, Snapshot(source)); }

        private static object CopyValue(object value)
        {
            if (value is Array array) { return array.Clone(); }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                return Activator.CreateInstance(value.GetType(), list);
            }
            return value;
        }
    }
}
