// Stand-in for the Unity engine: the immediate-mode GUI types (Event, GUI, GUIContent, GUIUtility, GL); nothing is rendered, draws are recorded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14
    }

    /// <summary>An input event; the host's input sets Event.current.</summary>
    public sealed class Event
    {
        /// <summary>The event being processed (a blank layout event until the host's input sets one).</summary>
        public static Event current { get; set; } = new Event { type = EventType.Layout };

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }
        public char character { get; set; }
        public KeyCode keyCode { get; set; }
        public string commandName { get; set; }

        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;

        /// <summary>Marks the event used, so that others ignore it.</summary>
        public void Use() { type = EventType.Used; }

        public override string ToString() { return "Event:" + type + " " + mousePosition + " " + keyCode + " " + modifiers; }
    }

    /// <summary>Text, image and tooltip of a GUI item.</summary>
    public class GUIContent
    {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; } = string.Empty;

        public GUIContent(string text) { this.text = text; }

        public override string ToString() { return text; }
    }

    public class GUI
    {
        /// <summary>A texture drawn by GUI.DrawTexture: where and what.</summary>
        public struct DrawnTexture
        {
            public Rect Position;
            public Texture Image;
        }

        private const int c_MaxDrawn = 10000;

        /// <summary>The textures drawn since the host last cleared the list (the latest ones when it grows long).</summary>
        public static readonly List<DrawnTexture> HostDrawnTextures = new List<DrawnTexture>();

        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null) { throw new ArgumentNullException(nameof(image), "Texture is null"); }
            HostDrawnTextures.Add(new DrawnTexture { Position = position, Image = image });
            if (HostDrawnTextures.Count > c_MaxDrawn) { HostDrawnTextures.RemoveAt(0); }
        }
    }

    public class GUIUtility
    {
        /// <summary>The GUI origin is the screen origin here.</summary>
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint; }

        /// <summary>Rounds a value to the nearest device pixel (one per GUI point here); internal as in the engine, callers find it by reflection.</summary>
        internal static float RoundToPixelGrid(float v)
        {
            const float offset = 0.48f;
            return Mathf.Floor(v + offset);
        }
    }

    /// <summary>Low-level drawing: nothing is rendered; every primitive between Begin and End is recorded in HostDrawn.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        /// <summary>A recorded draw: the mode, and each vertex with its colour.</summary>
        public class Primitive
        {
            public int Mode;
            public readonly List<Vector3> Vertices = new List<Vector3>();
            public readonly List<Color> Colors = new List<Color>();
        }

        private const int c_MaxDrawn = 100000;

        /// <summary>The primitives drawn since the host last cleared the list (the latest ones when it grows long).</summary>
        public static readonly List<Primitive> HostDrawn = new List<Primitive>();

        private static Primitive s_Current;
        private static Color s_Color = UnityEngine.Color.white;

        public static void Begin(int mode)
        {
            if (s_Current != null) { throw new InvalidOperationException("GL.Begin called before GL.End of the previous primitive."); }
            s_Current = new Primitive { Mode = mode };
        }

        public static void Color(Color c) { s_Color = c; }

        public static void Vertex(Vector3 v)
        {
            if (s_Current == null) { throw new InvalidOperationException("GL.Vertex called outside GL.Begin/GL.End."); }
            s_Current.Vertices.Add(v);
            s_Current.Colors.Add(s_Color);
        }

        public static void End()
        {
            if (s_Current == null) { throw new InvalidOperationException("GL.End called without GL.Begin."); }
            HostDrawn.Add(s_Current);
            if (HostDrawn.Count > c_MaxDrawn) { HostDrawn.RemoveRange(0, HostDrawn.Count - c_MaxDrawn); }
            s_Current = null;
        }
    }
}
