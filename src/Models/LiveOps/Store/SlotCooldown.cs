/*
 * A slot that becomes available again Cooldown seconds after its store item's last purchase. A
 * last-purchase time of 0 is treated as never bought.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    public class SlotCooldown : Slot
    {
        [JsonProperty("cooldown")] public readonly int Cooldown;

        public override bool IsAvailable()
        {
            int lastTimePurchase = GetLastPurchaseTime();
            if (lastTimePurchase == 0)
                return true;

            return (int)IxvotraTime.GetServerTime() - lastTimePurchase >= Cooldown;
        }

        public override int GetSecondsLeftUntilAvailable()
        {
            int lastTimePurchase = GetLastPurchaseTime();
            if (lastTimePurchase == 0)
                return 0;

            // Remaining seconds, clamped at 0. With Cooldown 3600, last purchase at 1000 and
            // server time 1600, this gives 3000.
            var result = Cooldown - ((int)IxvotraTime.GetServerTime() - lastTimePurchase);

            return result > 0 ? result : 0;
        }

        private int GetLastPurchaseTime()
        {
            return GetUserData().Profile.Payments.GetLastTimePurchase(StoreItem.IxvotraId);
        }
    }
}
