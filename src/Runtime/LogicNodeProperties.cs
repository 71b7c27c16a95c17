using Opsive.Shared.Utility;
using System;
using System.Reflection;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime
{
    /// <summary>
    /// Editor data of a logic node: the node properties plus the fields that are watched within the node.
    /// </summary>
    [Serializable]
    public class LogicNodeProperties : NodeProperties
    {
        /// <summary>
        /// Per-node editor data kept for the graph editor.
        /// </summary>
        [Serializable]
        public struct NodeData
        {
        }

        /// <summary>
        /// A field that is shown within the node in the graph.
        /// </summary>
        [Serializable]
        public struct WatchedElement
        {
            [Tooltip("The index of the contained object that has the field (-1 for the node itself).")]
            public int ObjectIndex;
            [Tooltip("The full name of the type that declares the field.")]
            public string ObjectType;
            [Tooltip("The name of the field.")]
            public string FieldName;
            [Tooltip("The label of the field.")]
            public string DisplayName;
        }

        [Tooltip("The editor data of the node.")]
        [SerializeField] private NodeData m_Data;
        [Tooltip("The watched fields of the node.")]
        [SerializeField] private WatchedElement[] m_WatchedElements;

        public WatchedElement[] WatchedElements { get => m_WatchedElements; set => m_WatchedElements = value; }

        /// <summary>
        /// LogicNodeProperties constructor.
        /// </summary>
        /// <param name="guid">The unique identifier of the node.</param>
        /// <param name="position">The position of the node.</param>
        /// <param name="width">The width of the node.</param>
        /// <param name="data">The editor data of the node.</param>
        /// <param name="displayName">The name of the node.</param>
        /// <param name="watchedElements">The watched fields (can be null).</param>
        public LogicNodeProperties(Guid guid, Vector2 position, float width, NodeData data, string displayName, WatchedElement[] watchedElements) : base(guid, position)
        {
            Width = width;
            DisplayName = displayName ?? string.Empty;
            m_Data = data;
            m_WatchedElements = watchedElements;
        }

        /// <summary>
        /// Copies the properties for a pasted node: the copy gets a new GUID.
        /// </summary>
        /// <param name="other">The properties that should be copied.</param>
        public LogicNodeProperties(LogicNodeProperties other) : this(other, false) { }

        /// <summary>
        /// Copies the properties deeply, so that the copy shares no array with the original.
        /// </summary>
        /// <param name="other">The properties that should be copied.</param>
        /// <param name="keepGuid">Should the copy keep the GUID of the original (otherwise it gets a new one)?</param>
        public LogicNodeProperties(LogicNodeProperties other, bool keepGuid) : base(other, keepGuid)
        {
            m_Data = other.m_Data;
            m_WatchedElements = other.m_WatchedElements == null ? null : (WatchedElement[])other.m_WatchedElements.Clone();
        }

        /// <summary>
        /// Starts watching the field.
        /// </summary>
        /// <param name="obj">The object that has the field: the node or one of its contained objects.</param>
        /// <param name="index">The index of the contained object (-1 for the node itself).</param>
        /// <param name="field">The field that should be watched.</param>
        /// <param name="displayName">The label of the field. The field name is used when it is empty.</param>
        public void AddWatchedField(object obj, int index, FieldInfo field, string displayName)
        {
            if (IsFieldWatched(obj, index, field)) {
                return;
            }
            var watchedElement = new WatchedElement()
            {
                ObjectIndex = index,
                ObjectType = field.DeclaringType.FullName,
                FieldName = field.Name,
                DisplayName = string.IsNullOrEmpty(displayName) ? field.Name : displayName
            };
            var count = m_WatchedElements == null ? 0 : m_WatchedElements.Length;
            Array.Resize(ref m_WatchedElements, count + 1);
            m_WatchedElements[count] = watchedElement;
        }

        /// <summary>
        /// Stops watching the field.
        /// </summary>
        /// <param name="obj">The object that has the field: the node or one of its contained objects.</param>
        /// <param name="index">The index of the contained object (-1 for the node itself).</param>
        /// <param name="fieldName">The name of the field.</param>
        public void RemoveWatchedField(object obj, int index, string fieldName)
        {
            var elementIndex = IndexOf(obj, index, fieldName);
            if (elementIndex == -1) {
                return;
            }
            var watchedElements = new WatchedElement[m_WatchedElements.Length - 1];
            Array.Copy(m_WatchedElements, 0, watchedElements, 0, elementIndex);
            Array.Copy(m_WatchedElements, elementIndex + 1, watchedElements, elementIndex, watchedElements.Length - elementIndex);
            m_WatchedElements = watchedElements.Length == 0 ? null : watchedElements;
        }

        /// <summary>
        /// Is the field watched?
        /// </summary>
        /// <param name="obj">The object that has the field: the node or one of its contained objects.</param>
        /// <param name="index">The index of the contained object (-1 for the node itself).</param>
        /// <param name="field">The field.</param>
        /// <returns>True if the field is watched.</returns>
        public bool IsFieldWatched(object obj, int index, FieldInfo field)
        {
            return IndexOf(obj, index, field.Name) != -1;
        }

        /// <summary>
        /// Returns the index of the watched element of the field, or -1. An element matches when it has the same object
        /// index and field name, and its declaring type is the type of the object or one of its base types.
        /// </summary>
        private int IndexOf(object obj, int index, string fieldName)
        {
            if (m_WatchedElements == null || obj == null) {
                return -1;
            }
            var objectType = obj.GetType();
            for (int i = 0; i < m_WatchedElements.Length; ++i) {
                var watchedElement = m_WatchedElements[i];
                if (watchedElement.ObjectIndex != index || watchedElement.FieldName != fieldName) {
                    continue;
                }
                var declaringType = TypeUtility.GetType(watchedElement.ObjectType);
                if (declaringType != null ? declaringType.IsAssignableFrom(objectType) : watchedElement.ObjectType == objectType.FullName) {
                    return i;
                }
            }
            return -1;
        }
    }
}
