// Stand-in for the Unity engine: vector drawing (MeshGenerationContext, Painter2D); headless, nothing is drawn.
using System;

namespace UnityEngine.UIElements
{
    public enum FillRule { NonZero, OddEven }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement visualElement)
        {
            this.visualElement = visualElement;
            painter2D = new Painter2D();
        }

        public VisualElement visualElement { get; private set; }
        public Painter2D painter2D { get; private set; }
    }

    public class Painter2D : IDisposable
    {
        public Painter2D()
        {
            lineWidth = 1;
            strokeColor = Color.black;
            fillColor = Color.white;
            lineJoin = LineJoin.Miter;
            lineCap = LineCap.Butt;
        }

        public float lineWidth { get; set; }
        public Color strokeColor { get; set; }
        public Color fillColor { get; set; }
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }

        /// <summary>
        /// These path and draw calls are empty and record nothing, unlike Unity's Painter2D, which
        /// builds geometry from them.
        /// </summary>
        public void BeginPath() { }
        public void ClosePath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) { }
        public void Stroke() { }
        public void Fill(FillRule fillRule = FillRule.NonZero) { }

        public void Dispose() { }
    }
}
