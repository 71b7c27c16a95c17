// Stand-in for the Unity editor: helpers that grow and shrink arrays passed by reference.
using System;

namespace UnityEditor
{
    /// <summary>
    /// Swaps in a resized array copy; Remove drops every equal element, where Unity drops only the
    /// first.
    /// </summary>
    public sealed class ArrayUtility
    {
        public static void Add<T>(ref T[] array, T item)
        {
            var length = array == null ? 0 : array.Length;
            var result = new T[length + 1];
            if (length > 0) { Array.Copy(array, result, length); }
            result[length] = item;
            array = result;
        }

        public static void RemoveAt<T>(ref T[] array, int index)
        {
            if (array == null || index < 0 || index >= array.Length) { throw new ArgumentOutOfRangeException(nameof(index)); }
            var result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            array = result;
        }

        /// <summary>Removes every element equal to the item.</summary>
        public static void Remove<T>(ref T[] array, T item)
        {
            if (array == null) { return; }
            array = Array.FindAll(array, e => !Equals(e, item));
        }
    }
}
