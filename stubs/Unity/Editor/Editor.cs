// Stand-in for the Unity editor: inspectors. CreateEditor picks the [CustomEditor] class made for the object's type (or a base type).
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomEditor : Attribute
    {
        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }

        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            InspectedType = inspectedType;
            EditorForChildClasses = editorForChildClasses;
        }

        internal Type InspectedType { get; }
        internal bool EditorForChildClasses { get; }
    }

    public class Editor : ScriptableObject
    {
        /// <summary>The inspected object.</summary>
        public Object target { get; set; }

        /// <summary>The inspector's UI; null means the default inspector.</summary>
        public virtual VisualElement CreateInspectorGUI() { return null; }

        /// <summary>An editor for the object: the [CustomEditor] class for its type, else for the nearest base type that allows child classes, else a plain Editor.</summary>
        public static Editor CreateEditor(Object target)
        {
            Type best = null;
            var bestDistance = int.MaxValue;
            foreach (var type in EditorReflection.Types()) {
                if (!typeof(Editor).IsAssignableFrom(type) || type.IsAbstract) { continue; }
                foreach (CustomEditor attribute in type.GetCustomAttributes(typeof(CustomEditor), false)) {
                    var distance = 0;
                    for (var inspected = target.GetType(); inspected != null && inspected != attribute.InspectedType; inspected = inspected.BaseType) { ++distance; }
                    var matches = distance == 0 ? target.GetType() == attribute.InspectedType : attribute.EditorForChildClasses && attribute.InspectedType.IsInstanceOfType(target);
                    if (matches && distance < bestDistance) {
                        best = type;
                        bestDistance = distance;
                    }
                }
            }
            // The target is set before OnEnable, as the editor does.
            var editor = (Editor)Activator.CreateInstance(best ?? typeof(Editor), true);
            editor.name = string.Empty;
            editor.target = target;
            editor.InvokeMessage("Awake");
            editor.InvokeMessage("OnEnable");
            return editor;
        }
    }
}
