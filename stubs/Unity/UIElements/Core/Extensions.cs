// Stand-in for the Unity engine: element extensions (coordinates, manipulators), mouse capture, the panel interface and style sheets.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public static class VisualElementExtensions
    {
        public static Vector2 WorldToLocal(this VisualElement ele, Vector2 p)
        {
            if (ele == null) { throw new ArgumentNullException(nameof(ele)); }
            return ele.WorldMatrix().Inverse().Apply(p);
        }

        public static Vector2 LocalToWorld(this VisualElement ele, Vector2 p)
        {
            if (ele == null) { throw new ArgumentNullException(nameof(ele)); }
            return ele.WorldMatrix().Apply(p);
        }

        public static Rect WorldToLocal(this VisualElement ele, Rect r)
        {
            if (ele == null) { throw new ArgumentNullException(nameof(ele)); }
            return ele.WorldMatrix().Inverse().Apply(r);
        }

        public static Rect LocalToWorld(this VisualElement ele, Rect r)
        {
            if (ele == null) { throw new ArgumentNullException(nameof(ele)); }
            return ele.WorldMatrix().Apply(r);
        }

        public static Vector2 ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Vector2 point)
        {
            return dest.WorldToLocal(src.LocalToWorld(point));
        }

        public static Rect ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Rect rect)
        {
            return (dest.WorldMatrix().Inverse() * src.WorldMatrix()).Apply(rect);
        }

        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) { manipulator.target = ele; }
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) { manipulator.target = null; }
        }

        /// <summary>Makes the element absolute with zero offsets, so it covers its parent.</summary>
        public static void StretchToParentSize(this VisualElement elem)
        {
            if (elem == null) { throw new ArgumentNullException(nameof(elem)); }
            var s = elem.style;
            s.position = Position.Absolute;
            s.left = 0;
            s.top = 0;
            s.right = 0;
            s.bottom = 0;
        }
    }

    public static class PointerId
    {
        public static readonly int mousePointerId = 0;
    }

    public static class MouseCaptureController
    {
        internal static IEventHandler s_Capture;

        public static bool HasMouseCapture(this IEventHandler handler) { return handler != null && s_Capture == handler; }

        /// <summary>Routes later mouse events to the handler; the previous holder gets MouseCaptureOutEvent.</summary>
        public static void CaptureMouse(this IEventHandler handler)
        {
            if (handler == null || s_Capture == handler) { return; }
            var old = s_Capture;
            s_Capture = handler;
            if (old != null) {
                using (var e = MouseCaptureOutEvent.GetPooled(old)) { EventDispatcher.Dispatch(e); }
            }
        }

        public static void ReleaseMouse(this IEventHandler handler)
        {
            if (handler != null && s_Capture == handler) { ReleaseMouse(); }
        }

        public static void ReleaseMouse()
        {
            var old = s_Capture;
            if (old == null) { return; }
            s_Capture = null;
            using (var e = MouseCaptureOutEvent.GetPooled(old)) { EventDispatcher.Dispatch(e); }
        }
    }

    public static class PointerCaptureHelper
    {
        /// <summary>The element of the panel holding the pointer's capture, or null (only the mouse pointer exists here).</summary>
        public static IEventHandler GetCapturingElement(this IPanel panel, int pointerId)
        {
            if (pointerId != PointerId.mousePointerId) { return null; }
            var handler = MouseCaptureController.s_Capture;
            if (handler is VisualElement element && element.panel != panel) { return null; }
            return handler;
        }
    }

    public interface IPanel : IDisposable
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        VisualElement Pick(Vector2 point);
    }

    /// <summary>
    /// A style sheet asset. Of its text only the simplest rules are read (one class, name or type selector per rule,
    /// comma lists allowed), and layout uses only their flex-grow, flex-direction and position: nothing else is parsed.
    /// </summary>
    public class StyleSheet : ScriptableObject
    {
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> m_Rules = new List<KeyValuePair<string, Dictionary<string, string>>>();

        /// <summary>Where the sheet was loaded from, when known.</summary>
        public string assetPath { get; set; }

        /// <summary>Reads the rules of the sheet's text (called by the asset database when it loads a .uss file).</summary>
        internal void ReadRules(string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text, @"/\*.*?\*/", string.Empty, System.Text.RegularExpressions.RegexOptions.Singleline);
            foreach (System.Text.RegularExpressions.Match rule in System.Text.RegularExpressions.Regex.Matches(text, @"([^{}]+)\{([^}]*)\}")) {
                var declarations = new Dictionary<string, string>();
                foreach (var declaration in rule.Groups[2].Value.Split(';')) {
                    var colon = declaration.IndexOf(':');
                    if (colon > 0) { declarations[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim(); }
                }
                foreach (var selector in rule.Groups[1].Value.Split(',')) {
                    m_Rules.Add(new KeyValuePair<string, Dictionary<string, string>>(selector.Trim(), declarations));
                }
            }
        }

        /// <summary>The value of the last rule of this sheet that matches the element and sets the property, or null.</summary>
        internal string Find(VisualElement element, string property)
        {
            string value = null;
            foreach (var rule in m_Rules) {
                var selector = rule.Key;
                var matches = selector.StartsWith(".") ? element.ClassListContains(selector.Substring(1))
                            : selector.StartsWith("#") ? element.name == selector.Substring(1) : element.GetType().Name == selector;
                if (matches && rule.Value.TryGetValue(property, out var found)) { value = found; }
            }
            return value;
        }
    }

    public class VisualElementStyleSheetSet
    {
        private readonly VisualElement m_Element;
        private readonly List<StyleSheet> m_Sheets = new List<StyleSheet>();

        internal VisualElementStyleSheetSet(VisualElement element) { m_Element = element; }

        public int count { get { return m_Sheets.Count; } }
        public StyleSheet this[int index] { get { return m_Sheets[index]; } }

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) { throw new ArgumentNullException(nameof(styleSheet)); }
            if (!m_Sheets.Contains(styleSheet)) { m_Sheets.Add(styleSheet); }
        }

        public bool Remove(StyleSheet styleSheet) { return m_Sheets.Remove(styleSheet); }
        public bool Contains(StyleSheet styleSheet) { return m_Sheets.Contains(styleSheet); }
        public void Clear() { m_Sheets.Clear(); }
    }
}
