// Stand-in for the Unity editor: the [MenuItem] attribute and the main menu the host runs by path.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;

        public MenuItem(string itemName) : this(itemName, false) { }

        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }

        public MenuItem(string itemName, bool isValidateFunction, int priority)
        {
            menuItem = itemName;
            validate = isValidateFunction;
            this.priority = priority;
        }
    }

    /// <summary>The editor's main menu: the [MenuItem] static methods of the loaded assemblies.</summary>
    public static class MenuItems
    {
        /// <summary>The menu paths in menu order (priority, then path).</summary>
        public static IReadOnlyList<string> Paths
        {
            get {
                var items = new List<KeyValuePair<MethodInfo, MenuItem>>();
                foreach (var item in EditorReflection.StaticMethodsWith<MenuItem>()) {
                    if (!item.Value.validate) { items.Add(item); }
                }
                items.Sort((a, b) => a.Value.priority != b.Value.priority ? a.Value.priority.CompareTo(b.Value.priority) : string.CompareOrdinal(a.Value.menuItem, b.Value.menuItem));
                return items.ConvertAll(i => i.Value.menuItem);
            }
        }

        /// <summary>Runs the menu item at the path. False if there is none or its validate method refuses.</summary>
        public static bool Run(string path)
        {
            MethodInfo action = null, validate = null;
            foreach (var item in EditorReflection.StaticMethodsWith<MenuItem>()) {
                if (item.Value.menuItem != path) { continue; }
                if (item.Value.validate) { validate = item.Key; } else { action = item.Key; }
            }
            if (action == null) { return false; }
            if (validate != null && !(bool)Invoke(validate)) { return false; }
            Invoke(action);
            return true;
        }

        private static object Invoke(MethodInfo method)
        {
            // A menu method may take a MenuCommand; none is given outside of a context menu.
            var arguments = method.GetParameters().Length == 0 ? null : new object[method.GetParameters().Length];
            try {
                return method.Invoke(null, arguments);
            } catch (TargetInvocationException e) {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
