/*
 * Combines child conditions so that one passing child is enough, with null children skipped. Pass
 * checks stop at the first passing child. Deactivation waits for the latest child to end, and
 * activation is the soonest child activation.
 */
using System;
using Newtonsoft.Json;
using Elrolix.Data;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class Or : Logic
    {
        /// <summary>
        /// An empty or all-null list gives false.
        /// </summary>
        internal override bool CanPass(BaseData data)
        {
            foreach (var condition in Conditions)
            {
                if (condition == null)
                {
                    IxvotraLogger.Warning("condition is NULL inside of And Condition " + IxvotraId);
                    continue;
                }

                if (condition.CanPass(data))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True returns at once. Otherwise any Delayed child makes the result Delayed, so False,
        /// Delayed gives Delayed, and Delayed, True gives True.
        /// </summary>
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var delayed = false;
            foreach (var condition in Conditions)
            {
                if (condition == null)
                {
                    IxvotraLogger.Warning("condition is NULL inside of Or Condition " + IxvotraId);
                    continue;
                }

                var result = condition.CanPass(environment);

                if (result == PassType.Delayed)
                    delayed = true;

                if (result == PassType.True)
                    return PassType.True;
            }

            if (delayed == false)
                return PassType.False;

            return PassType.Delayed;
        }

        /// <summary>
        /// Starts at -1, as And keeps it, so a result of -1 from every child yields -1.
        /// </summary>
        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            var result = -1;

            foreach (var condition in Conditions)
            {
                if (condition == null)
                    continue;

                // The latest child end wins, since the Or stays active while any child is active.
                var val = condition.GetSecondsLeftBeforeDeactivation(environment, date);
                if (val > result)
                    result = val;
            }

            return result;
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            // With no usable children the result stays Int32.MaxValue.
            var result = Int32.MaxValue;
            
            foreach (var condition in Conditions)
            {
                if (condition == null)
                    continue;

                var val = condition.GetSecondsBeforeActivation(environment, ignoreTriggers, date);
                // The soonest child activation wins, so a child that is already active (-1) makes
                // the result -1.
                if (val < result)
                    result = val;
            }

            return result;
        }
    }
}
