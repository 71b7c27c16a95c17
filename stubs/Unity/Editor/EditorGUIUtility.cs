// Stand-in for the Unity editor: editor GUI settings (the light skin).
namespace UnityEditor
{
    public sealed class EditorGUIUtility
    {
        /// <summary>True for the dark skin; false here, as the stand-in uses the light skin.</summary>
        public static bool isProSkin { get; set; }
    }
}
