// Stand-in for the Unity engine: callback registration, event dispatch (trickle down, target, bubble up) and focus.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        /// <summary>One registered callback.</summary>
        private class Registration
        {
            public Type EventType;
            public Delegate Callback;
            public TrickleDown Phase;
            public Action<EventBase> Invoke;
        }

        // Locked because some callers unregister from finalizers, which run on another thread.
        private readonly List<Registration> m_Callbacks = new List<Registration>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) { throw new ArgumentException("callback parameter is null"); }
            Add(typeof(TEventType), callback, useTrickleDown, e => callback((TEventType)e));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            Remove(typeof(TEventType), callback, useTrickleDown);
        }

        private void Add(Type eventType, Delegate callback, TrickleDown phase, Action<EventBase> invoke)
        {
            lock (m_Callbacks) {
                // A callback is registered once per event type and phase, as in the real toolkit.
                if (m_Callbacks.Exists(r => r.EventType == eventType && r.Phase == phase && Equals(r.Callback, callback))) {
                    return;
                }
                m_Callbacks.Add(new Registration { EventType = eventType, Callback = callback, Phase = phase, Invoke = invoke });
            }
        }

        private void Remove(Type eventType, Delegate callback, TrickleDown phase)
        {
            lock (m_Callbacks) {
                m_Callbacks.RemoveAll(r => r.EventType == eventType && r.Phase == phase && Equals(r.Callback, callback));
            }
        }

        /// <summary>Sends the event to this handler's panel, with this handler as target when none is set.</summary>
        public abstract void SendEvent(EventBase e);

        /// <summary>Runs the callbacks (or default actions) that belong to the event's current phase.</summary>
        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null) { return; }
            switch (evt.propagationPhase) {
                case PropagationPhase.TrickleDown:
                    Invoke(evt, TrickleDown.TrickleDown);
                    break;
                case PropagationPhase.AtTarget:
                    Invoke(evt, TrickleDown.TrickleDown);
                    Invoke(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.BubbleUp:
                    Invoke(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.DefaultActionAtTarget:
                    ExecuteDefaultActionAtTarget(evt);
                    break;
                case PropagationPhase.DefaultAction:
                    ExecuteDefaultAction(evt);
                    break;
            }
        }

        private void Invoke(EventBase evt, TrickleDown phase)
        {
            Registration[] callbacks;
            lock (m_Callbacks) {
                callbacks = m_Callbacks.ToArray();
            }
            var type = evt.GetType();
            for (int i = 0; i < callbacks.Length; ++i) {
                if (evt.isImmediatePropagationStopped) { return; }
                if (callbacks[i].EventType == type && callbacks[i].Phase == phase) {
                    callbacks[i].Invoke(evt);
                }
            }
        }

        protected virtual void ExecuteDefaultActionAtTarget(EventBase evt) { }
        protected virtual void ExecuteDefaultAction(EventBase evt) { }
    }

    /// <summary>Delivers an event along its propagation path.</summary>
    internal static class EventDispatcher
    {
        public static void Dispatch(EventBase evt)
        {
            var target = evt.target;
            if (target == null) { return; }

            // The path from the root down to the target's parent.
            var path = new List<VisualElement>();
            for (var e = (target as VisualElement)?.hierarchy.parent; e != null; e = e.hierarchy.parent) {
                path.Insert(0, e);
            }

            if (evt.tricklesDown) {
                for (int i = 0; i < path.Count && !evt.isPropagationStopped; ++i) {
                    Deliver(evt, path[i], PropagationPhase.TrickleDown);
                }
            }
            if (!evt.isPropagationStopped) {
                Deliver(evt, target, PropagationPhase.AtTarget);
            }
            if (!evt.isDefaultPrevented) {
                Deliver(evt, target, PropagationPhase.DefaultActionAtTarget);
            }
            if (evt.bubbles) {
                for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; --i) {
                    Deliver(evt, path[i], PropagationPhase.BubbleUp);
                }
            }
            if (!evt.isDefaultPrevented) {
                Deliver(evt, target, PropagationPhase.DefaultAction);
            }
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
        }

        private static void Deliver(EventBase evt, IEventHandler handler, PropagationPhase phase)
        {
            // Disabled elements do not receive pointer and keyboard events.
            if (evt.skipDisabledElements && handler is VisualElement element && !element.enabledInHierarchy) {
                return;
            }
            evt.currentTarget = handler;
            evt.propagationPhase = phase;
            handler.HandleEvent(evt);
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        protected Focusable()
        {
            focusable = true;
        }

        public abstract FocusController focusController { get; }
        public virtual bool focusable { get; set; }
        /// <summary>When true, focusing the element focuses its first focusable descendant instead.</summary>
        public bool delegatesFocus { get; set; }
        public virtual bool canGrabFocus { get { return focusable; } }

        public virtual void Focus()
        {
            var controller = focusController;
            if (controller == null) { return; }
            Focusable element = this;
            if (delegatesFocus && this is VisualElement ve) {
                element = FocusController.FirstFocusable(ve);
            }
            if (element != null && element.canGrabFocus) {
                controller.SwitchFocus(element);
            }
        }

        public virtual void Blur()
        {
            var controller = focusController;
            if (controller != null && controller.focusedElement == this) {
                controller.SwitchFocus(null);
            }
        }
    }

    public class FocusController
    {
        private readonly IPanel m_Panel;

        public FocusController(IPanel panel) { m_Panel = panel; }

        public Focusable focusedElement { get; private set; }

        /// <summary>Moves the focus, sending FocusOut to the old element and FocusIn to the new one.</summary>
        internal void SwitchFocus(Focusable newFocus)
        {
            var old = focusedElement;
            if (old == newFocus) { return; }
            if (old != null) {
                using (var e = FocusOutEvent.GetPooled(old)) { EventDispatcher.Dispatch(e); }
            }
            if (newFocus != null) {
                using (var e = FocusInEvent.GetPooled(newFocus)) { EventDispatcher.Dispatch(e); }
            }
            // Only FocusOut and FocusIn are sent here. After the focused element changes, Unity
            // also sends BlurEvent to the old element and FocusEvent to the new one, so callbacks
            // registered for those two events never run in this stub.
            focusedElement = newFocus;
        }

        /// <summary>The element itself or its first descendant that can take focus.</summary>
        internal static Focusable FirstFocusable(VisualElement element)
        {
            if (element.canGrabFocus && !element.delegatesFocus) { return element; }
            for (int i = 0; i < element.hierarchy.childCount; ++i) {
                var found = FirstFocusable(element.hierarchy[i]);
                if (found != null) { return found; }
            }
            return null;
        }

        /// <summary>Focus change caused by a press: the nearest focusable ancestor of the target, or nothing.</summary>
        internal void FocusOnPointerDown(VisualElement target)
        {
            for (var e = target; e != null; e = e.hierarchy.parent) {
                if (e.canGrabFocus) {
                    e.Focus();
                    return;
                }
            }
            SwitchFocus(null);
        }
    }
}
