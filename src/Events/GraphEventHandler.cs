namespace Opsive.GraphDesigner.Editor.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides hooks which can be used when specific events happen within GraphDesigner.
    /// </summary>
    public static class GraphEventHandler
    {
        /// <summary>
        /// Keyed only by event type, so the first registration for a type fixes its handler
        /// signature. Every later register, invoke or unregister call for that type must use the
        /// same type arguments, or the cast returns null and the next member access throws. Entries
        /// are never removed, so the fixed signature lasts as long as this static map does.
        /// </summary>
        private static Dictionary<GraphEventType, InvokableActionBase> s_EventActionMap = new Dictionary<GraphEventType, InvokableActionBase>();

        /// <summary>
        /// Registers an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be registered.</param>
        /// <param name="action">The action that should be invoked.</param>
        public static void RegisterEvent(GraphEventType eventType, Action action)
        {
            InvokableActionBase invokableAction;
            // A missing entry is created here and nowhere else. Invoke and UnregisterEvent return
            // early for a type that was never registered.
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction)) {
                invokableAction = new InvokableAction();
                s_EventActionMap.Add(eventType, invokableAction);
            }
            // If the type was first registered with a different arity or different type arguments,
            // this cast yields null.
            var castedAction = invokableAction as InvokableAction;
            // Adding the same handler twice makes it run twice per invoke. Handlers run in the
            // order they were added.
            castedAction.Action += action;
        }

        /// <summary>
        /// Registers an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be registered.</param>
        /// <param name="action">The action that should be invoked.</param>
        public static void RegisterEvent<T1>(GraphEventType eventType, Action<T1> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                // The type arguments given on this first registration become the only ones usable
                // for this event type.
                invokableAction = new InvokableAction<T1>();
                s_EventActionMap.Add(eventType, invokableAction);
            }
            var castedAction = invokableAction as InvokableAction<T1>;
            castedAction.Action += action;
        }

        /// <summary>
        /// Registers an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be registered.</param>
        /// <param name="action">The action that should be invoked.</param>
        public static void RegisterEvent<T1, T2>(GraphEventType eventType, Action<T1, T2> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                invokableAction = new InvokableAction<T1, T2>();
                s_EventActionMap.Add(eventType, invokableAction);
            }
            var castedAction = invokableAction as InvokableAction<T1, T2>;
            castedAction.Action += action;
        }

        /// <summary>
        /// Registers an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be registered.</param>
        /// <param name="action">The action that should be invoked.</param>
        public static void RegisterEvent<T1,T2,T3>(GraphEventType eventType, Action<T1,T2,T3> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                invokableAction = new InvokableAction<T1, T2, T3>();
                s_EventActionMap.Add(eventType, invokableAction);
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3>;
            castedAction.Action += action;
        }

        /// <summary>
        /// Registers an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be registered.</param>
        /// <param name="action">The action that should be invoked.</param>
        public static void RegisterEvent<T1, T2, T3, T4>(GraphEventType eventType, Action<T1, T2, T3, T4> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                invokableAction = new InvokableAction<T1, T2, T3, T4>();
                s_EventActionMap.Add(eventType, invokableAction);
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3, T4>;
            castedAction.Action += action;
        }

        /// <summary>
        /// Invokes the hook event.
        /// </summary>
        /// <param name="eventType">The type of event to invoke.</param>
        public static void Invoke(GraphEventType eventType)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            // Needs an entry created by the parameterless RegisterEvent. An entry created by a
            // generic overload makes this null.
            var castedAction = invokableAction as InvokableAction;
            // The delegate is null both before any handler is added and after the last one is
            // removed. Calling a null delegate would throw, so invoking with no listeners does
            // nothing.
            if (castedAction.Action == null)
            {
                return;
            }
            // Handlers run synchronously on the caller's thread. An exception from one handler
            // stops the handlers after it and propagates to the caller.
            castedAction.Action();
        }

        /// <summary>
        /// Invokes the hook event.
        /// </summary>
        /// <param name="eventType">The type of event to invoke.</param>
        public static void Invoke<T1>(GraphEventType eventType, T1 arg1)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            // T1 must match the registered type exactly. For example, a handler registered with
            // object cannot be reached by invoking with string, because the cast then fails.
            var castedAction = invokableAction as InvokableAction<T1>;
            // The delegate is null when no handlers are attached, including after all were
            // unregistered.
            if (castedAction.Action == null)
            {
                return;
            }
            castedAction.Action(arg1);
        }

        /// <summary>
        /// Invokes the hook event.
        /// </summary>
        /// <param name="eventType">The type of event to invoke.</param>
        public static void Invoke<T1, T2>(GraphEventType eventType, T1 arg1, T2 arg2)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2>;
            // The delegate is null when no handlers are attached, including after all were
            // unregistered.
            if (castedAction.Action == null)
            {
                return;
            }
            castedAction.Action(arg1, arg2);
        }

        /// <summary>
        /// Invokes the hook event.
        /// </summary>
        /// <param name="eventType">The type of event to invoke.</param>
        public static void Invoke<T1, T2, T3>(GraphEventType eventType, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3>;
            // The delegate is null when no handlers are attached, including after all were
            // unregistered.
            if (castedAction.Action == null)
            {
                return;
            }
            castedAction.Action(arg1, arg2, arg3);
        }

        /// <summary>
        /// Invokes the hook event.
        /// </summary>
        /// <param name="eventType">The type of event to invoke.</param>
        public static void Invoke<T1, T2, T3, T4>(GraphEventType eventType, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3, T4>;
            // The delegate is null when no handlers are attached, including after all were
            // unregistered.
            if (castedAction.Action == null)
            {
                return;
            }
            castedAction.Action(arg1, arg2, arg3, arg4);
        }

        /// <summary>
        /// Unregisters an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be unregistered.</param>
        /// <param name="action">The action that should be removed.</param>
        public static void UnregisterEvent(GraphEventType eventType, Action action)
        {
            InvokableActionBase invokableAction;
            // Unregistering from a type that was never registered does nothing.
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction)) {
                return;
            }
            var castedAction = invokableAction as InvokableAction;
            // Removing a handler that is not attached does nothing. If the handler was added
            // twice, one call removes only its last occurrence. Removing the last handler sets the
            // delegate to null but leaves the map entry in place.
            castedAction.Action -= action;
        }

        /// <summary>
        /// Unregisters an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be unregistered.</param>
        /// <param name="action">The action that should be removed.</param>
        public static void UnregisterEvent<T1>(GraphEventType eventType, Action<T1> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1>;
            // Removing a handler that is not attached does nothing. If the handler was added
            // twice, one call removes only its last occurrence.
            castedAction.Action -= action;
        }

        /// <summary>
        /// Unregisters an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be unregistered.</param>
        /// <param name="action">The action that should be removed.</param>
        public static void UnregisterEvent<T1, T2>(GraphEventType eventType, Action<T1, T2> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2>;
            castedAction.Action -= action;
        }

        /// <summary>
        /// Unregisters an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be unregistered.</param>
        /// <param name="action">The action that should be removed.</param>
        public static void UnregisterEvent<T1, T2, T3>(GraphEventType eventType, Action<T1, T2, T3> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3>;
            castedAction.Action -= action;
        }

        /// <summary>
        /// Unregisters an event type.
        /// </summary>
        /// <param name="eventType">The hook type that should be unregistered.</param>
        /// <param name="action">The action that should be removed.</param>
        public static void UnregisterEvent<T1, T2, T3, T4>(GraphEventType eventType, Action<T1, T2, T3, T4> action)
        {
            InvokableActionBase invokableAction;
            if (!s_EventActionMap.TryGetValue(eventType, out invokableAction))
            {
                return;
            }
            var castedAction = invokableAction as InvokableAction<T1, T2, T3, T4>;
            castedAction.Action -= action;
        }

        /// <summary>
        /// Non-generic base so that holders of different arities can share one dictionary. Each
        /// method recovers the concrete holder by casting.
        /// </summary>
        internal abstract class InvokableActionBase
        {
            protected InvokableActionBase() { }
        }

        internal class InvokableAction : InvokableActionBase
        {
            /// <summary>
            /// Field-like event exposed through a property so the handler class can combine
            /// delegates with += and -= and read the delegate to check for null before calling it.
            /// </summary>
            event Action m_Action;

            public Action Action { get => m_Action;  set => m_Action = value; }
        }
        /// <summary>
        /// One holder per arity. The type arguments are part of the holder's type, and this is why
        /// calls must match the first registration exactly.
        /// </summary>
        internal class InvokableAction<T1> : InvokableActionBase
        {
            event Action<T1> m_Action;

            public Action<T1> Action { get => m_Action; set => m_Action = value; }
        }
        internal class InvokableAction<T1, T2> : InvokableActionBase
        {
            event Action<T1, T2> m_Action;

            public Action<T1, T2> Action { get => m_Action; set => m_Action = value; }
        }
        internal class InvokableAction<T1, T2, T3> : InvokableActionBase
        {
            event Action<T1, T2, T3> m_Action;

            public Action<T1, T2, T3> Action { get => m_Action; set => m_Action = value; }
        }
        internal class InvokableAction<T1, T2, T3, T4> : InvokableActionBase
        {
            event Action<T1, T2, T3, T4> m_Action;

            public Action<T1, T2, T3, T4> Action { get => m_Action; set => m_Action = value; }
        }
    }
}
