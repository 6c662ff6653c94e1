// Stand-in for the game engine (namespace UnityEngine): only the math and random members that
// src/Plugin.cs calls.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Pow(float f, float p) => MathF.Pow(f, p);

        /// <summary>Natural logarithm.</summary>
        public static float Log(float f) => MathF.Log(f);

        public static bool Approximately(float a, float b) =>
            MathF.Abs(a - b) <= 1e-6f * MathF.Max(1f, MathF.Max(MathF.Abs(a), MathF.Abs(b)));

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        private static readonly System.Random Source = new();

        /// <summary>Uniform in 0..1.</summary>
        public static float value => (float)Source.NextDouble();
    }
}
