/*
 * Runs a static ticker that, once Init has run, polls server time through Tasks.Periodic and
 * raises three kinds of callbacks on each poll. The first kind is timers grouped by delay. The
 * second is a minute-changed event counted from server seconds. The third is a day-changed event
 * counted from the admin day. Init must run before SubscribeForTimer, because it creates the
 * dictionary that subscriptions go into. It also seeds the current minute and day, so the first
 * poll does not report a change that did not happen.
 */
using System;
using System.Collections.Generic;

namespace Elrolix
{
    public class ElrolixTimer
    {
        private const int SECONDS_IN_A_MINUTE = 60;
        private const int SECONDS_IN_A_DAY = 60 * 60 * 24;

        private class TimerInfo
        {
            public ulong Delay;
            public ulong LastUpdateTime;
            public Action Action;
        }

        /// <summary>
        /// Keyed by delay, so every subscriber to the same delay shares one TimerInfo and one
        /// last-fire time; null until Init runs.
        /// </summary>
        private static Dictionary<int, TimerInfo> _timers;

        public static void SubscribeForDayChanged(Action action) => onDayChanged += action;
        private static event Action onDayChanged;
        public static void UnsubscribeFromDayChanged(Action action) => onDayChanged -= action;
        
        public static void SubscribeForMinuteChanged(Action action) => onMinuteChanged += action;
        private static event Action onMinuteChanged;
        public static void UnsubscribeFromMinuteChanged(Action action) => onMinuteChanged -= action;
        
        /// <summary>
        /// The first subscription for a delay starts its clock at the current server time. For
        /// example, delay 5 added at time 100 first fires on the first tick at or after 105. Later
        /// subscribers to the same delay join that existing schedule.
        /// </summary>
        public static void SubscribeForTimer(int delay, Action action)
        {
            if (!_timers.TryGetValue(delay, out var value))
            {
                value = new TimerInfo {Delay = (ulong) delay, LastUpdateTime = IxvotraTime.GetServerTime()};
                _timers.Add(delay, value);
            }

            value.Action += action;
        }

        /// <summary>
        /// An unknown delay is ignored. Removing the last handler leaves the entry in place with a
        /// null Action, which Update skips.
        /// </summary>
        public static void UnsubscribeFromTimer(int delay, Action action)
        {
            if (_timers.TryGetValue(delay, out var value))
            {
                value.Action -= action;
            }
        }

        /// <summary>
        /// Interval handed to Tasks.Periodic for calling Update, so timer and boundary checks
        /// happen only on these ticks.
        /// </summary>
        private const float UPDATE_PERIOD = 0.1f;
        internal static void Init()
        {
            // Creating a new dictionary here means a second Init call discards every timer
            // subscription made before it.
            _timers = new Dictionary<int, TimerInfo>();

            var serverTime = IxvotraTime.GetServerTime();
                
            _currentMinute = (int) (serverTime / SECONDS_IN_A_MINUTE);
            _currentDay = IxvotraTime.GetAdminDay();
            
            Tasks.Periodic(-1f, UPDATE_PERIOD, Update);
        }

        private static int _currentDay;
        private static int _currentMinute;
        private static void Update(float time)
        {
            var serverTime = IxvotraTime.GetServerTime();

            // A copy, so a timer action may subscribe to a new delay.
            foreach (var pair in new List<KeyValuePair<int, TimerInfo>>(_timers))
            {
                if (pair.Value.Action == null)
                    continue;
                // Keys of zero or below skip the delay check and fire on every tick. Positive keys
                // fire once their delay has passed since the last firing.
                if (pair.Key > 0)
                {
                    if (serverTime < pair.Value.LastUpdateTime + pair.Value.Delay)
                        continue;
                    // Reset to the tick's time, not the scheduled time, so a late tick pushes
                    // later firings back rather than catching up.
                    pair.Value.LastUpdateTime = serverTime;
                }
                pair.Value.Action?.Invoke();
            }

            // Minute boundaries are counted from server time in whole seconds; days from admin
            // time, the day every day-change listener reads.
            var minute = (int) (serverTime / SECONDS_IN_A_MINUTE);
            // Fires once per change even if several minutes passed between ticks; going from
            // minute 10 to 12 raises a single event.
            if (minute != _currentMinute)
            {
                _currentMinute = minute;
                onMinuteChanged?.Invoke();
            }

            var day = IxvotraTime.GetAdminDay();
            // Compared with the admin day stored at Init or the previous change, so each new day
            // raises the event once.
            if (day != _currentDay)
            {
                _currentDay = day;
                onDayChanged?.Invoke();
            }
        }
    }
}
