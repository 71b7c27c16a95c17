using System;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// Editor data of a node: its identity, position, size, name, comment and colour.
    /// </summary>
    [Serializable]
    public class NodeProperties
    {
        [Tooltip("The unique identifier of the node.")]
        [SerializeField] private string m_Guid;
        [Tooltip("The position of the top centre of the node.")]
        [SerializeField] private Vector2 m_Position;
        [Tooltip("The last laid-out width of the node.")]
        [SerializeField] private float m_Width;
        [Tooltip("The name given to the node.")]
        [SerializeField] private string m_DisplayName;
        [Tooltip("The comment of the node.")]
        [SerializeField] private string m_Comment;
        [Tooltip("The colour of the node (an alpha of 0 uses the default colour).")]
        [SerializeField] private Color m_Color;
        [Tooltip("Is the hierarchy below the node collapsed?")]
        [SerializeField] private bool m_Collapsed;

        /// <summary>
        /// The GUID as a string. It always agrees with GetGuid().
        /// </summary>
        public string GuidString { get => m_Guid; set => m_Guid = Guid.Parse(value).ToString(); }
        public Vector2 Position { get => m_Position; set => m_Position = value; }
        public float Width { get => m_Width; set => m_Width = value; }
        public string DisplayName { get => m_DisplayName; set => m_DisplayName = value; }
        public string Comment { get => m_Comment; set => m_Comment = value; }
        public Color Color { get => m_Color; set => m_Color = value; }
        public bool Collapsed { get => m_Collapsed; set => m_Collapsed = value; }

        /// <summary>
        /// NodeProperties constructor.
        /// </summary>
        /// <param name="guid">The unique identifier of the node.</param>
        /// <param name="position">The position of the node.</param>
        public NodeProperties(Guid guid, Vector2 position)
        {
            m_Guid = guid.ToString();
            m_Position = position;
            m_DisplayName = string.Empty;
            m_Comment = string.Empty;
        }

        /// <summary>
        /// Copies the properties for a pasted node: the copy gets a new GUID.
        /// </summary>
        /// <param name="other">The properties that should be copied.</param>
        public NodeProperties(NodeProperties other) : this(other, false) { }

        /// <summary>
        /// Copies the properties.
        /// </summary>
        /// <param name="other">The properties that should be copied.</param>
        /// <param name="keepGuid">Should the copy keep the GUID of the original (otherwise it gets a new one)?</param>
        protected NodeProperties(NodeProperties other, bool keepGuid)
        {
            m_Guid = keepGuid ? other.m_Guid : Guid.NewGuid().ToString();
            m_Position = other.m_Position;
            m_Width = other.m_Width;
            m_DisplayName = other.m_DisplayName;
            m_Comment = other.m_Comment;
            m_Color = other.m_Color;
            m_Collapsed = other.m_Collapsed;
        }

        /// <summary>
        /// Returns the GUID of the node.
        /// </summary>
        /// <returns>The GUID of the node.</returns>
        public Guid GetGuid()
        {
            return Guid.TryParse(m_Guid, out var guid) ? guid : Guid.Empty;
        }
    }
}
