// Stand-in for the Unity editor: anchors the UnityEditor namespace.
namespace UnityEditor
{
    internal static class EditorNamespace { }
}
