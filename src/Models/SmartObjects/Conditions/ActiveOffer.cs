/*
 * Condition that passes while a configured game offer is active, as reported by the smart manager,
 * with the offer resolved from its id on each access. It listens to offer activation and
 * deactivation and acts only on notices whose offer id equals the configured one.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class ActiveOffer : Base
    {
        [JsonProperty]
        private string ixvotraIdGameOffer;

        [JsonIgnore]
        public GameOffer GameOffer => DataManager.GetModelByIxvotraId<GameOffer>(ixvotraIdGameOffer);

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (!environment.ConditionData.SmartManager.IsGameOfferActive(GameOffer))
                return PassType.False;

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            environment.ConditionData.SmartManager.NewOfferActivatedEvent += OnUpdate;
            environment.ConditionData.SmartManager.OfferDeactivatedEvent += OnUpdate;
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            // Removes the same two handlers Subscribe added, so deactivation of the offer no
            // longer triggers a check.
            base.Unsubscribe(environment);
            environment.ConditionData.SmartManager.NewOfferActivatedEvent -= OnUpdate;
            environment.ConditionData.SmartManager.OfferDeactivatedEvent -= OnUpdate;
        }

        private void OnUpdate(Server.UserData userData, OfferInfo offerInfo)
        {
            // Matching is by id string, so a notice with a null info or offer matches only when no
            // offer id is configured.
            if (offerInfo?.GameOffer?.IxvotraId == ixvotraIdGameOffer)
                OnUpdate(userData);
        }

        private void OnUpdate(Server.UserData userData, OfferInfo offerInfo, bool purchased)
        {
            if (offerInfo?.GameOffer?.IxvotraId == ixvotraIdGameOffer)
                OnUpdate(userData);
        }
    }
}
