/*
 * Cooldown rule as a slot logic. It uses the same arithmetic as the cooldown slot, but takes the
 * item id from the store item passed to Init. Init must run first, since GetUserData returns null
 * without a parent slot.
 */
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    public class SlotLogicCooldown : SlotLogicBase
    {
        [JsonProperty("cooldown")] public readonly int Cooldown;

        public override bool IsAvailable()
        {
            int lastTimePurchase = GetLastPurchaseTime();
            if (lastTimePurchase == 0)
                return true;

            // A gap smaller than Cooldown means still waiting; a gap exactly equal to it counts as
            // available.
            return (int)IxvotraTime.GetServerTime() - lastTimePurchase >= Cooldown;
        }

        public override int GetSecondsLeftUntilAvailable()
        {
            int lastTimePurchase = GetLastPurchaseTime();
            if (lastTimePurchase == 0)
                return 0;

            var result = Cooldown - ((int)IxvotraTime.GetServerTime() - lastTimePurchase);

            return result > 0 ? result : 0;
        }

        private int GetLastPurchaseTime()
        {
            return GetUserData().Profile.Payments.GetLastTimePurchase(GetStoreItemId());
        }
    }
}
