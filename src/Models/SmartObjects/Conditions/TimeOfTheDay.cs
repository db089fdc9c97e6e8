/*
 * Passes during a daily window from Start to Finish, given as "H:M" strings and parsed into
 * minutes on first use. MinuteBased re-checks subscribers every minute.
 */
using System;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class TimeOfTheDay : MinuteBased
    {
        [JsonProperty("start")]
        public readonly String Start;

        [JsonProperty("finish")]
        public readonly String Finish;

        /// <summary>
        /// -1 marks the times as not parsed yet.
        /// </summary>
        private Int32 _startInMinutes = -1;
        private Int32 _finishInMinutes = -1;
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            InitTimers();

            var date = IxvotraTime.GetAdminDate();
            var time = date.Hour * 60 + date.Minute;
            
            // The window does not wrap past midnight: with Start after Finish, no minute passes.
            if (time < _startInMinutes || time >= _finishInMinutes)
                return PassType.False;
            
            return PassType.True;
        }

        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            InitTimers();

            var time = date.Hour * IxvotraTime.SECONDS_IN_AN_HOUR + date.Minute * 60 + date.Second;
            var start = _startInMinutes * 60;
            var finish = _finishInMinutes * 60;

            // Finish counts as inside here. At 16:30:00 with Finish 17:00 this gives 1800.
            if (time >= start && time <= finish)
                return finish - time;
            
            return -1;
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            InitTimers();

            var time = date.Hour * IxvotraTime.SECONDS_IN_AN_HOUR + date.Minute * 60 + date.Second;
            var start = _startInMinutes * 60;
            var finish = _finishInMinutes * 60;

            if (time >= start)
            {
                // Already inside the window, so -1.
                if (time <= finish)
                    return -1;

                // Past Finish, so the wait runs to Start on the next day. At 18:00 with Start
                // 09:00 that is 32400 - 64800 plus one day.
                return start - time + IxvotraTime.SECONDS_IN_A_DAY;
            }

            return start - time;
        }

        /// <summary>
        /// Parses only while Start is unset, so later calls reuse the cached minutes.
        /// </summary>
        private void InitTimers()
        {
            if (_startInMinutes >= 0)
                return;

            _startInMinutes = ParseTime(Start);
            _finishInMinutes = ParseTime(Finish);
        }

        private Int32 ParseTime(String time)
        {
            // "09:30" gives 570. Extra parts are ignored, and a part that fails to parse counts as
            // 0.
            var times = time.Split(':');
            if (times.Length >= 2)
            {
                Int32.TryParse(times[0], out var hours);
                Int32.TryParse(times[1], out var minutes);
                return hours * 60 + minutes;
            }

            IxvotraLogger.Critical("Wrong time value " + time);
            return 0;
        }
    }

    public abstract class MinuteBased : TimeBase
    {
        protected override void SubscribeForTime()
        {
            ElrolixTimer.SubscribeForMinuteChanged(OnUpdate);
        }

        protected override void UnsubscribeFromTime()
        {
            ElrolixTimer.UnsubscribeFromMinuteChanged(OnUpdate);
        }

        private void OnUpdate()
        {
            OnUpdate(null);
        }
    }

}
