// Stand-in for the Unity engine: a headless panel holding a visual tree (layout pass, picking, attach/detach).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class HostPanel : IPanel
    {
        private static readonly List<HostPanel> s_Panels = new List<HostPanel>();

        private Rect m_Size;

        /// <summary>Makes root the panel's visual tree: attaches it (AttachToPanelEvent down the tree) and lays it out.</summary>
        public HostPanel(VisualElement root, Rect size)
        {
            if (root == null) { throw new ArgumentNullException(nameof(root)); }
            if (root.panel != null) { throw new InvalidOperationException("The element already belongs to a panel"); }
            visualTree = root;
            m_Size = size;
            focusController = new FocusController(this);
            s_Panels.Add(this);
            root.SetPanel(this);
            Layout();
        }

        public static IReadOnlyList<HostPanel> Panels { get { return s_Panels; } }

        public VisualElement visualTree { get; private set; }
        public FocusController focusController { get; private set; }

        /// <summary>The window rect: the root is laid out at (0, 0, width, height).</summary>
        public Rect size
        {
            get { return m_Size; }
            set { m_Size = value; Layout(); }
        }

        /// <summary>The element last under the pointer (for enter/leave events).</summary>
        internal VisualElement m_Hovered;

        /// <summary>Runs the layout pass until no rect changes, sending GeometryChangedEvent for each changed element, then repaints.</summary>
        public void Layout()
        {
            // A layout asked for by a GeometryChanged handler is covered by the passes already running.
            if (visualTree == null || m_InLayout) { return; }
            m_InLayout = true;
            try {
                RunLayout();
            } finally {
                m_InLayout = false;
            }
        }

        private bool m_InLayout;

        private void RunLayout()
        {
            // GeometryChanged handlers may change styles; a few passes let the layout settle.
            for (int pass = 0; pass < 8; ++pass) {
                var changed = new List<VisualElement>();
                visualTree.Measure();
                visualTree.Arrange(new Rect(0, 0, m_Size.width, m_Size.height), changed);
                if (changed.Count == 0) { break; }
                foreach (var element in changed) {
                    if (element.panel != this) { continue; }
                    using (var e = GeometryChangedEvent.GetPooled()) {
                        e.target = element;
                        EventDispatcher.Dispatch(e);
                    }
                }
            }
            visualTree.Repaint();
        }

        /// <summary>The topmost element under the point, honouring picking mode, visibility, display and child order.</summary>
        public VisualElement Pick(Vector2 worldPosition)
        {
            return visualTree?.Pick(worldPosition);
        }

        /// <summary>Detaches the tree (DetachFromPanelEvent down the tree) and forgets the panel.</summary>
        public void Dispose()
        {
            if (visualTree == null) { return; }
            var root = visualTree;
            root.SetPanel(null);
            visualTree = null;
            m_Hovered = null;
            s_Panels.Remove(this);
        }
    }
}
