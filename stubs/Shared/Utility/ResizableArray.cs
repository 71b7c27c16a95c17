// Replacement for part of the maker's shared library: a growable array that Unity can serialize.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// A growable array kept as a backing array plus a count, so that it can be serialized as a field.
    /// </summary>
    [Serializable]
    public class ResizableArray<T> : IEnumerable<T>
    {
        [SerializeField] private T[] m_Array = new T[4];
        [SerializeField] private int m_Count;

        public int Count => m_Count;

        public T this[int index]
        {
            get {
                if (index < 0 || index >= m_Count) { throw new ArgumentOutOfRangeException(nameof(index)); }
                return m_Array[index];
            }
            set {
                if (index < 0 || index >= m_Count) { throw new ArgumentOutOfRangeException(nameof(index)); }
                m_Array[index] = value;
            }
        }

        /// <summary>
        /// Appends the item.
        /// </summary>
        public void Add(T item)
        {
            if (m_Array == null || m_Count == m_Array.Length) {
                Array.Resize(ref m_Array, Math.Max(4, m_Count * 2));
            }
            m_Array[m_Count] = item;
            m_Count++;
        }

        /// <summary>
        /// Appends an item given as an object. It must be a T (or null).
        /// </summary>
        public void Add(object item)
        {
            Add((T)item);
        }

        /// <summary>
        /// Removes the first occurrence of the item. Nothing happens if it is absent or not a T.
        /// </summary>
        /// <returns>True if the item was removed.</returns>
        public bool Remove(object item)
        {
            if (item != null && !(item is T)) {
                return false;
            }
            for (int i = 0; i < m_Count; ++i) {
                if (Equals(m_Array[i], item)) {
                    Array.Copy(m_Array, i + 1, m_Array, i, m_Count - i - 1);
                    m_Count--;
                    m_Array[m_Count] = default;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes all of the elements.
        /// </summary>
        public void Clear()
        {
            if (m_Array != null) {
                Array.Clear(m_Array, 0, m_Array.Length);
            }
            m_Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Count; ++i) {
                yield return m_Array[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
