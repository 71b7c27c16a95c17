// Stand-in for the Unity editor: a script asset (a .cs file of the project) and the class it declares.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityEditor
{
    public class MonoScript : TextAsset
    {
        private readonly string m_ClassName;
        private readonly string m_Namespace;

        internal MonoScript(string text, string className) : base(text)
        {
            m_ClassName = className;
            var match = Regex.Match(text, @"^\s*namespace\s+([\w.]+)", RegexOptions.Multiline);
            m_Namespace = match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The loaded class named after the file (the one in the file's namespace if several share the name), or null.</summary>
        public Type GetClass()
        {
            var types = EditorReflection.TypesNamed(m_ClassName);
            foreach (var type in types) {
                if (type.Namespace == m_Namespace) { return type; }
            }
            return types.Count > 0 ? types[0] : null;
        }
    }
}
