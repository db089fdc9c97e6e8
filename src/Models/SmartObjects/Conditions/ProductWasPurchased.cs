/*
 * Passes once the profile's payment history shows the configured product was bought. It re-checks
 * the buyer's environment on each new purchase of that product.
 */
using Newtonsoft.Json;
using Elrolix.API.Payments;
using Elrolix.Server;
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class ProductWasPurchased : Base
    {
        [JsonProperty("product")]
        public readonly IxvotraProduct Product;
        
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (environment.ConditionData.Profile.Payments.WasProductPurchased(Product.ProductId) == false)
                return PassType.False;

            return PassType.True;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            // The purchase notification comes from the environment's smart manager, and
            // Unsubscribe removes the same handler.
            environment.ConditionData.SmartManager.SubscribeNewPurchase(OnUpdate);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            environment.ConditionData.SmartManager.UnsubscribeNewPurchase(OnUpdate);
        }

        /// <summary>
        /// Purchases of other products are ignored. For a match, the purchase's user data is used
        /// as the environment, so only that registration is notified.
        /// </summary>
        private void OnUpdate(UserData userData, Data.SmartObjects.Purchase purchase, PaymentInfo paymentInfo, PurchaseData purchaseInfo)
        {
            if (purchase.ProductId == Product.ProductId)
                OnUpdate(userData);
        }
    }
}
