/*
 * Passes on the configured weekdays. Days is a bit mask where bit n stands for DayOfWeek value n,
 * with Sunday as 0. The timing methods scan up to seven days forward from the given date, and
 * DayBased re-checks subscribers on each day change.
 */
using System;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class DayOfTheWeek : DayBased
    {
        [JsonProperty("days")]
        public readonly Models.SmartObjects.DayOfTheWeek Days;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var date = IxvotraTime.GetAdminDate();
            // Monday has DayOfWeek 1, so it tests bit 2. CanPass reads the admin date, not the
            // date the timing methods receive.
            var day = 1 << (Int32)date.DayOfWeek;

            if (((day & (Int32)Days)) == 0)
                return PassType.False;

            return PassType.True;
        }

        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            var startDay = (Int32) date.DayOfWeek;
            
            // All 7 days are checked. If all of them are active, Int32.MaxValue (never) is
            // returned.
            for (var i = 0; i < 7; i++)
            {
                var curDay = (startDay + i) % 7;
                var day = 1 << curDay;

                if (((day & (Int32)Days)) == 0)
                {
                    // Today being off means the condition is not active now.
                    if (i == 0)
                        return -1;

                    // With the first off day i days ahead, the condition stays active for the rest
                    // of today plus i-1 whole days. On Monday at 18:00 with Wednesday off, i is 2,
                    // giving 21600 seconds plus one day.
                    var addDays = (i - 1) * IxvotraTime.SECONDS_IN_A_DAY;
                    return GetSecondsLeftTillTheEndOfTheDay(date) + addDays;
                }
            }

            return Int32.MaxValue;
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            var startDay = (Int32) date.DayOfWeek;

            for (var i = 0; i < 7; i++)
            {
                var curDay = (startDay + i) % 7;
                var day = 1 << curDay;

                if (((day & (Int32)Days)) != 0)
                {
                    // An active today returns -1. Otherwise the wait is the rest of today plus the
                    // full days before the first active day.
                    if (i == 0)
                        return -1;

                    var addDays = (i - 1) * IxvotraTime.SECONDS_IN_A_DAY;
                    return GetSecondsLeftTillTheEndOfTheDay(date) + addDays;
                }
            }

            // Reached only when no day bit is set.
            return Int32.MaxValue;
        }

        private static Int32 GetSecondsLeftTillTheEndOfTheDay(DateTime date)
        {
            // At 23:59:30 the day has 30 seconds left.
            var seconds = date.Hour * IxvotraTime.SECONDS_IN_AN_HOUR + date.Minute * 60 + date.Second;
            return IxvotraTime.SECONDS_IN_A_DAY - seconds;
        }
    }

    /// <summary>
    /// Re-evaluates all subscribers on each day change, using the shared TimeBase count.
    /// </summary>
    public abstract class DayBased : TimeBase
    {
        protected override void SubscribeForTime()
        {
            ElrolixTimer.SubscribeForDayChanged(OnUpdate);
        }

        protected override void UnsubscribeFromTime()
        {
            ElrolixTimer.UnsubscribeFromDayChanged(OnUpdate);
        }

        private void OnUpdate()
        {
            OnUpdate(null);
        }
    }
}
