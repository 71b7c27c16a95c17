// Replacement for part of the maker's shared library: reflection helpers for serialized collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Reflection helpers used when serializing fields.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Returns the element type of an array or generic collection type; any other type is returned as it is.
        /// </summary>
        /// <param name="type">The field type.</param>
        /// <param name="searchInterfaces">Also look for an IList&lt;T&gt; implemented by a non-generic collection type?</param>
        /// <returns>The element type.</returns>
        public static Type GetElementType(Type type, bool searchInterfaces = true)
        {
            if (type == null) {
                return null;
            }
            if (type.IsArray) {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericArguments().Length == 1 && typeof(IEnumerable).IsAssignableFrom(type)) {
                return type.GetGenericArguments()[0];
            }
            if (searchInterfaces) {
                foreach (var implemented in type.GetInterfaces()) {
                    if (implemented.IsGenericType && implemented.GetGenericTypeDefinition() == typeof(IList<>)) {
                        return implemented.GetGenericArguments()[0];
                    }
                }
            }
            return type;
        }
    }
}
