// Stand-in for the Unity engine: the menu model filled by contextual menu callbacks (actions, separators, statuses).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class DropdownMenuEventInfo
    {
        public DropdownMenuEventInfo(EventBase e)
        {
            if (e is IMouseEvent mouseEvent) {
                mousePosition = mouseEvent.mousePosition;
                localMousePosition = mouseEvent.localMousePosition;
                modifiers = mouseEvent.modifiers;
            } else if (e != null) {
                // For an event that is not a mouse event, this stub takes both positions from the
                // event's original mouse position. Unity leaves them at zero for keyboard events.
                mousePosition = e.originalMousePosition;
                localMousePosition = e.target is VisualElement element ? element.WorldToLocal(mousePosition) : mousePosition;
            }
            if (e is KeyDownEvent keyEvent) {
                character = keyEvent.character;
                keyCode = keyEvent.keyCode;
                modifiers = keyEvent.modifiers;
            }
        }

        public EventModifiers modifiers { get; private set; }
        public Vector2 mousePosition { get; private set; }
        public Vector2 localMousePosition { get; private set; }
        public char character { get; private set; }
        public KeyCode keyCode { get; private set; }
    }

    public abstract class DropdownMenuItem { }

    public class DropdownMenuSeparator : DropdownMenuItem
    {
        public DropdownMenuSeparator(string subMenuPath) { this.subMenuPath = subMenuPath; }

        public string subMenuPath { get; private set; }
    }

    public class DropdownMenuAction : DropdownMenuItem
    {
        [Flags]
        public enum Status
        {
            None = 0,
            Normal = 1,
            Disabled = 2,
            Checked = 4,
            Hidden = 8
        }

        private readonly Action<DropdownMenuAction> m_ActionCallback;
        private readonly Func<DropdownMenuAction, Status> m_ActionStatusCallback;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData = null)
        {
            name = actionName;
            m_ActionCallback = actionCallback;
            m_ActionStatusCallback = actionStatusCallback;
            this.userData = userData;
        }

        public string name { get; private set; }
        public Status status { get; private set; }
        public DropdownMenuEventInfo eventInfo { get; private set; }
        public object userData { get; private set; }

        public static Status AlwaysEnabled(DropdownMenuAction a) { return Status.Normal; }

        public void UpdateActionStatus(DropdownMenuEventInfo eventInfo)
        {
            this.eventInfo = eventInfo;
            status = m_ActionStatusCallback != null ? m_ActionStatusCallback(this) : Status.Hidden;
        }

        public void Execute()
        {
            m_ActionCallback?.Invoke(this);
        }
    }

    public class DropdownMenu
    {
        private readonly List<DropdownMenuItem> m_Items = new List<DropdownMenuItem>();

        public List<DropdownMenuItem> MenuItems() { return m_Items; }

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            m_Items.Add(new DropdownMenuAction(actionName, action, actionStatusCallback, userData));
        }

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            AppendAction(actionName, action, a => status);
        }

        public void AppendSeparator(string subMenuPath = null)
        {
            if (m_Items.Count > 0 && !(m_Items[m_Items.Count - 1] is DropdownMenuSeparator)) {
                m_Items.Add(new DropdownMenuSeparator(subMenuPath ?? string.Empty));
            }
        }

        /// <summary>Computes every action's status for the event that opened the menu and drops stray separators.</summary>
        public void PrepareForDisplay(EventBase e)
        {
            var eventInfo = e != null ? new DropdownMenuEventInfo(e) : null;
            foreach (var item in m_Items) {
                if (item is DropdownMenuAction action) {
                    action.UpdateActionStatus(eventInfo);
                }
            }
            // Unity drops only a trailing separator. This loop also removes a leading separator
            // and any separator that follows another, for example in a list changed through
            // MenuItems().
            for (int i = m_Items.Count - 1; i >= 0; --i) {
                if (!(m_Items[i] is DropdownMenuSeparator)) { continue; }
                if (i == 0 || i == m_Items.Count - 1 || m_Items[i - 1] is DropdownMenuSeparator) {
                    m_Items.RemoveAt(i);
                }
            }
        }
    }
}
