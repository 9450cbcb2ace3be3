// Stand-in for the Unity engine: Time, advanced by the frame loop in fixed steps (scaled by timeScale).
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step; unscaledTime += step;
            deltaTime = step * timeScale; time += deltaTime;
        }

        internal static void Reset() { deltaTime = time = unscaledDeltaTime = unscaledTime = 0f; frameCount = 0; timeScale = 1f; }
    }
}
