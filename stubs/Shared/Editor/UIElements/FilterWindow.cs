// Replacement for part of the maker's shared library: the searchable picker of types (or properties) that opens as a popup.
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A popup listing the concrete types assignable to the base types asked (or the properties of an object). Picking an entry
    /// calls the selection callback with the entry's object (a Type or a PropertyInfo), the base type it was listed for and the
    /// position the window opened at. Headless, the host sees the open window as FilterWindow.Current and picks with HostPick.
    /// </summary>
    public class FilterWindow
    {
        /// <summary>
        /// How the entries are listed.
        /// </summary>
        public enum FilterType
        {
            Class,              // Classes assignable to the base types; with allowNull also the value types a generic subclass wraps (SharedVariable<T>).
            NameSort,           // Types sorted by name.
            IgnoreName,         // Types sorted by name.
            CascadingAttribute, // Types sorted by name.
            Property            // Properties of an object (FilterWindowPopupField).
        }

        private const string c_NoneName = "(none)";

        // The value types listed for a base type that has a generic subclass wrapping a value (FilterType.Class).
        private static readonly Type[] s_ValueTypes = new Type[] { typeof(bool), typeof(int), typeof(float), typeof(double), typeof(long), typeof(string),
            typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Quaternion), typeof(Rect), typeof(Color), typeof(Object), typeof(GameObject), typeof(Transform) };

        private static FilterWindow s_Current;

        private readonly string m_Title;
        private readonly Vector2 m_Position;
        private readonly Action<object, Type, Vector2> m_OnSelection;
        private readonly Action m_OnClose;
        private readonly List<string> m_Names = new List<string>();
        private readonly List<object> m_Objects = new List<object>();
        private readonly List<Type> m_BaseTypes = new List<Type>();

        /// <summary>
        /// The open filter window, null when none is open.
        /// </summary>
        public static FilterWindow Current { get => s_Current; }

        /// <summary>
        /// The title of the window.
        /// </summary>
        public string Title { get => m_Title; }

        /// <summary>
        /// The names of the listed entries, in display order.
        /// </summary>
        public IReadOnlyList<string> Entries { get => m_Names; }

        private FilterWindow(string title, Vector2 position, Action<object, Type, Vector2> onSelection, Action onClose)
        {
            m_Title = title;
            m_Position = position;
            m_OnSelection = onSelection;
            m_OnClose = onClose;
        }

        /// <summary>
        /// Opens the window listing the types assignable to the base types.
        /// </summary>
        /// <param name="window">The window the picker belongs to (may be null).</param>
        /// <param name="context">Where the window opens.</param>
        /// <param name="types">The base types.</param>
        /// <param name="filterType">How the entries are listed.</param>
        /// <param name="title">The window title.</param>
        /// <param name="allowNull">Class: also list the value types a generic subclass of a base type wraps. Other modes: add a "(none)" entry.</param>
        /// <param name="selectedObject">The currently selected type (not shown headless).</param>
        /// <param name="onSelection">Called with the picked object, its base type and the window position.</param>
        /// <param name="typeFilter">Types it returns false for are not listed.</param>
        /// <param name="reserved">Passed null by every caller; unused.</param>
        /// <param name="onClose">Called when the window closes without a selection.</param>
        /// <returns>True: the window opened.</returns>
        public static bool ShowFilterWindow(EditorWindow window, SearchWindowContext context, Type[] types, FilterType filterType, string title, bool allowNull,
                                            object selectedObject, Action<object, Type, Vector2> onSelection, Func<Type, bool> typeFilter = null, object reserved = null, Action onClose = null)
        {
            var filterWindow = new FilterWindow(title, context.screenMousePosition, onSelection, onClose);
            if (allowNull && filterType != FilterType.Class) {
                filterWindow.AddEntry(c_NoneName, null, types.Length > 0 ? types[0] : null);
            }
            filterWindow.AddTypes(types, allowNull && filterType == FilterType.Class, typeFilter);
            filterWindow.Open();
            return true;
        }

        /// <summary>
        /// Opens the window listing the public read/write properties of the type propertyType on the object (for a game object
        /// or a component: the game object and all its components). Entries are named "Type/Property".
        /// </summary>
        internal static void ShowPropertyWindow(Vector2 position, Type propertyType, string title, bool allowNull, object selectedObject,
                                                Object propertiesObject, Action<object> onSelection)
        {
            var filterWindow = new FilterWindow(title, position, (obj, baseType, windowPosition) => onSelection(obj), null);
            if (allowNull) {
                filterWindow.AddEntry(c_NoneName, null, propertyType);
            }
            if (IsValidPropertiesObject(propertiesObject)) {
                var gameObject = propertiesObject is Component component ? component.gameObject : propertiesObject as GameObject;
                var sources = new List<Type>();
                if (gameObject != null) {
                    sources.Add(typeof(GameObject));
                    foreach (var sourceComponent in gameObject.GetComponents<Component>()) {
                        if (sourceComponent != null && !sources.Contains(sourceComponent.GetType())) {
                            sources.Add(sourceComponent.GetType());
                        }
                    }
                } else {
                    sources.Add(propertiesObject.GetType());
                }
                for (int i = 0; i < sources.Count; ++i) {
                    foreach (var property in sources[i].GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                        if (property.PropertyType == propertyType && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0) {
                            filterWindow.AddEntry(sources[i].Name + "/" + property.Name, property, propertyType);
                        }
                    }
                }
            }
            filterWindow.Open();
        }

        /// <summary>
        /// Can the object be the source of the properties listed (FilterType.Property)?
        /// </summary>
        public static bool IsValidPropertiesObject(Object propertiesObject)
        {
            return propertiesObject != null;
        }

        /// <summary>
        /// Host input: picks the entry with the name (or, for a type entry, the type's full name). The window closes, then the
        /// selection callback is called.
        /// </summary>
        public void HostPick(string name)
        {
            var index = m_Names.IndexOf(name);
            for (int i = 0; index < 0 && i < m_Objects.Count; ++i) {
                if (m_Objects[i] is Type type && type.FullName == name) {
                    index = i;
                }
            }
            if (index < 0) {
                throw new ArgumentException("The filter window \"" + m_Title + "\" has no entry \"" + name + "\". Entries: " + string.Join(", ", m_Names));
            }
            if (s_Current == this) {
                s_Current = null;
            }
            m_OnSelection?.Invoke(m_Objects[index], m_BaseTypes[index], m_Position);
        }

        /// <summary>
        /// Closes the window without a selection (calls the close callback).
        /// </summary>
        public void Close()
        {
            if (s_Current != this) {
                return;
            }
            s_Current = null;
            m_OnClose?.Invoke();
        }

        /// <summary>
        /// Makes this the open window, closing the one that was open.
        /// </summary>
        private void Open()
        {
            s_Current?.Close();
            s_Current = this;
        }

        /// <summary>
        /// Lists the concrete types assignable to one of the base types, sorted by name (a name shared by two types is replaced by the full names).
        /// </summary>
        private void AddTypes(Type[] baseTypes, bool addValueTypes, Func<Type, bool> typeFilter)
        {
            var found = new List<KeyValuePair<Type, Type>>();
            var allTypes = UnitOptions.GetAllEditorTypes();
            for (int i = 0; i < allTypes.Length; ++i) {
                var type = allTypes[i];
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters || type.Name.Contains("<")) {
                    continue;
                }
                var baseType = Array.Find(baseTypes, b => b != null && b.IsAssignableFrom(type));
                if (baseType != null && type.GetCustomAttribute<HideInFilterWindow>(false) == null && (typeFilter == null || typeFilter(type))) {
                    found.Add(new KeyValuePair<Type, Type>(type, baseType));
                }
            }
            if (addValueTypes) {
                for (int i = 0; i < baseTypes.Length; ++i) {
                    if (!HasGenericWrapper(baseTypes[i], allTypes)) {
                        continue;
                    }
                    for (int j = 0; j < s_ValueTypes.Length; ++j) {
                        if (typeFilter == null || typeFilter(s_ValueTypes[j])) {
                            found.Add(new KeyValuePair<Type, Type>(s_ValueTypes[j], baseTypes[i]));
                        }
                    }
                }
            }

            var names = new string[found.Count];
            for (int i = 0; i < found.Count; ++i) {
                names[i] = found[i].Key.Name;
                for (int j = 0; j < found.Count; ++j) {
                    if (j != i && found[j].Key.Name == found[i].Key.Name) {
                        names[i] = found[i].Key.FullName;
                        break;
                    }
                }
            }
            var order = new int[found.Count];
            for (int i = 0; i < order.Length; ++i) {
                order[i] = i;
            }
            Array.Sort(order, (a, b) => string.Compare(names[a], names[b], StringComparison.OrdinalIgnoreCase));
            for (int i = 0; i < order.Length; ++i) {
                AddEntry(names[order[i]], found[order[i]].Key, found[order[i]].Value);
            }
        }

        /// <summary>
        /// Does a non-abstract generic class with one type argument derive directly from the base type (as SharedVariable&lt;T&gt; does from SharedVariable)?
        /// </summary>
        private static bool HasGenericWrapper(Type baseType, Type[] allTypes)
        {
            if (baseType == null || baseType.IsGenericType || !baseType.IsClass) {
                return false;
            }
            for (int i = 0; i < allTypes.Length; ++i) {
                if (allTypes[i].IsGenericTypeDefinition && !allTypes[i].IsAbstract && allTypes[i].GetGenericArguments().Length == 1 && allTypes[i].BaseType == baseType) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an entry.
        /// </summary>
        private void AddEntry(string name, object obj, Type baseType)
        {
            m_Names.Add(name);
            m_Objects.Add(obj);
            m_BaseTypes.Add(baseType);
        }
    }
}
