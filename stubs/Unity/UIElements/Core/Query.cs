// Stand-in for the Unity engine: element queries by type, name and class (Q, Query).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Filters only by type, name and classes. Unity's query builder also offers Where, Children,
    /// Descendents and other filters.
    /// </summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement m_Root;
        private readonly string m_Name;
        private readonly string[] m_Classes;

        public UQueryBuilder(VisualElement visualElement) : this(visualElement, null, null) { }

        internal UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            m_Root = root;
            m_Name = name;
            m_Classes = classes;
        }

        /// <summary>The matching elements in depth-first order, the root included.</summary>
        public List<T> ToList()
        {
            var result = new List<T>();
            if (m_Root != null) { Collect(m_Root, result); }
            return result;
        }

        private void Collect(VisualElement element, List<T> result)
        {
            if (element is T t && Matches(element)) { result.Add(t); }
            for (int i = 0; i < element.hierarchy.childCount; ++i) {
                Collect(element.hierarchy[i], result);
            }
        }

        private bool Matches(VisualElement element)
        {
            if (m_Name != null && element.name != m_Name) { return false; }
            if (m_Classes != null) {
                foreach (var c in m_Classes) {
                    if (c != null && !element.ClassListContains(c)) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Collects every match and then takes the first. Unity stops the walk at the first match,
        /// with the same result.
        /// </summary>
        public T First() { var list = ToList(); return list.Count > 0 ? list[0] : null; }

        public void ForEach(Action<T> funcCall)
        {
            foreach (var e in ToList()) { funcCall(e); }
        }

        public List<R> ForEach<R>(Func<T, R> funcCall)
        {
            var result = new List<R>();
            foreach (var e in ToList()) { result.Add(funcCall(e)); }
            return result;
        }
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, name, classes).First();
        }

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, name, new[] { className }).First();
        }

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes)
        {
            return new UQueryBuilder<VisualElement>(e, name, classes).First();
        }

        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
        {
            return new UQueryBuilder<VisualElement>(e, name, new[] { className }).First();
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, name, classes);
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, name, new[] { className });
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes)
        {
            return new UQueryBuilder<VisualElement>(e, name, classes);
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null)
        {
            return new UQueryBuilder<VisualElement>(e, name, new[] { className });
        }
    }
}
