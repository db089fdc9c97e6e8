/*
 * Passes inside a time window from Start to Finish, repeated every Repeat units after Start when
 * Repeat is not zero. The times are compared as UInt64 values, and the timing methods return their
 * differences as seconds. Each check finds the current cycle and shifts both ends by cycle times
 * Repeat. A subscription ticks every minute or every unit, depending on Repeat.
 */
using System;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class TimeRage : TimeBase
    {
        [JsonProperty("start")]
        public readonly IxvotraDate Start;
        
        [JsonProperty("finish")]
        public readonly IxvotraDate Finish;

        [JsonProperty("repeat")]
        public readonly Int32 Repeat;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var curTime = IxvotraTime.GetAdminTime();
            
            if (curTime < Start.Time)
                return PassType.False;
            
            // With Start 1000, Finish 1100 and Repeat 3600, at 4650 the cycle is 1 and the window
            // is 4600 to 4700, so it passes unless the cycle has just changed.
            var cycle = FindTheClosestCycle(curTime);
            
            var startTime = Start.Time + (UInt64)(cycle * Repeat);
            var finishTime = Finish.Time + (UInt64)(cycle * Repeat);

            // When a later cycle is reached after an earlier evaluation, this call returns False
            // and a broadcast is scheduled for the next frame. The first evaluation only records
            // the cycle. _lastCycle is one value per instance, shared by all environments.
            if (cycle != _lastCycle)
            {
                if (_lastCycle >= 0)
                {
                    _lastCycle = cycle;
                    Tasks.WaitOneFrame(OnUpdate);
                    return PassType.False;
                }

                _lastCycle = cycle;
            }

            if (curTime < startTime || curTime >= finishTime)
                return PassType.False;

            return PassType.True;
        }

        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            var curTime = IxvotraTime.GetAdminTime(date);
            if (curTime >= Start.Time)
            {
                var cycle = FindTheClosestCycle(curTime);
                var startTime = Start.Time + (UInt64)(cycle * Repeat);
                var finishTime = Finish.Time + (UInt64)(cycle * Repeat);
                if (curTime >= startTime && curTime < finishTime)
                    return (Int32)(finishTime - curTime);
            }

            return -1;
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            var curTime = IxvotraTime.GetAdminTime(date);
            if (curTime >= Start.Time)
            {
                var cycle = Math.Max(-1, FindTheClosestCycle(curTime));
                var startTime = Start.Time + (UInt64)(cycle * Repeat);
                var finishTime = Finish.Time + (UInt64)(cycle * Repeat);
                
                if (curTime >= startTime)
                {
                    if (curTime < finishTime)
                        return -1;

                    // Past this cycle's end, activation is the next cycle's start. With the
                    // numbers above at 1200, this is 1000 - 1200 + 3600 = 3400.
                    return (Int32)(startTime - curTime) + Repeat;
                }

                return (Int32)(startTime - curTime);
            }

            // Before the first start, the wait runs up to Start.
            return (Int32)(Start.Time - curTime);
        }

        /// <summary>
        /// -1 means no cycle has been seen yet.
        /// </summary>
        private Int32 _lastCycle = -1;
        
        private Int32 FindTheClosestCycle(UInt64 time)
        {
            // With no repeat there is a single window, cycle 0.
            if (Repeat == 0)
                return 0;
            
            var delta = time - Start.Time;
            // delta is unsigned, so a time before Start is told by comparing the times.
            if (time < Start.Time)
                return -1;
            
            return (Int32) delta / Repeat;
        }

        protected override void SubscribeForTime()
        {
            // A Repeat in whole minutes is served by the minute tick, and any other needs a tick
            // every unit. Unsubscribe must make the same choice.
            if (Repeat == 0 || Repeat % 60 == 0)
                ElrolixTimer.SubscribeForMinuteChanged(OnUpdate);
            else
                ElrolixTimer.SubscribeForTimer(1, OnUpdate);
        }

        protected override void UnsubscribeFromTime()
        {
            if (Repeat == 0 || Repeat % 60 == 0)
                ElrolixTimer.UnsubscribeFromMinuteChanged(OnUpdate);
            else
                ElrolixTimer.UnsubscribeFromTimer(1, OnUpdate);
        }

        private void OnUpdate()
        {
            OnUpdate(null);
        }
    }
}
