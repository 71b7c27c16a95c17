// Stand-in for the Unity engine: the host's input and clock; delivers mouse, wheel, key and command events to panels.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Simulates a user's input on host panels, and stands in for the engine's own input loop,
    /// which it does not copy. Each input method checks the panel, sends mouse leave and enter
    /// events when the element under the pointer changes, sets the immediate-mode Event.current,
    /// dispatches the toolkit event to the mouse-capturing element, the picked element, the focused
    /// element or the root, then lays the panel out. The pressed buttons and the last mouse
    /// position are shared by all calls and give mouse deltas and the choice between drag and move.
    /// ContextMenu returns whatever s_LastMenu holds after a right press and release, cleared
    /// first.
    /// </summary>
    public static class HostInput
    {
        private static long s_TimeMs;
        private static int s_PressedButtons;
        internal static Vector2 s_LastMousePosition;
        internal static DropdownMenu s_LastMenu;

        /// <summary>The host clock in milliseconds.</summary>
        public static long TimeMs { get { return s_TimeMs; } }

        /// <summary>Advances the clock (the engine's Time too), runs due scheduled items of attached elements, then lays out each panel.</summary>
        public static void Tick(long milliseconds = 16)
        {
            // The clock and Time move only when Tick is called, by a step clamped at zero (a
            // negative step adds nothing), unlike the engine, whose time follows real frames.
            s_TimeMs += Math.Max(0, milliseconds);
            Time.HostAdvance(Math.Max(0, milliseconds) / 1000f);
            ScheduledItem.RunDue(s_TimeMs);
            LayoutAll();
        }

        private static void LayoutAll()
        {
            foreach (var panel in new List<HostPanel>(HostPanel.Panels)) {
                panel.Layout();
            }
        }

        /// <summary>The capturing element when it is in this panel, else the element under the point (else the root).</summary>
        private static VisualElement TargetAt(HostPanel panel, Vector2 position)
        {
            if (MouseCaptureController.s_Capture is VisualElement captured && captured.panel == panel) {
                return captured;
            }
            return panel.Pick(position) ?? panel.visualTree;
        }

        /// <summary>Sends MouseLeave to the elements the pointer left (deepest first) and MouseEnter to those it entered (outermost first).</summary>
        private static void UpdateHover(HostPanel panel, Vector2 position, EventModifiers modifiers)
        {
            var hovered = panel.Pick(position);
            if (hovered == panel.m_Hovered) { return; }
            var oldChain = Chain(panel.m_Hovered);
            var newChain = Chain(hovered);
            panel.m_Hovered = hovered;
            foreach (var e in oldChain) {
                if (newChain.Contains(e)) { continue; }
                Send(MouseLeaveEvent.GetPooled(position, 0, 0, Vector2.zero, modifiers), e);
            }
            for (int i = newChain.Count - 1; i >= 0; --i) {
                if (oldChain.Contains(newChain[i])) { continue; }
                Send(MouseEnterEvent.GetPooled(position, 0, 0, Vector2.zero, modifiers), newChain[i]);
            }
        }

        private static List<VisualElement> Chain(VisualElement element)
        {
            var chain = new List<VisualElement>();
            for (var e = element; e != null; e = e.hierarchy.parent) { chain.Add(e); }
            return chain;
        }

        /// <summary>Makes the immediate-mode event behind a toolkit event current, as the editor does while dispatching input.</summary>
        private static T WithImGui<T>(T e, EventType type, Vector2 position, int button = 0, int clickCount = 0, Vector2 delta = default,
                                      EventModifiers modifiers = EventModifiers.None, char character = '\0', KeyCode keyCode = KeyCode.None, string commandName = null) where T : EventBase
        {
            Event.current = new Event { type = type, mousePosition = position, button = button, clickCount = clickCount, delta = delta,
                                        modifiers = modifiers, character = character, keyCode = keyCode, commandName = commandName };
            e.imguiEvent = Event.current;
            return e;
        }

        private static void Send(EventBase e, VisualElement target)
        {
            using (e) {
                e.target = target;
                EventDispatcher.Dispatch(e);
            }
        }

        private static void Check(HostPanel panel)
        {
            if (panel == null) { throw new ArgumentNullException(nameof(panel)); }
            if (panel.visualTree == null) { throw new InvalidOperationException("The panel has been disposed"); }
        }

        public static void MouseDown(HostPanel panel, Vector2 position, int button = 0, EventModifiers modifiers = EventModifiers.None, int clickCount = 1)
        {
            Check(panel);
            UpdateHover(panel, position, modifiers);
            s_PressedButtons |= 1 << button;
            var delta = position - s_LastMousePosition;
            s_LastMousePosition = position;
            var target = TargetAt(panel, position);
            using (var e = WithImGui(MouseDownEvent.GetPooled(position, button, clickCount, delta, modifiers), EventType.MouseDown, position, button, clickCount, delta, modifiers)) {
                e.target = target;
                EventDispatcher.Dispatch(e);
                // A press moves the focus to the nearest focusable element, unless a handler prevented it.
                if (!e.isDefaultPrevented && target.panel == panel) {
                    panel.focusController.FocusOnPointerDown(target);
                }
            }
            panel.Layout();
        }

        public static void MouseMove(HostPanel panel, Vector2 position, EventModifiers modifiers = EventModifiers.None)
        {
            Check(panel);
            UpdateHover(panel, position, modifiers);
            var delta = position - s_LastMousePosition;
            s_LastMousePosition = position;
            var type = s_PressedButtons != 0 ? EventType.MouseDrag : EventType.MouseMove;
            Send(WithImGui(MouseMoveEvent.GetPooled(position, 0, 0, delta, modifiers), type, position, 0, 0, delta, modifiers), TargetAt(panel, position));
            panel.Layout();
        }

        public static void MouseUp(HostPanel panel, Vector2 position, int button = 0, EventModifiers modifiers = EventModifiers.None)
        {
            Check(panel);
            UpdateHover(panel, position, modifiers);
            s_PressedButtons &= ~(1 << button);
            var delta = position - s_LastMousePosition;
            s_LastMousePosition = position;
            Send(WithImGui(MouseUpEvent.GetPooled(position, button, 1, delta, modifiers), EventType.MouseUp, position, button, 1, delta, modifiers), TargetAt(panel, position));
            panel.Layout();
        }

        /// <summary>A press at from, moves in equal steps, and a release at to.</summary>
        public static void Drag(HostPanel panel, Vector2 from, Vector2 to, int button = 0, EventModifiers modifiers = EventModifiers.None, int steps = 4)
        {
            MouseDown(panel, from, button, modifiers);
            steps = Math.Max(1, steps);
            for (int i = 1; i <= steps; ++i) {
                MouseMove(panel, from + (to - from) * ((float)i / steps), modifiers);
            }
            MouseUp(panel, to, button, modifiers);
        }

        public static void Wheel(HostPanel panel, Vector2 position, Vector2 delta, EventModifiers modifiers = EventModifiers.None)
        {
            Check(panel);
            UpdateHover(panel, position, modifiers);
            s_LastMousePosition = position;
            Send(WithImGui(WheelEvent.GetPooled(new Vector3(delta.x, delta.y, 0), position, modifiers), EventType.ScrollWheel, position, 0, 0, delta, modifiers), TargetAt(panel, position));
            panel.Layout();
        }

        /// <summary>A key press sent to the focused element, else the root.</summary>
        public static void KeyDown(HostPanel panel, KeyCode key, char character = '\0', EventModifiers modifiers = EventModifiers.None)
        {
            Check(panel);
            Send(WithImGui(KeyDownEvent.GetPooled(character, key, modifiers), EventType.KeyDown, s_LastMousePosition, modifiers: modifiers, character: character, keyCode: key), FocusedOrRoot(panel));
            panel.Layout();
        }

        /// <summary>Validates the command at the focused element (else the root) and executes it when a handler accepted it.</summary>
        public static bool Command(HostPanel panel, string commandName)
        {
            Check(panel);
            bool validated;
            using (var e = WithImGui(ValidateCommandEvent.GetPooled(commandName), EventType.ValidateCommand, s_LastMousePosition, commandName: commandName)) {
                e.target = FocusedOrRoot(panel);
                EventDispatcher.Dispatch(e);
                validated = e.isPropagationStopped;
            }
            if (validated) {
                Send(WithImGui(ExecuteCommandEvent.GetPooled(commandName), EventType.ExecuteCommand, s_LastMousePosition, commandName: commandName), FocusedOrRoot(panel));
            }
            panel.Layout();
            return validated;
        }

        /// <summary>A right click on the element (at its centre unless a point is given); the menu a contextual menu manipulator filled, or null.</summary>
        public static DropdownMenu ContextMenu(VisualElement element, Vector2? worldPosition = null)
        {
            var panel = PanelOf(element);
            var position = worldPosition ?? Center(element);
            s_LastMenu = null;
            MouseDown(panel, position, (int)MouseButton.RightMouse);
            MouseUp(panel, position, (int)MouseButton.RightMouse);
            return s_LastMenu;
        }

        /// <summary>Runs the enabled action of the menu with this name; false when it is missing, disabled or hidden.</summary>
        public static bool InvokeMenuItem(DropdownMenu menu, string path)
        {
            if (menu == null) { return false; }
            foreach (var item in menu.MenuItems()) {
                if (!(item is DropdownMenuAction action) || action.name != path) { continue; }
                action.UpdateActionStatus(action.eventInfo);
                var status = action.status;
                if ((status & DropdownMenuAction.Status.Normal) == 0 || (status & (DropdownMenuAction.Status.Disabled | DropdownMenuAction.Status.Hidden)) != 0) {
                    return false;
                }
                action.Execute();
                LayoutAll();
                return true;
            }
            return false;
        }

        public static Vector2 Center(VisualElement element)
        {
            if (element == null) { throw new ArgumentNullException(nameof(element)); }
            return element.worldBound.center;
        }

        private static HostPanel PanelOf(VisualElement element)
        {
            if (element == null) { throw new ArgumentNullException(nameof(element)); }
            var panel = element.panel as HostPanel;
            if (panel == null) { throw new InvalidOperationException("The element is not in a host panel"); }
            return panel;
        }

        private static VisualElement FocusedOrRoot(HostPanel panel)
        {
            return panel.focusController.focusedElement as VisualElement ?? panel.visualTree;
        }
    }
}
