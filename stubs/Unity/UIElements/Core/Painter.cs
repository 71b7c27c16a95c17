// Stand-in for the Unity engine: vector drawing (MeshGenerationContext, Painter2D) that records what is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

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

    /// <summary>Records paths and the stroke/fill calls made on them, as text ("Stroke M(0,0) L(10,0)").</summary>
    public class Painter2D : IDisposable
    {
        private readonly List<string> m_Path = new List<string>();
        private readonly List<string> m_Commands = new List<string>();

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

        /// <summary>Every stroke and fill made so far, with its path.</summary>
        public IReadOnlyList<string> recordedCommands { get { return m_Commands; } }

        private static string P(Vector2 p) { return string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##})", p.x, p.y); }

        public void BeginPath() { m_Path.Clear(); }
        public void ClosePath() { m_Path.Add("Z"); }
        public void MoveTo(Vector2 pos) { m_Path.Add("M" + P(pos)); }
        public void LineTo(Vector2 pos) { m_Path.Add("L" + P(pos)); }
        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) { m_Path.Add("C" + P(p1) + P(p2) + P(p3)); }

        public void Stroke()
        {
            m_Commands.Add(string.Format(CultureInfo.InvariantCulture, "Stroke {0} width {1} {2}", string.Join(" ", m_Path), lineWidth, strokeColor));
        }

        public void Fill(FillRule fillRule = FillRule.NonZero)
        {
            m_Commands.Add(string.Format(CultureInfo.InvariantCulture, "Fill {0} {1}", string.Join(" ", m_Path), fillColor));
        }

        public void Dispose() { }
    }
}
