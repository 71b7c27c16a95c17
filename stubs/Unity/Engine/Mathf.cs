// Stand-in for the Unity engine: float maths helpers.
namespace UnityEngine
{
    public static class Mathf
    {
        /// <summary>
        /// Fixed here; Unity uses a larger value where denormals flush to zero.
        /// </summary>
        public const float Epsilon = 1.401298E-45f;

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Abs(float value) { return System.Math.Abs(value); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static float Floor(float value) { return (float)System.Math.Floor(value); }
        public static float Tan(float f) { return (float)System.Math.Tan(f); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
        public static bool Approximately(float a, float b) { return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f); }
    }
}
