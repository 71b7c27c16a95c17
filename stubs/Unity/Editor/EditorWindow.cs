// Stand-in for the Unity editor: editor windows. A shown window owns a host panel holding its rootVisualElement; Unity's messages (OnEnable, CreateGUI, OnFocus, OnLostFocus, OnInspectorUpdate, OnDisable, OnDestroy) are sent by name as the editor does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        private static readonly List<EditorWindow> s_OpenWindows = new List<EditorWindow>();
        private static EditorWindow s_FocusedWindow;

        private readonly VisualElement m_PanelRoot;
        private readonly VisualElement m_RootVisualElement;
        private HostPanel m_HostPanel;
        private Rect m_Position = new Rect(0, 0, 1200, 800);
        private Vector2 m_MinSize = new Vector2(100, 100);

        public EditorWindow()
        {
            // The root has a parent, as in the editor, where it sits in the panel's own tree.
            m_PanelRoot = new VisualElement();
            m_PanelRoot.name = "rootVisualContainer";
            m_RootVisualElement = new VisualElement();
            m_RootVisualElement.name = GetType().Name;
            m_PanelRoot.Add(m_RootVisualElement);
            // A click anywhere in the window focuses it.
            m_PanelRoot.RegisterCallback<MouseDownEvent>(e => Focus(), TrickleDown.TrickleDown);
            titleContent = new GUIContent(GetType().Name);
            ApplySize();
        }

        /// <summary>The shown windows, in the order they were opened.</summary>
        public static IReadOnlyList<EditorWindow> OpenWindows { get => s_OpenWindows; }

        public static EditorWindow focusedWindow { get => s_FocusedWindow; }

        /// <summary>The panel the window shows its UI in; made by Show().</summary>
        public HostPanel hostPanel { get => m_HostPanel; }

        public VisualElement rootVisualElement { get => m_RootVisualElement; }

        public GUIContent titleContent { get; set; }

        public bool wantsMouseMove { get; set; }

        /// <summary>The window's rect on the screen; its size is the panel's size.</summary>
        public Rect position
        {
            get => m_Position;
            set {
                m_Position = new Rect(value.x, value.y, Mathf.Max(value.width, m_MinSize.x), Mathf.Max(value.height, m_MinSize.y));
                ApplySize();
            }
        }

        public Vector2 minSize
        {
            get => m_MinSize;
            set {
                m_MinSize = value;
                position = m_Position;
            }
        }

        /// <summary>The open window of the type, else a new one with the title; it is shown and focused.</summary>
        public static T GetWindow<T>(bool utility, string title) where T : EditorWindow
        {
            var window = (T)s_OpenWindows.Find(w => w is T);
            if (window == null) {
                window = CreateInstance<T>();
                if (title != null) { window.titleContent = new GUIContent(title); }
                window.Show();
            }
            window.Focus();
            return window;
        }

        /// <summary>Opens the window: makes its panel (attaching rootVisualElement), then calls CreateGUI if the window has one.</summary>
        public void Show()
        {
            if (m_HostPanel != null || this == null) { return; }
            s_OpenWindows.Add(this);
            m_HostPanel = new HostPanel(m_PanelRoot, m_Position);
            InvokeMessage("CreateGUI");
            m_HostPanel.Layout();
        }

        /// <summary>Gives the window the focus: OnLostFocus to the window that had it, then OnFocus to this one.</summary>
        public void Focus()
        {
            if (this == null || s_FocusedWindow == this) { return; }
            Show();
            var previous = s_FocusedWindow;
            s_FocusedWindow = this;
            if (previous != null) { previous.InvokeMessage("OnLostFocus"); }
            InvokeMessage("OnFocus");
        }

        /// <summary>Closes the window: OnLostFocus if focused, OnDisable, OnDestroy, then its panel goes.</summary>
        public void Close() { DestroyImmediate(this); }

        internal override void OnDestroying()
        {
            if (s_FocusedWindow == this) {
                s_FocusedWindow = null;
                InvokeMessage("OnLostFocus");
            }
            base.OnDestroying();
            s_OpenWindows.Remove(this);
            m_HostPanel?.Dispose();
            m_HostPanel = null;
        }

        private void ApplySize()
        {
            m_RootVisualElement.style.width = m_Position.width;
            m_RootVisualElement.style.height = m_Position.height;
            if (m_HostPanel != null) {
                m_HostPanel.size = m_Position;
            }
        }
    }
}
