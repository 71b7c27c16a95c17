// Stand-in for the Unity editor: a context menu. It records its items; showing it makes it the menu the host can read and invoke.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public sealed class GenericMenu
    {
        public delegate void MenuFunction();
        public delegate void MenuFunction2(object userData);

        private class Item
        {
            public string Path;
            public bool Enabled;
            public bool Separator;
            public MenuFunction Function;
            public MenuFunction2 Function2;
            public object UserData;
        }

        private readonly List<Item> m_Items = new List<Item>();

        /// <summary>The menu shown last (ShowAsContext), for the host to display and invoke.</summary>
        public static GenericMenu LastShown { get; private set; }

        /// <summary>The paths of the items (separators left out), in order.</summary>
        public IReadOnlyList<string> ItemPaths
        {
            get {
                var paths = new List<string>();
                foreach (var item in m_Items) {
                    if (!item.Separator) { paths.Add(item.Path); }
                }
                return paths;
            }
        }

        public void AddItem(GUIContent content, bool on, MenuFunction func) { m_Items.Add(new Item { Path = content.text, Enabled = true, Function = func }); }

        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData) { m_Items.Add(new Item { Path = content.text, Enabled = true, Function2 = func, UserData = userData }); }

        public void AddDisabledItem(GUIContent content) { AddDisabledItem(content, false); }

        public void AddDisabledItem(GUIContent content, bool on) { m_Items.Add(new Item { Path = content.text }); }

        public void AddSeparator(string path) { m_Items.Add(new Item { Path = path, Separator = true }); }

        public void ShowAsContext() { LastShown = this; }

        /// <summary>Runs the enabled item at the path, as a click on it would. False if there is no such enabled item.</summary>
        public bool Invoke(string path)
        {
            var item = Find(path);
            if (item == null || !item.Enabled) { return false; }
            if (item.Function != null) { item.Function(); } else { item.Function2?.Invoke(item.UserData); }
            return true;
        }

        private Item Find(string path) { return m_Items.Find(i => !i.Separator && i.Path == path); }
    }
}
