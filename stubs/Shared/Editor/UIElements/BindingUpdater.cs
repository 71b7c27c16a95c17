// Replacement for part of the maker's shared library: keeps controls in step with field values changed elsewhere.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Polls bound fields on every editor update and calls the binding's callback with the new value when it changed.
    /// </summary>
    public static class BindingUpdater
    {
        /// <summary>
        /// A field (or element of a collection field) of an object that is watched.
        /// </summary>
        private class Binding
        {
            public FieldInfo Field;
            public int ArrayIndex;
            public object Target;
            public Action<object> OnBindingUpdateEvent;
            public object LastValue;

            public object ReadValue()
            {
                var value = Field.GetValue(Target);
                if (ArrayIndex < 0) {
                    return value;
                }
                var list = value as IList;
                return list != null && ArrayIndex < list.Count ? list[ArrayIndex] : null;
            }
        }

        private static readonly List<Binding> s_Bindings = new List<Binding>();

        /// <summary>
        /// Starts watching the field (element arrayIndex of it, -1 when it is not a collection) of the target.
        /// </summary>
        public static void AddBinding(FieldInfo field, int arrayIndex, object target, Action<object> onBindingUpdateEvent)
        {
            if (field == null || onBindingUpdateEvent == null) {
                return;
            }
            var binding = new Binding() { Field = field, ArrayIndex = arrayIndex, Target = target, OnBindingUpdateEvent = onBindingUpdateEvent };
            binding.LastValue = binding.ReadValue();
            if (s_Bindings.Count == 0) {
                EditorApplication.update += Update;
            }
            s_Bindings.Add(binding);
        }

        /// <summary>
        /// Stops the bindings that call the callback.
        /// </summary>
        public static void RemoveBinding(Action<object> onBindingUpdateEvent)
        {
            if (s_Bindings.RemoveAll(b => b.OnBindingUpdateEvent == onBindingUpdateEvent) > 0 && s_Bindings.Count == 0) {
                EditorApplication.update -= Update;
            }
        }

        /// <summary>
        /// Calls the callbacks of the bindings whose value changed since the last check.
        /// </summary>
        private static void Update()
        {
            var bindings = s_Bindings.ToArray();
            for (int i = 0; i < bindings.Length; ++i) {
                var value = bindings[i].ReadValue();
                if (Equals(value, bindings[i].LastValue)) {
                    continue;
                }
                bindings[i].LastValue = value;
                bindings[i].OnBindingUpdateEvent(value);
            }
        }
    }
}
