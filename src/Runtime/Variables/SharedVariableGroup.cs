using System;
using System.Collections.Generic;
using UnityEngine;

namespace Opsive.GraphDesigner.Runtime.Variables
{
    /// <summary>
    /// A named group of variables of one container. Membership is by variable name. Two groups are equal when they have
    /// the same name, order and members, so that a graph's copy of a subgraph group matches the original.
    /// </summary>
    [Serializable]
    public class SharedVariableGroup
    {
        [Tooltip("The name of the group.")]
        [SerializeField] private string m_Name;
        [Tooltip("The position of the group within the list of variables and groups.")]
        [SerializeField] private int m_Order;
        [Tooltip("The names of the member variables, in display order.")]
        [SerializeField] private List<string> m_Members;

        public string Name { get => m_Name; set => m_Name = value; }
        public int Order { get => m_Order; set => m_Order = value; }
        public List<string> Members { get => m_Members; set => m_Members = value; }

        /// <summary>
        /// Adds the variable to the group at the index (clamped to the member range).
        /// </summary>
        /// <param name="index">The position of the variable within the group.</param>
        /// <param name="sharedVariable">The variable that should be added.</param>
        public void Insert(int index, SharedVariable sharedVariable)
        {
            if (m_Members == null) {
                m_Members = new List<string>();
            }
            m_Members.Insert(Math.Clamp(index, 0, m_Members.Count), sharedVariable.Name);
        }

        /// <summary>
        /// Removes the variable from the group.
        /// </summary>
        /// <param name="sharedVariable">The variable that should be removed.</param>
        public void Remove(SharedVariable sharedVariable)
        {
            m_Members?.Remove(sharedVariable.Name);
        }

        /// <summary>
        /// Follows the rename of a member variable.
        /// </summary>
        /// <param name="oldName">The previous name of the variable.</param>
        /// <param name="newName">The new name of the variable.</param>
        public void UpdateVariableName(string oldName, string newName)
        {
            if (m_Members == null) {
                return;
            }
            var index = m_Members.IndexOf(oldName);
            if (index != -1) {
                m_Members[index] = newName;
            }
        }

        /// <summary>
        /// Are the groups equal (same name, order and members)?
        /// </summary>
        public static bool operator ==(SharedVariableGroup a, SharedVariableGroup b)
        {
            if (ReferenceEquals(a, b)) {
                return true;
            }
            if (a is null || b is null || a.m_Name != b.m_Name || a.m_Order != b.m_Order) {
                return false;
            }
            var countA = a.m_Members == null ? 0 : a.m_Members.Count;
            var countB = b.m_Members == null ? 0 : b.m_Members.Count;
            if (countA != countB) {
                return false;
            }
            for (int i = 0; i < countA; ++i) {
                if (a.m_Members[i] != b.m_Members[i]) {
                    return false;
                }
            }
            return true;
        }

        public static bool operator !=(SharedVariableGroup a, SharedVariableGroup b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is SharedVariableGroup group && this == group; }

        public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
    }
}
