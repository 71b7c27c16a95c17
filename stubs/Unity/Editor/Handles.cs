// Stand-in for the Unity editor: immediate-mode drawing, recorded for the host instead of rendered.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public sealed class Handles
    {
        private static readonly List<Vector3[]> s_PolyLines = new List<Vector3[]>();

        /// <summary>The poly lines drawn since the last host tick.</summary>
        public static IReadOnlyList<Vector3[]> PolyLines { get => s_PolyLines; }

        public static void DrawPolyLine(params Vector3[] points) { s_PolyLines.Add((Vector3[])points.Clone()); }

        internal static void ClearDrawn() { s_PolyLines.Clear(); }
    }
}
