// Stand-in for the game engine's UnityEngine API: frame timing, advanced by EngineLoop.Tick.
using System.Diagnostics;

namespace UnityEngine {
    public static class Time {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static float _timeScale = 1f;

        public static float time { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float smoothDeltaTime { get; internal set; }

        public static int frameCount { get; internal set; }

        /// <summary>
        /// The clock starts when this class is first initialized, not when the application starts
        /// as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        public static float timeScale {
            get => _timeScale;
            set => _timeScale = value < 0f ? 0f : value;
        }

        internal static void Advance(float unscaledDelta) {
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * _timeScale;
            smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            unscaledTime += unscaledDelta;
            time += deltaTime;
            frameCount++;
        }
    }
}
