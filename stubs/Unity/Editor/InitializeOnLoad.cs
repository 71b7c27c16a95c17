// Stand-in for the Unity editor: marks a class whose static constructor runs when the editor starts (the host runs them).
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute { }
}
