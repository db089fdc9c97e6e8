using System;
using UnityEngine;

namespace Elrolix
{
    /// <summary>
    /// Sits on the SDK's host object (Controller.InitServices) and hands the engine's pause and
    /// quit notifications to the SDK's listeners. A session runs from start-up or from the last
    /// resume. Pause listeners get (true, length of the session now ending in seconds) on pause
    /// and (false, seconds spent paused) on resume.
    /// </summary>
    internal class UnityHandler : MonoBehaviour
    {
        private static Action<bool, int> _onPause;
        private static Action _onQuit;

        private static DateTime _sessionStart = DateTime.UtcNow;
        private static DateTime _pauseStart;

        /// <summary>
        /// A repeated Init adds another handler; only the newest one passes notifications on, so
        /// listeners hear each of them once.
        /// </summary>
        private static UnityHandler _current;

        /// <summary>
        /// Only a change of state is passed on; the engine may also report "not paused" at
        /// start-up.
        /// </summary>
        private static bool _paused;

        public static void AddOnPauseListener(Action<bool, int> listener)
        {
            _onPause += listener;
        }

        public static void RemoveOnPauseListener(Action<bool, int> listener)
        {
            _onPause -= listener;
        }

        public static void AddOnQuitListener(Action listener)
        {
            _onQuit += listener;
        }

        /// <summary>
        /// Whole seconds since the current session began.
        /// </summary>
        public static int GetCurrentSessionDuration()
        {
            return (int) (DateTime.UtcNow - _sessionStart).TotalSeconds;
        }

        private void Awake()
        {
            _current = this;
            _sessionStart = DateTime.UtcNow;
            _paused = false;
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            if (_current != this || pauseStatus == _paused)
                return;

            _paused = pauseStatus;
            int timePassed;
            if (pauseStatus)
            {
                timePassed = GetCurrentSessionDuration();
                _pauseStart = DateTime.UtcNow;
            }
            else
            {
                timePassed = (int) (DateTime.UtcNow - _pauseStart).TotalSeconds;
                _sessionStart = DateTime.UtcNow;
            }

            _onPause?.Invoke(pauseStatus, timePassed);
        }

        private void OnApplicationQuit()
        {
            if (_current != this)
                return;

            _onQuit?.Invoke();
        }
    }
}
