// Stand-in for the Unity editor: editor GUI settings (the skin is chosen by the host).
namespace UnityEditor
{
    public sealed class EditorGUIUtility
    {
        /// <summary>True for the dark skin. The host sets it; the light skin by default.</summary>
        public static bool isProSkin { get; set; }
    }
}
