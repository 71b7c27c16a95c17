// Stand-in for the Unity editor: finds the types of the loaded assemblies that build on this stand-in (for menu items, settings providers and custom editors).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEditor
{
    internal static class EditorReflection
    {
        private static readonly Dictionary<Assembly, Type[]> s_TypesByAssembly = new Dictionary<Assembly, Type[]>();

        /// <summary>Every type of the loaded assemblies that are this stand-in or reference it.</summary>
        public static IEnumerable<Type> Types()
        {
            var own = typeof(EditorReflection).Assembly;
            var ownName = own.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (!s_TypesByAssembly.TryGetValue(assembly, out var types)) {
                    types = Type.EmptyTypes;
                    if (assembly == own || (!assembly.IsDynamic && Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == ownName))) {
                        try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                    }
                    s_TypesByAssembly[assembly] = types;
                }
                foreach (var type in types) { yield return type; }
            }
        }

        private static int s_NamedAssemblyCount;
        private static Dictionary<string, List<Type>> s_TypesByName;

        /// <summary>The types with the simple name (nested types left out).</summary>
        public static List<Type> TypesNamed(string name)
        {
            var count = AppDomain.CurrentDomain.GetAssemblies().Length;
            if (s_TypesByName == null || count != s_NamedAssemblyCount) {
                s_NamedAssemblyCount = count;
                s_TypesByName = new Dictionary<string, List<Type>>();
                foreach (var type in Types()) {
                    if (type.IsNested) { continue; }
                    var simple = type.IsGenericTypeDefinition ? type.Name.Substring(0, type.Name.IndexOf('`')) : type.Name;
                    if (!s_TypesByName.TryGetValue(simple, out var list)) { s_TypesByName[simple] = list = new List<Type>(); }
                    list.Add(type);
                }
            }
            return s_TypesByName.TryGetValue(name, out var found) ? found : new List<Type>();
        }

        /// <summary>Every static method carrying the attribute, with the attribute.</summary>
        public static IEnumerable<KeyValuePair<MethodInfo, T>> StaticMethodsWith<T>() where T : Attribute
        {
            foreach (var type in Types()) {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    foreach (T attribute in method.GetCustomAttributes(typeof(T), false)) {
                        yield return new KeyValuePair<MethodInfo, T>(method, attribute);
                    }
                }
            }
        }
    }
}
