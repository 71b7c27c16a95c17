using System;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// The icon of a node type: an asset GUID or a path starting with "Assets".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NodeIcon : Attribute
    {
        private readonly string m_Icon;
        private readonly string m_DarkIcon;

        /// <summary>
        /// NodeIcon constructor.
        /// </summary>
        /// <param name="icon">The icon (used for the light skin, and for the dark skin when no dark icon is given).</param>
        /// <param name="darkIcon">The icon used for the dark skin.</param>
        public NodeIcon(string icon, string darkIcon = null)
        {
            m_Icon = icon;
            m_DarkIcon = darkIcon;
        }

        /// <summary>
        /// Returns the icon for the skin.
        /// </summary>
        /// <param name="darkSkin">Is the dark skin used?</param>
        /// <returns>The icon for the skin.</returns>
        public string GetIcon(bool darkSkin)
        {
            return darkSkin && !string.IsNullOrEmpty(m_DarkIcon) ? m_DarkIcon : m_Icon;
        }
    }

    /// <summary>
    /// The description shown when a node of the type is selected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NodeDescription : Attribute
    {
        private readonly string m_Description;

        public string Description => m_Description;

        /// <summary>
        /// NodeDescription constructor.
        /// </summary>
        /// <param name="description">The description of the node.</param>
        public NodeDescription(string description) { m_Description = description; }
    }

    /// <summary>
    /// More than one event node of the type may exist within a graph.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class AllowMultipleTypes : Attribute { }

    /// <summary>
    /// When a logic node of the type is added, an event node of the given type is added and attached to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class AutoAddEventNode : Attribute
    {
        private readonly Type m_EventNodeType;

        public Type EventNodeType => m_EventNodeType;

        /// <summary>
        /// AutoAddEventNode constructor.
        /// </summary>
        /// <param name="eventNodeType">The type of event node that should be added (an IEventNode).</param>
        public AutoAddEventNode(Type eventNodeType) { m_EventNodeType = eventNodeType; }
    }

    /// <summary>
    /// No connection can be made into a logic node of the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DisableIncomingConnections : Attribute { }

    /// <summary>
    /// Event nodes of the type are not drawn in the graph.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class HideEventNode : Attribute { }
}
