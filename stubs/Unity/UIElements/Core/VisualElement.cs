// Stand-in for the Unity engine: the UI toolkit's element (hierarchy, names and classes, style, state, panel membership).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
        Matrix4x4 matrix { get; }
    }

    public partial class VisualElement : Focusable, ITransform
    {
        public static readonly string disabledUssClassName = "unity-disabled";

        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private readonly List<string> m_Classes = new List<string>();
        private readonly InlineStyle m_Style = new InlineStyle();
        private VisualElement m_Parent;
        private IPanel m_Panel;
        private ResolvedStyle m_ResolvedStyle;
        private VisualElementScheduler m_Scheduler;
        private VisualElementStyleSheetSet m_StyleSheets;
        private bool m_EnabledSelf = true;

        public VisualElement()
        {
            focusable = false;
            pickingMode = PickingMode.Position;
            usageHints = UsageHints.None;
            m_Rotation = Quaternion.identity;
            m_Scale = Vector3.one;
            m_RepaintDirty = true;
        }

        public string name { get; set; }
        public string tooltip { get; set; }
        public object userData { get; set; }
        public PickingMode pickingMode { get; set; }
        public UsageHints usageHints { get; set; }
        public IStyle style { get { return m_Style; } }
        public IResolvedStyle resolvedStyle { get { return m_ResolvedStyle ?? (m_ResolvedStyle = new ResolvedStyle(this)); } }
        public IPanel panel { get { return m_Panel; } }
        public VisualElement parent { get { return m_Parent; } }
        public IVisualElementScheduler schedule { get { return m_Scheduler ?? (m_Scheduler = new VisualElementScheduler(this)); } }
        public VisualElementStyleSheetSet styleSheets { get { return m_StyleSheets ?? (m_StyleSheets = new VisualElementStyleSheetSet(this)); } }
        public override FocusController focusController { get { return m_Panel?.focusController; } }

        // ---- Hierarchy ----

        /// <summary>The element's own children, regardless of its content container.</summary>
        public Hierarchy hierarchy { get { return new Hierarchy(this); } }

        /// <summary>Where Add/Insert/Remove put logical children; the element itself unless a control overrides it.</summary>
        public virtual VisualElement contentContainer { get { return this; } }

        private VisualElement Content
        {
            get {
                var content = contentContainer;
                if (content == null) { throw new InvalidOperationException("You can't add directly to this VisualElement. Use hierarchy.Add() if you know what you're doing."); }
                return content;
            }
        }

        public void Add(VisualElement child)
        {
            if (child == null) { return; }
            var content = Content;
            if (content == this) { hierarchy.Add(child); } else { content.Add(child); }
        }

        public void Insert(int index, VisualElement element)
        {
            if (element == null) { return; }
            var content = Content;
            if (content == this) { hierarchy.Insert(index, element); } else { content.Insert(index, element); }
        }

        public void Remove(VisualElement element)
        {
            var content = Content;
            if (content == this) { hierarchy.Remove(element); } else { content.Remove(element); }
        }

        public void RemoveAt(int index)
        {
            var content = Content;
            if (content == this) { hierarchy.RemoveAt(index); } else { content.RemoveAt(index); }
        }

        public void Clear()
        {
            var content = Content;
            if (content == this) { hierarchy.Clear(); } else { content.Clear(); }
        }

        public int childCount { get { var c = contentContainer; return c == this ? m_Children.Count : (c != null ? c.childCount : 0); } }
        public VisualElement this[int key] { get { return ElementAt(key); } }
        public VisualElement ElementAt(int index) { var c = contentContainer; return c == this ? m_Children[index] : c.ElementAt(index); }
        public int IndexOf(VisualElement element) { var c = contentContainer; return c == this ? m_Children.IndexOf(element) : c.IndexOf(element); }

        public void RemoveFromHierarchy()
        {
            if (m_Parent != null) { m_Parent.hierarchy.Remove(this); }
        }

        /// <summary>Moves the element to the end of its parent's children, drawing it above its siblings.</summary>
        public void BringToFront()
        {
            if (m_Parent == null) { return; }
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        /// <summary>Moves the element to the start of its parent's children, drawing it below its siblings.</summary>
        public void SendToBack()
        {
            if (m_Parent == null) { return; }
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }

        /// <summary>True when the element is this element or one of its descendants.</summary>
        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.m_Parent) {
                if (e == this) { return true; }
            }
            return false;
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (var e = m_Parent; e != null; e = e.m_Parent) {
                if (e is T t) { return t; }
            }
            return null;
        }

        public struct Hierarchy
        {
            private readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner) { m_Owner = owner; }

            public VisualElement parent { get { return m_Owner.m_Parent; } }
            public int childCount { get { return m_Owner.m_Children.Count; } }
            public VisualElement this[int key] { get { return m_Owner.m_Children[key]; } }
            public VisualElement ElementAt(int index) { return m_Owner.m_Children[index]; }
            public int IndexOf(VisualElement element) { return m_Owner.m_Children.IndexOf(element); }

            public void Add(VisualElement child) { Insert(m_Owner.m_Children.Count, child); }

            public void Insert(int index, VisualElement child)
            {
                if (child == null) { throw new ArgumentException("Cannot insert null child"); }
                if (child.Contains(m_Owner)) { throw new ArgumentException("Cannot insert an element into itself or one of its descendants"); }
                if (index < 0 || index > m_Owner.m_Children.Count) { throw new ArgumentOutOfRangeException(nameof(index)); }

                if (child.m_Parent == m_Owner) {
                    // A move among the same children: no panel change.
                    var oldIndex = m_Owner.m_Children.IndexOf(child);
                    m_Owner.m_Children.RemoveAt(oldIndex);
                    if (oldIndex < index) { index--; }
                    m_Owner.m_Children.Insert(index, child);
                    return;
                }
                child.RemoveFromHierarchy();
                m_Owner.m_Children.Insert(index, child);
                child.m_Parent = m_Owner;
                child.SetPanel(m_Owner.m_Panel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null) { throw new ArgumentException("Cannot remove null element"); }
                if (child.m_Parent != m_Owner) { throw new ArgumentException("This VisualElement is not my child"); }
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                var child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.m_Parent = null;
                child.SetPanel(null);
            }

            public void Clear()
            {
                while (m_Owner.m_Children.Count > 0) {
                    RemoveAt(m_Owner.m_Children.Count - 1);
                }
            }
        }

        /// <summary>Moves the element and its subtree to a panel, sending DetachFromPanel then AttachToPanel to each element.</summary>
        internal void SetPanel(IPanel newPanel)
        {
            var oldPanel = m_Panel;
            if (oldPanel == newPanel) { return; }
            if (oldPanel != null) {
                if (oldPanel.focusController != null && oldPanel.focusController.focusedElement == this) {
                    oldPanel.focusController.SwitchFocus(null);
                }
                if (MouseCaptureController.s_Capture == this) {
                    MouseCaptureController.ReleaseMouse();
                }
                using (var e = DetachFromPanelEvent.GetPooled()) {
                    e.target = this;
                    EventDispatcher.Dispatch(e);
                }
            }
            m_Panel = newPanel;
            m_RepaintDirty = true;
            m_LaidOut = false;
            if (newPanel != null) {
                using (var e = AttachToPanelEvent.GetPooled()) {
                    e.target = this;
                    EventDispatcher.Dispatch(e);
                }
            }
            foreach (var child in m_Children.ToArray()) {
                if (child.m_Parent == this) { child.SetPanel(newPanel); }
            }
        }

        // ---- Classes ----

        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className) || m_Classes.Contains(className)) { return; }
            m_Classes.Add(className);
        }

        public void RemoveFromClassList(string className) { m_Classes.Remove(className); }
        public bool ClassListContains(string cls) { return m_Classes.Contains(cls); }

        private void EnableInClassList(string className, bool enable)
        {
            if (enable) { AddToClassList(className); } else { RemoveFromClassList(className); }
        }

        // ---- State ----

        public bool enabledSelf { get { return m_EnabledSelf; } }

        public bool enabledInHierarchy
        {
            get {
                for (var e = this; e != null; e = e.m_Parent) {
                    if (!e.m_EnabledSelf) { return false; }
                }
                return true;
            }
        }

        public void SetEnabled(bool value)
        {
            if (m_EnabledSelf == value) { return; }
            m_EnabledSelf = value;
            EnableInClassList(disabledUssClassName, !value);
        }

        public bool visible
        {
            get { return resolvedStyle.visibility == Visibility.Visible; }
            set { style.visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>True when neither the element nor an ancestor has display None.</summary>
        internal bool IsDisplayedInHierarchy
        {
            get {
                for (var e = this; e != null; e = e.m_Parent) {
                    // Only the inline style's display is checked here, so display None that comes
                    // from a style sheet does not hide the element in this check or in
                    // canGrabFocus. In Unity, the resolved display decides, and it includes style
                    // sheets.
                    if (e.style.display.IsSet && e.style.display.value == DisplayStyle.None) { return false; }
                }
                return true;
            }
        }

        public override bool canGrabFocus { get { return focusable && m_Panel != null && enabledInHierarchy && visible && IsDisplayedInHierarchy; } }

        // ---- Events ----

        /// <summary>Dispatches the event through the panel; an element outside a panel drops it.</summary>
        public override void SendEvent(EventBase e)
        {
            if (e == null) { return; }
            if (e.target == null) { e.target = this; }
            if (m_Panel == null) { return; }
            EventDispatcher.Dispatch(e);
        }

        public override string ToString()
        {
            return GetType().Name + " " + name + " " + layout;
        }
    }
}
