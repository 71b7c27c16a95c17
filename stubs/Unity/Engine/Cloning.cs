// Stand-in for the Unity engine: copying the serialized state of objects for Instantiate (deep copy, references inside the copy remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        /// <summary>Copies the serialized fields (public, [SerializeField], [SerializeReference]) of the types between the object's type and Object.
        /// Objects in the map (originals of the copied objects) are replaced by their copies; other engine objects stay shared.</summary>
        public static void CopySerializedFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            var visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType) {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!IsSerialized(field, false)) { continue; }
                    field.SetValue(to, Copy(field.GetValue(from), map, visited));
                }
            }
        }

        private static bool IsSerialized(FieldInfo field, bool inValueType)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType)) { return false; }
            return inValueType || field.IsPublic || field.IsDefined(typeof(SerializeField), false) || field.IsDefined(typeof(SerializeReference), false);
        }

        private static object Copy(object value, Dictionary<Object, Object> map, Dictionary<object, object> visited)
        {
            if (value == null) { return null; }
            if (value is Object unityObject) { return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject; }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is Type || value is MemberInfo || value is Delegate) { return value; }
            if (!type.IsValueType && visited.TryGetValue(value, out var done)) { return done; }
            if (value is Array array) {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                visited[value] = copy;
                for (int i = 0; i < array.Length; ++i) { copy.SetValue(Copy(array.GetValue(i), map, visited), i); }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var copy = (IList)Activator.CreateInstance(type);
                visited[value] = copy;
                foreach (var item in (IList)value) { copy.Add(Copy(item, map, visited)); }
                return copy;
            }
            // Other library types (dictionaries, …) are not serialized by the engine: they stay shared.
            if (type.Assembly == typeof(object).Assembly) { return value; }
            var result = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) { visited[value] = result; }
            for (var current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType) {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!IsSerialized(field, type.IsValueType)) {
                        // A field the engine does not serialize keeps the value a constructor-less copy has: default.
                        continue;
                    }
                    field.SetValue(result, Copy(field.GetValue(value), map, visited));
                }
            }
            return result;
        }
    }
}
