// Replacement for part of the maker's shared library: the cache of the types in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Lists the types of the loaded assemblies (used to build the control registries).
    /// </summary>
    public static class UnitOptions
    {
        private static Type[] s_Types;
        private static int s_AssemblyCount;

        /// <summary>
        /// Returns every type of every loaded assembly. The list is rebuilt when assemblies have been loaded since.
        /// </summary>
        public static Type[] GetAllEditorTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types != null && assemblies.Length == s_AssemblyCount) {
                return s_Types;
            }
            var types = new List<Type>();
            for (int i = 0; i < assemblies.Length; ++i) {
                if (assemblies[i].IsDynamic) {
                    continue;
                }
                Type[] assemblyTypes;
                try {
                    assemblyTypes = assemblies[i].GetTypes();
                } catch (ReflectionTypeLoadException e) {
                    assemblyTypes = e.Types;
                }
                for (int j = 0; j < assemblyTypes.Length; ++j) {
                    if (assemblyTypes[j] != null) {
                        types.Add(assemblyTypes[j]);
                    }
                }
            }
            s_AssemblyCount = assemblies.Length;
            s_Types = types.ToArray();
            return s_Types;
        }
    }
}
