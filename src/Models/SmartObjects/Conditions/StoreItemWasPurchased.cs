/*
 * Passes when the all-time purchase count of the configured store item, counted from time 0,
 * compares against Value by Comparison. Comparison defaults to Greater when the data leaves it
 * out. The condition listens to the smart manager's any-purchase notification and re-evaluates on
 * every purchase, whatever item was bought.
 */
using Elrolix.SmartObjects;
using Elrolix.Data.SmartObjects;
using Elrolix.API;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    class StoreItemWasPurchased : Base
    {
        [JsonProperty] string ixvotraIdStoreItem;

        [JsonIgnore]
        public StoreItem StoreItem => DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdStoreItem);
        [JsonProperty("value")] public readonly int Value;
        [JsonProperty("comparison")] public readonly ComparisonType Comparison = ComparisonType.Greater;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            // The raw id field is used directly, so counting does not depend on the StoreItem
            // model resolving.
            if (!Utils.Compare(
                environment.ConditionData.Profile.Payments.GetPurchasesCountSinceTime(ixvotraIdStoreItem, 0),
                    Value, Comparison))
                return PassType.False;

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            environment.ConditionData.SmartManager.SubscribeNewAnyPurchase(OnUpdate);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            environment.ConditionData.SmartManager.UnsubscribeNewAnyPurchase(OnUpdate);
        }

        /// <summary>
        /// The purchase details are dropped; only the user is passed on.
        /// </summary>
        private void OnUpdate(UserData userData, PurchaseBase purchase)
        {
            OnUpdate(userData);
        }
    }
}
