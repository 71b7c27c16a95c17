// Stand-in for the Unity editor: immediate-mode drawing; headless, nothing is drawn.
using UnityEngine;

namespace UnityEditor
{
    public sealed class Handles
    {
        public static void DrawPolyLine(params Vector3[] points) { }
    }
}
