/*
 * Combines child conditions so that all of them must pass, with null children skipped or given a
 * fixed value. Pass checks stop at the first failing child. Deactivation takes the soonest child
 * deactivation, and activation waits for the latest child activation.
 */
using System;
using Newtonsoft.Json;
using Elrolix.Data;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class And : Logic
    {
        /// <summary>
        /// An empty or all-null list gives true, since no child can fail.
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

                if (condition.CanPass(data) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// False returns at once, so it wins over a Delayed from an earlier child. Children True,
        /// Delayed give Delayed, and Delayed, False give False.
        /// </summary>
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var delayed = false;
            foreach (var condition in Conditions)
            {
                if (condition == null)
                {
                    IxvotraLogger.Warning("condition is NULL inside of And Condition " + IxvotraId);
                    continue;
                }

                var result = condition.CanPass(environment);
                if (result == PassType.Delayed)
                    delayed = true;
                else if (result == PassType.False)
                    return PassType.False;
            }

            if (delayed == false)
                return PassType.True;

            return PassType.Delayed;
        }

        /// <summary>
        /// Takes the minimum over children, so a null child (-1) forces -1. With no children the
        /// result is Int32.MaxValue.
        /// </summary>
        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            var result = Int32.MaxValue;
            
            foreach (var condition in Conditions)
            {
                var val = (condition == null)?-1 : condition.GetSecondsLeftBeforeDeactivation(environment, date);
                if (val < result)
                    result = val;
            }

            return result;
        }

        /// <summary>
        /// Takes the maximum, so the child that waits longest decides. A null child counts as
        /// Int32.MaxValue, and an empty list gives -1 (already active).
        /// </summary>
        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            var result = -1;

            foreach (var condition in Conditions)
            {
                var val = (condition == null) ? Int32.MaxValue : condition.GetSecondsBeforeActivation(environment, ignoreTriggers, date);
                if (val > result)
                    result = val;
            }

            return result;
        }
    }
}
