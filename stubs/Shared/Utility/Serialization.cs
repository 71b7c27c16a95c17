// Replacement for part of the maker's shared library: a serializable snapshot of an object's type and field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Keeps the type of an object and the values of its serialized fields, so that a new instance can be made from it.
    /// Values are kept as a compact JSON tree; Unity objects are kept by reference in a list beside the data, as Unity
    /// serialization would need. Polymorphic values, arrays, lists and nested objects are kept.
    /// </summary>
    [Serializable]
    public class Serialization
    {
        /// <summary>
        /// What the validation callback of Serialize returns: the value to store and the type to store it as.
        /// </summary>
        public class ValidatedObject
        {
            public Type Type;
            public object Obj;
        }

        private const string c_TypeKey = "$type";
        private const string c_ValueKey = "$value";
        private const string c_ReferenceKey = "$ref";

        [SerializeField] private string m_ObjectType;
        [SerializeField] private string m_Values;
        [SerializeField] private List<UnityEngine.Object> m_UnityObjects = new List<UnityEngine.Object>();

        /// <summary>
        /// The full name of the type that was serialized.
        /// </summary>
        public string ObjectType => m_ObjectType;

        /// <summary>
        /// Serializes the type and fields of the object.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="validateCallback">Called for every non-null field value (type of the field, the field, the value); it
        /// returns the value to store and the type to store it as.</param>
        /// <returns>The serialization, or null for a null object.</returns>
        public static Serialization Serialize(object obj, Func<Type, FieldInfo, object, ValidatedObject> validateCallback = null)
        {
            if (obj == null) {
                return null;
            }
            var serialization = new Serialization();
            serialization.m_ObjectType = obj.GetType().FullName;
            var path = new HashSet<object>(ReferenceEqualityComparer.Instance);
            path.Add(obj);
            serialization.m_Values = serialization.WriteFields(obj, path, validateCallback).ToJsonString();
            return serialization;
        }

        /// <summary>
        /// Creates an instance of the serialized type and restores its fields.
        /// </summary>
        /// <param name="visibility">The fields that should be restored.</param>
        /// <param name="typeCallback">Given the type of a field and the field, returns the type the value was stored as.</param>
        /// <param name="valueCallback">Given the field, the object being restored and the stored value, returns the value to assign.</param>
        /// <returns>The new object, or null if the type no longer exists.</returns>
        public object DeserializeFields(MemberVisibility visibility, Func<Type, FieldInfo, Type> typeCallback = null, Func<object, object, object, object> valueCallback = null)
        {
            var type = TypeUtility.GetType(m_ObjectType);
            if (type == null || type.IsAbstract) {
                return null;
            }
            var obj = CreateInstance(type);
            return DeserializeFields(obj, visibility, typeCallback, valueCallback);
        }

        /// <summary>
        /// Restores the serialized fields into an existing object (fields that the object's type does not have are skipped).
        /// </summary>
        /// <param name="obj">The object that receives the values.</param>
        /// <param name="visibility">The fields that should be restored.</param>
        /// <param name="typeCallback">Given the type of a field and the field, returns the type the value was stored as.</param>
        /// <param name="valueCallback">Given the field, the object being restored and the stored value, returns the value to assign.</param>
        /// <returns>The object (a new box for a value type).</returns>
        public object DeserializeFields(object obj, MemberVisibility visibility, Func<Type, FieldInfo, Type> typeCallback = null, Func<object, object, object, object> valueCallback = null)
        {
            var values = string.IsNullOrEmpty(m_Values) ? null : JsonNode.Parse(m_Values) as JsonObject;
            if (values != null) {
                ReadFields(obj, values, visibility, typeCallback, valueCallback);
            }
            return obj;
        }

        /// <summary>
        /// Returns the fields of the type that are serialized: public fields and fields marked SerializeField, of the type
        /// and its base types (value types keep every instance field). Static, read-only, NonSerialized and delegate fields are not.
        /// </summary>
        private static List<FieldInfo> GetSerializedFields(Type type)
        {
            var fields = new List<FieldInfo>();
            var names = new HashSet<string>();
            for (var current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType) {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType) || !names.Add(field.Name)) {
                        continue;
                    }
                    if (!type.IsValueType && (field.IsInitOnly || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))) {
                        continue;
                    }
                    fields.Add(field);
                }
            }
            return fields;
        }

        /// <summary>
        /// Makes an instance with its parameterless constructor, or without running a constructor if it has none.
        /// </summary>
        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private JsonObject WriteFields(object obj, HashSet<object> path, Func<Type, FieldInfo, object, ValidatedObject> validateCallback)
        {
            var values = new JsonObject();
            foreach (var field in GetSerializedFields(obj.GetType())) {
                var value = field.GetValue(obj);
                var storedType = field.FieldType;
                if (value != null && validateCallback != null) {
                    var validated = validateCallback(field.FieldType, field, value);
                    if (validated != null) {
                        value = validated.Obj;
                        storedType = validated.Type ?? field.FieldType;
                    }
                }
                values[field.Name] = Write(value, storedType, path, validateCallback);
            }
            return values;
        }

        /// <summary>
        /// Writes a value that is read back as the declared type; a value of another type keeps its own type beside it.
        /// </summary>
        private JsonNode Write(object value, Type declaredType, HashSet<object> path, Func<Type, FieldInfo, object, ValidatedObject> validateCallback)
        {
            if (value == null) {
                return null;
            }
            if (value is UnityEngine.Object unityObject) {
                m_UnityObjects.Add(unityObject);
                return new JsonObject { [c_ReferenceKey] = m_UnityObjects.Count - 1 };
            }
            var type = value.GetType();
            JsonNode node;
            if (type == typeof(string)) {
                node = JsonValue.Create((string)value);
            } else if (type.IsEnum) {
                node = JsonValue.Create(((Enum)value).ToString("D"));
            } else if (type.IsPrimitive || type == typeof(decimal)) {
                node = JsonValue.Create(Convert.ToString(value, CultureInfo.InvariantCulture));
            } else if (type == typeof(Guid)) {
                node = JsonValue.Create(value.ToString());
            } else if (value is Type typeValue) {
                node = JsonValue.Create(typeValue.FullName);
                type = typeof(Type);
            } else if (typeof(Delegate).IsAssignableFrom(type)) {
                return null;
            } else {
                // Objects already being written higher up are not written again (a cycle is stored as null).
                if (!type.IsValueType && !path.Add(value)) {
                    return null;
                }
                if (value is IList list) {
                    var elementType = Serializer.GetElementType(type);
                    var array = new JsonArray();
                    for (int i = 0; i < list.Count; ++i) {
                        array.Add(Write(list[i], elementType, path, null));
                    }
                    node = array;
                } else {
                    node = WriteFields(value, path, validateCallback);
                }
                path.Remove(value);
            }
            if (type != declaredType) {
                return new JsonObject { [c_TypeKey] = type.FullName, [c_ValueKey] = node };
            }
            return node;
        }

        private void ReadFields(object obj, JsonObject values, MemberVisibility visibility, Func<Type, FieldInfo, Type> typeCallback, Func<object, object, object, object> valueCallback)
        {
            foreach (var field in GetSerializedFields(obj.GetType())) {
                if (!values.TryGetPropertyValue(field.Name, out var node)) {
                    continue;
                }
                var storedType = typeCallback != null ? (typeCallback(field.FieldType, field) ?? field.FieldType) : field.FieldType;
                var value = Read(node, storedType, visibility, typeCallback, valueCallback);
                if (valueCallback != null) {
                    value = valueCallback(field, obj, value);
                }
                if (value == null ? !field.FieldType.IsValueType || Nullable.GetUnderlyingType(field.FieldType) != null : field.FieldType.IsInstanceOfType(value)) {
                    field.SetValue(obj, value);
                }
            }
        }

        private object Read(JsonNode node, Type type, MemberVisibility visibility, Func<Type, FieldInfo, Type> typeCallback, Func<object, object, object, object> valueCallback)
        {
            if (node == null) {
                return null;
            }
            if (node is JsonObject reference) {
                if (reference.TryGetPropertyValue(c_ReferenceKey, out var index)) {
                    var unityObject = m_UnityObjects[(int)index];
                    return unityObject == null ? null : unityObject;
                }
                if (reference.TryGetPropertyValue(c_TypeKey, out var typeName)) {
                    type = TypeUtility.GetType((string)typeName);
                    if (type == null) {
                        return null;
                    }
                    node = reference[c_ValueKey];
                    if (node == null) {
                        return null;
                    }
                }
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) {
                return (string)node;
            }
            if (type.IsEnum) {
                return Enum.Parse(type, (string)node);
            }
            if (type.IsPrimitive || type == typeof(decimal)) {
                return Convert.ChangeType((string)node, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Guid)) {
                return Guid.Parse((string)node);
            }
            if (type == typeof(Type)) {
                return TypeUtility.GetType((string)node);
            }
            if (node is JsonArray array) {
                var elementType = Serializer.GetElementType(type);
                IList list;
                if (type.IsArray) {
                    list = Array.CreateInstance(elementType, array.Count);
                    for (int i = 0; i < array.Count; ++i) {
                        list[i] = Read(array[i], elementType, visibility, null, null);
                    }
                } else {
                    list = (IList)CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type);
                    for (int i = 0; i < array.Count; ++i) {
                        list.Add(Read(array[i], elementType, visibility, null, null));
                    }
                }
                return list;
            }
            if (node is JsonObject fields && !type.IsAbstract && !type.IsInterface) {
                var obj = CreateInstance(type);
                ReadFields(obj, fields, visibility, typeCallback, valueCallback);
                return obj;
            }
            return null;
        }
    }
}
