/*
 * Inverts one child condition that is resolved lazily from its id. True and False swap and Delayed
 * passes through. The timing methods swap too, because this becomes active when the child stops
 * and stops when the child becomes active.
 */
using System;
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class Not : Base
    {
        [JsonProperty]
        private String ixvotraIdCondition;
        
        [JsonIgnore]
        private Base condition;
        [JsonIgnore]
        public Base Condition
        {
            get
            {
                // A null lookup is not cached, so it is tried again on the next access.
                if (condition == null)
                    condition = DataManager.GetModelByIxvotraId<Base>(ixvotraIdCondition);

                return condition;
            }
        }
        
        public override T GetFirstCondition<T>()
        {
            var result = base.GetFirstCondition<T>();
            if (result != null)
                return result;

            result = Condition?.GetFirstCondition<T>();
            return result;
        }

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            // A missing child counts as not passing.
            if (Condition == null)
            {
                IxvotraLogger.Warning("condition is NULL inside of Not Condition " + IxvotraId);
                return PassType.False;
            }

            var result = Condition.CanPass(environment);
            if (result == PassType.True)
                return PassType.False;

            if (result == PassType.False)
                return PassType.True;

            return result;
        }

        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            // The child's activation is always queried with ignoreTriggers false.
            return (Condition == null)?-1: Condition.GetSecondsBeforeActivation(environment, false, date);
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            // ignoreTriggers is not passed on, and a null child gives -1 here as well.
            return (Condition == null)?-1: Condition.GetSecondsLeftBeforeDeactivation(environment, date);
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            // Registers this node's OnUpdate with the child, so child changes re-notify this
            // node's subscribers.
            Condition?.Subscribe(OnUpdate, environment);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            Condition?.Unsubscribe(OnUpdate, environment);
        }
    }
}
