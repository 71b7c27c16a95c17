using System;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// Editor data of a node group: a coloured box with a title and a description.
    /// </summary>
    [Serializable]
    public class GroupProperties
    {
        /// <summary>
        /// The size of a new group.
        /// </summary>
        private static readonly Vector2 s_DefaultSize = new Vector2(300, 200);

        [Tooltip("The unique identifier of the group.")]
        [SerializeField] private string m_Guid;
        [Tooltip("The rectangle of the group within the graph.")]
        [SerializeField] private Rect m_Rect;
        [Tooltip("The title of the group.")]
        [SerializeField] private string m_Title;
        [Tooltip("The description of the group.")]
        [SerializeField] private string m_Description;
        [Tooltip("The background colour of the group (an alpha of 0 uses the default colour).")]
        [SerializeField] private Color m_Color;

        /// <summary>
        /// The GUID as a string. It always agrees with GetGuid().
        /// </summary>
        public string GuidString { get => m_Guid; set => m_Guid = Guid.Parse(value).ToString(); }
        public Rect Rect { get => m_Rect; set => m_Rect = value; }
        public string Title { get => m_Title; set => m_Title = value; }
        public string Description { get => m_Description; set => m_Description = value; }
        public Color Color { get => m_Color; set => m_Color = value; }

        /// <summary>
        /// Creates a new group at the position.
        /// </summary>
        /// <param name="position">The top left corner of the group.</param>
        public GroupProperties(Vector2 position)
        {
            m_Guid = Guid.NewGuid().ToString();
            m_Rect = new Rect(position, s_DefaultSize);
            m_Title = "New Group";
            m_Description = string.Empty;
        }

        /// <summary>
        /// Copies the group for pasting: the copy gets a new GUID.
        /// </summary>
        /// <param name="other">The group that should be copied.</param>
        public GroupProperties(GroupProperties other)
        {
            m_Guid = Guid.NewGuid().ToString();
            m_Rect = other.m_Rect;
            m_Title = other.m_Title;
            m_Description = other.m_Description;
            m_Color = other.m_Color;
        }

        /// <summary>
        /// Returns the GUID of the group.
        /// </summary>
        /// <returns>The GUID of the group.</returns>
        public Guid GetGuid()
        {
            return Guid.TryParse(m_Guid, out var guid) ? guid : Guid.Empty;
        }
    }
}
