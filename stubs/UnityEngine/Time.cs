// Stand-in for the game engine: frame time, taken from a real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        // As in the engine, one frame counts for at most a third of a second of game time.
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static float _lastFrame;

        /// <summary>Real seconds since the engine started.</summary>
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        /// <summary>Game time at the start of the current frame.</summary>
        public static float time { get; private set; }

        /// <summary>Seconds the last frame took.</summary>
        public static float deltaTime { get; private set; }

        internal static void NextFrame()
        {
            var now = realtimeSinceStartup;
            var delta = now - _lastFrame;
            _lastFrame = now;
            deltaTime = delta > MaximumDeltaTime ? MaximumDeltaTime : delta;
            time += deltaTime;
        }
    }
}
