// Stand-in for the Unity engine: the element scheduler; items run on host ticks while their element is in a panel.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        /// <summary>The time of the previous run (or of scheduling), in ms.</summary>
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime { get { return now - start; } }
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal class VisualElementScheduler : IVisualElementScheduler
    {
        private readonly VisualElement m_Element;

        public VisualElementScheduler(VisualElement element) { m_Element = element; }

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new ScheduledItem(m_Element, timerUpdateEvent);
            item.Resume();
            return item;
        }

        public IVisualElementScheduledItem Execute(Action updateEvent)
        {
            return Execute(updateEvent != null ? (Action<TimerState>)(t => updateEvent()) : null);
        }
    }

    internal class ScheduledItem : IVisualElementScheduledItem
    {
        /// <summary>
        /// One static list holds the items of all elements. They run only when RunDue is called
        /// with the host's time, not through each panel's own scheduler as in Unity.
        /// </summary>
        private static readonly List<ScheduledItem> s_Active = new List<ScheduledItem>();

        private readonly Action<TimerState> m_Action;
        private long m_StartMs;
        private long m_DelayMs;
        private long m_IntervalMs;
        private long m_LastMs;
        private bool m_HasRun;
        private bool m_Once = true;
        private Func<bool> m_StopCondition;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
            m_StartMs = HostInput.TimeMs;
        }

        public VisualElement element { get; private set; }
        public bool isActive { get; private set; }

        public void Resume()
        {
            if (isActive) { return; }
            isActive = true;
            m_StartMs = HostInput.TimeMs;
            m_HasRun = false;
            s_Active.Add(this);
        }

        public void Pause()
        {
            if (!isActive) { return; }
            isActive = false;
            s_Active.Remove(this);
        }

        public void ExecuteLater(long delayMs)
        {
            Resume();
            m_DelayMs = delayMs;
            m_StartMs = HostInput.TimeMs;
        }

        public IVisualElementScheduledItem StartingIn(long delayMs) { m_DelayMs = delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { m_IntervalMs = intervalMs; m_Once = false; return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { m_StopCondition = stopCondition; m_Once = false; return this; }

        /// <summary>Runs every due item whose element is attached to a panel.</summary>
        internal static void RunDue(long now)
        {
            foreach (var item in s_Active.ToArray()) {
                if (!item.isActive || item.element.panel == null) { continue; }
                if (now < item.m_StartMs + item.m_DelayMs) { continue; }
                if (item.m_HasRun && now - item.m_LastMs < item.m_IntervalMs) { continue; }
                var state = new TimerState { start = item.m_HasRun ? item.m_LastMs : item.m_StartMs, now = now };
                item.m_LastMs = now;
                item.m_HasRun = true;
                if (item.m_Once) { item.Pause(); }
                item.m_Action?.Invoke(state);
                // A due item runs, then is removed once its stop condition holds.
                if (item.m_StopCondition != null && item.m_StopCondition()) { item.Pause(); }
            }
        }
    }
}
