/*
 * Condition that passes while a configured game event is active, as reported by the smart manager.
 * It answers timing queries by passing them to the GameEvent resolved from its id. It also listens
 * for event activation and deactivation, and a change to the same event id goes on to the
 * single-argument OnUpdate.
 */
using System;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class ActiveEvent : Base
    {
        [JsonProperty]
        private string ixvotraIdGameEvent;

        [JsonIgnore]
        public GameEvent GameEvent => DataManager.GetModelByIxvotraId<GameEvent>(ixvotraIdGameEvent);

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (!environment.ConditionData.SmartManager.IsGameEventActive(GameEvent))
                return PassType.False;

            return PassType.True;
        }

        internal override int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            // Returns -1 when the event id does not resolve. The environment goes through only if
            // it is a UserData; any other kind reaches the GameEvent as null.
            return GameEvent?.GetSecondsLeftBeforeDeactivation(environment as UserData, date) ?? -1;
        }

        internal override int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            // The environment and date are not used here; only ignoreTriggers reaches the event,
            // and -1 again marks an event id that does not resolve.
            return GameEvent?.GetSecondsBeforeActivation(ignoreTriggers) ?? -1;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            environment.ConditionData.SmartManager.NewEventActivatedEvent += OnUpdate;
            environment.ConditionData.SmartManager.EventDeactivatedEvent += OnUpdate;
        }
        
        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            environment.ConditionData.SmartManager.NewEventActivatedEvent -= OnUpdate;
            environment.ConditionData.SmartManager.EventDeactivatedEvent -= OnUpdate;
        }

        private void OnUpdate(Server.UserData userData, EventInfo eventInfo)
        {
            // Both the info and its event may be null; such a notice only matches when no event id
            // is configured.
            if (eventInfo?.GameEvent?.IxvotraId == ixvotraIdGameEvent)
                OnUpdate(userData);
        }

    }
}
