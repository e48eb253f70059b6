// Stand-in for UnityEngine's Time (the engine cannot be had here).
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;

        private static double unscaled;
        private static double scaled;
        private static float levelLoadTime;

        public static float time => (float)scaled;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaled;
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)unscaled;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            unscaled = 0;
            scaled = 0;
            levelLoadTime = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            // deltaTime is always the fixed 1/60 s step here, unlike Unity, which measures each
            // frame and scales it by timeScale.
            deltaTime = FrameStep;
            unscaled += FrameStep;
            scaled += deltaTime;
        }

        internal static void OnLevelLoaded()
        {
            levelLoadTime = time;
        }
    }
}
