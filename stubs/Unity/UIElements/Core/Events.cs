// Stand-in for the Unity engine: UI toolkit events (base classes, mouse, keyboard, focus, command, panel, change, geometry, capture, menu).
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
    }

    public abstract class EventBase : IDisposable
    {
        protected EventBase() { Init(); }

        /// <summary>Resets the event to its fresh state.</summary>
        protected virtual void Init()
        {
            target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
            imguiEvent = null;
            originalMousePosition = HostInput.s_LastMousePosition;
        }

        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        /// <summary>The immediate-mode event behind this one; there is none in this host.</summary>
        public Event imguiEvent { get; internal set; }
        /// <summary>The mouse position when the event was made, in panel coordinates.</summary>
        public Vector2 originalMousePosition { get; protected set; }

        /// <summary>Does the event go down from the root to the target before reaching it?</summary>
        public virtual bool tricklesDown { get { return true; } }
        /// <summary>Does the event go back up from the target to the root?</summary>
        public virtual bool bubbles { get { return true; } }
        /// <summary>Is the event withheld from disabled elements?</summary>
        internal virtual bool skipDisabledElements { get { return false; } }

        public void StopPropagation() { isPropagationStopped = true; }
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        /// <summary>
        /// Sets the flag on every event, where Unity sets it only on events it marks cancellable.
        /// </summary>
        public void PreventDefault() { isDefaultPrevented = true; }

        /// <summary>
        /// Empty in this stub; Unity's Dispose returns the event to its pool.
        /// </summary>
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Makes a new event on each call, where Unity reuses one from a pool.
        /// </summary>
        public static T GetPooled() { return new T(); }

        /// <summary>A copy of the given event's common data (positions, modifiers) in a new event of this type.</summary>
        protected static T GetPooled(EventBase e)
        {
            var evt = new T();
            if (e != null) {
                evt.imguiEvent = e.imguiEvent;
                evt.originalMousePosition = e.originalMousePosition;
            }
            return evt;
        }
    }

    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int clickCount { get; }
        int button { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    /// <summary>The modifier-key flags shared by mouse and keyboard events.</summary>
    internal static class ModifierKeys
    {
        public static bool CommandIsActionKey { get { return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer; } }
        public static bool Has(EventModifiers m, EventModifiers flag) { return (m & flag) != 0; }
        public static bool Action(EventModifiers m) { return CommandIsActionKey ? Has(m, EventModifiers.Command) : Has(m, EventModifiers.Control); }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        protected override void Init()
        {
            base.Init();
            modifiers = EventModifiers.None;
            mousePosition = Vector2.zero;
            mouseDelta = Vector2.zero;
            clickCount = 0;
            button = 0;
        }

        public EventModifiers modifiers { get; protected set; }
        /// <summary>The pointer position in panel (world) coordinates.</summary>
        public Vector2 mousePosition { get; protected set; }
        /// <summary>The pointer position relative to the current target (or the target outside dispatch).</summary>
        public Vector2 localMousePosition {
            get {
                var element = (currentTarget ?? target) as VisualElement;
                return element != null ? element.WorldToLocal(mousePosition) : mousePosition;
            }
        }
        public Vector2 mouseDelta { get; protected set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public bool shiftKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Shift); } }
        public bool ctrlKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Control); } }
        public bool commandKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Command); } }
        public bool altKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Alt); } }
        public bool actionKey { get { return ModifierKeys.Action(modifiers); } }
        internal override bool skipDisabledElements { get { return true; } }

        /// <summary>A mouse event at a panel position, as the host delivers them.</summary>
        public static T GetPooled(Vector2 mousePosition, int button, int clickCount, Vector2 mouseDelta, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled();
            e.mousePosition = mousePosition;
            e.originalMousePosition = mousePosition;
            e.button = button;
            e.clickCount = clickCount;
            e.mouseDelta = mouseDelta;
            e.modifiers = modifiers;
            return e;
        }

        /// <summary>A new event carrying another mouse event's data.</summary>
        public static T GetPooled(IMouseEvent triggerEvent)
        {
            var e = GetPooled(triggerEvent as EventBase);
            if (triggerEvent != null) {
                e.mousePosition = triggerEvent.mousePosition;
                e.button = triggerEvent.button;
                e.clickCount = triggerEvent.clickCount;
                e.mouseDelta = triggerEvent.mouseDelta;
                e.modifiers = triggerEvent.modifiers;
            }
            return e;
        }
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }

    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        /// <summary>
        /// Unity's MouseEnterEvent trickles down but does not bubble; in this stub it does neither.
        /// </summary>
        public override bool tricklesDown { get { return false; } }
        public override bool bubbles { get { return false; } }
    }

    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        /// <summary>
        /// Unity trickles this event down without bubbling, as it does MouseEnterEvent; this stub
        /// does neither.
        /// </summary>
        public override bool tricklesDown { get { return false; } }
        public override bool bubbles { get { return false; } }
    }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        protected override void Init() { base.Init(); delta = Vector3.zero; }

        /// <summary>The scroll amount (y positive when scrolling down).</summary>
        public Vector3 delta { get; private set; }

        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled(mousePosition, 0, 0, Vector2.zero, modifiers);
            e.delta = delta;
            return e;
        }
    }

    public class ContextualMenuPopulateEvent : MouseEventBase<ContextualMenuPopulateEvent>
    {
        public DropdownMenu menu { get; private set; }

        public static ContextualMenuPopulateEvent GetPooled(EventBase triggerEvent, DropdownMenu menu, IEventHandler target)
        {
            var e = triggerEvent is IMouseEvent mouseEvent ? GetPooled(mouseEvent) : GetPooled(triggerEvent);
            e.menu = menu;
            e.target = target;
            return e;
        }
    }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        protected override void Init() { base.Init(); modifiers = EventModifiers.None; character = '\0'; keyCode = KeyCode.None; }

        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }
        public bool shiftKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Shift); } }
        public bool ctrlKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Control); } }
        public bool commandKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Command); } }
        public bool altKey { get { return ModifierKeys.Has(modifiers, EventModifiers.Alt); } }
        public bool actionKey { get { return ModifierKeys.Action(modifiers); } }
        internal override bool skipDisabledElements { get { return true; } }

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            var e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }
    }

    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        /// <summary>
        /// Unity's overload also takes the related element, the change direction and the focus
        /// controller; this stub's focus events carry only their target.
        /// </summary>
        public static T GetPooled(IEventHandler target)
        {
            var e = GetPooled();
            e.target = target;
            return e;
        }
    }

    public class FocusOutEvent : FocusEventBase<FocusOutEvent> { }
    public class FocusInEvent : FocusEventBase<FocusInEvent> { }

    public abstract class CommandEventBase<T> : EventBase<T> where T : CommandEventBase<T>, new()
    {
        protected override void Init() { base.Init(); commandName = null; }

        public string commandName { get; private set; }

        public static T GetPooled(string commandName)
        {
            var e = GetPooled();
            e.commandName = commandName;
            return e;
        }
    }

    public class ValidateCommandEvent : CommandEventBase<ValidateCommandEvent> { }
    public class ExecuteCommandEvent : CommandEventBase<ExecuteCommandEvent> { }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        public override bool tricklesDown { get { return false; } }
        public override bool bubbles { get { return false; } }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public override bool tricklesDown { get { return false; } }
        public override bool bubbles { get { return false; } }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public abstract class MouseCaptureEventBase<T> : EventBase<T> where T : MouseCaptureEventBase<T>, new()
    {
        /// <summary>
        /// Unity also gives capture events a related target and a pointer id; here only the target
        /// is set.
        /// </summary>
        public static T GetPooled(IEventHandler target)
        {
            var e = GetPooled();
            e.target = target;
            return e;
        }
    }

    public class MouseCaptureOutEvent : MouseCaptureEventBase<MouseCaptureOutEvent> { }
}
