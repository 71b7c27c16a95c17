// Replacement for part of the maker's shared library: allocation-free list helpers.
using System;
using System.Collections.Generic;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// List helpers that do not allocate.
    /// </summary>
    public static class ListUtility
    {
        /// <summary>
        /// Returns true if any element of the list satisfies the predicate.
        /// </summary>
        public static bool Any<T>(IList<T> list, Func<T, bool> predicate)
        {
            if (list == null) {
                return false;
            }
            for (int i = 0; i < list.Count; ++i) {
                if (predicate(list[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the item within the array, or -1.
        /// </summary>
        public static int IndexOf<T>(T[] array, T item)
        {
            if (array == null) {
                return -1;
            }
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < array.Length; ++i) {
                if (comparer.Equals(array[i], item)) {
                    return i;
                }
            }
            return -1;
        }
    }
}
