// Stand-in for the Unity engine: manipulators (activation filters, mouse manipulators, Clickable, the contextual menu manipulator).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        /// <summary>Setting the target moves the manipulator's callbacks from the old target to the new one.</summary>
        public VisualElement target
        {
            get { return m_Target; }
            set {
                if (m_Target != null) { UnregisterCallbacksFromTarget(); }
                m_Target = value;
                if (m_Target != null) { RegisterCallbacksOnTarget(); }
            }
        }
    }

    public struct ManipulatorActivationFilter : IEquatable<ManipulatorActivationFilter>
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        /// <summary>True when the event's button, modifiers (exactly) and click count fit this filter.</summary>
        public bool Matches(IMouseEvent e)
        {
            if (e == null) { return false; }
            var clickOk = clickCount == 0 || e.clickCount >= clickCount;
            return button == (MouseButton)e.button && HasModifiers(e) && clickOk;
        }

        private bool HasModifiers(IMouseEvent e)
        {
            return Same(EventModifiers.Alt, e.altKey) && Same(EventModifiers.Shift, e.shiftKey) &&
                   Same(EventModifiers.Control, e.ctrlKey) && Same(EventModifiers.Command, e.commandKey);
        }

        private bool Same(EventModifiers flag, bool pressed) { return ((modifiers & flag) != 0) == pressed; }

        public bool Equals(ManipulatorActivationFilter other) { return button == other.button && modifiers == other.modifiers && clickCount == other.clickCount; }
        public override bool Equals(object obj) { return obj is ManipulatorActivationFilter f && Equals(f); }
        public override int GetHashCode() { return (int)button ^ ((int)modifiers << 4) ^ (clickCount << 12); }
    }

    public abstract class MouseManipulator : Manipulator
    {
        private ManipulatorActivationFilter m_CurrentActivator;

        protected MouseManipulator()
        {
            activators = new List<ManipulatorActivationFilter>();
        }

        public List<ManipulatorActivationFilter> activators { get; private set; }

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (var activator in activators) {
                if (activator.Matches(e)) {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e)
        {
            if (e == null) { return false; }
            return (MouseButton)e.button == m_CurrentActivator.button;
        }
    }

    /// <summary>
    /// Empty in this stub. Unity's PointerManipulator adds pointer-event overloads of
    /// CanStartManipulation and CanStopManipulation.
    /// </summary>
    public abstract class PointerManipulator : MouseManipulator { }

    /// <summary>
    /// Listens only to mouse events and never repeats while the button is held. Unity's Clickable
    /// also has a constructor taking a delay and an interval, which repeats the action while
    /// pressed, and one taking a handler that receives the event.
    /// </summary>
    public class Clickable : PointerManipulator
    {
        protected bool active;

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        public event Action clicked;

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOut);
        }

        protected void OnMouseDown(MouseDownEvent evt)
        {
            if (!CanStartManipulation(evt)) { return; }
            active = true;
            target.CaptureMouse();
            evt.StopImmediatePropagation();
        }

        protected void OnMouseMove(MouseMoveEvent evt)
        {
            if (!active) { return; }
            evt.StopPropagation();
        }

        /// <summary>A release of the pressed button over the target is a click.</summary>
        protected void OnMouseUp(MouseUpEvent evt)
        {
            if (!active || !CanStopManipulation(evt)) { return; }
            active = false;
            target.ReleaseMouse();
            if (target.ContainsPoint(evt.localMousePosition)) {
                clicked?.Invoke();
            }
            evt.StopPropagation();
        }

        private void OnMouseCaptureOut(MouseCaptureOutEvent evt)
        {
            active = false;
        }
    }

    /// <summary>Opens a contextual menu when the right button is released over the target.</summary>
    public class ContextualMenuManipulator : PointerManipulator
    {
        private readonly Action<ContextualMenuPopulateEvent> m_MenuBuilder;

        public ContextualMenuManipulator(Action<ContextualMenuPopulateEvent> menuBuilder)
        {
            m_MenuBuilder = menuBuilder;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse });
        }

        /// <summary>
        /// Responds only to a right-button mouse-up on every platform. Unity's manipulator opens
        /// the menu on mouse-down on macOS and also answers the keyboard menu key.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<ContextualMenuPopulateEvent>(OnContextualMenuEvent);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<ContextualMenuPopulateEvent>(OnContextualMenuEvent);
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if (!CanStartManipulation(evt)) { return; }
            DisplayMenu(evt, target);
            evt.StopPropagation();
            evt.PreventDefault();
        }

        /// <summary>Sends a populate event with a fresh menu to the target, then keeps the menu for the host to show.</summary>
        internal static void DisplayMenu(EventBase triggerEvent, VisualElement target)
        {
            var menu = new DropdownMenu();
            using (var populate = ContextualMenuPopulateEvent.GetPooled(triggerEvent, menu, target)) {
                target.SendEvent(populate);
                menu.PrepareForDisplay(populate);
            }
            // The menu is kept for the host and not shown. Unity hands it to the panel's
            // contextual menu manager.
            HostInput.s_LastMenu = menu;
        }

        private void OnContextualMenuEvent(ContextualMenuPopulateEvent evt)
        {
            m_MenuBuilder?.Invoke(evt);
        }
    }
}
