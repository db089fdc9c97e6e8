/*
 * Limits purchases of a slot's item to Limit within each Period-second window. Windows are aligned
 * to multiples of Period on the admin clock, while purchases are counted on the server clock.
 */
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    public class SlotLogicPeriod : SlotLogicBase
    {
        [JsonProperty("limit")] public readonly int Limit;
        [JsonProperty("period")] public readonly int Period;

        public override bool IsAvailable()
        {
            var purchasesDoneCount = GetPurchasesDoneCount();
            return Limit > purchasesDoneCount;
        }

        public override int GetSecondsLeftUntilAvailable()
        {
            if (IsAvailable())
                return 0;
            return GetSecondsUntilReset();
        }

        public int GetSecondsUntilReset()
        {
            if (Period == 0)
                return 0;

            var startTime = GetCurrentCycleStartTime();
            return Period - ((int)IxvotraTime.GetAdminTime() - startTime);
        }

        public int GetPurchasesDoneCount()
        {
            var timeDiff = IxvotraTime.GetServerTime() - IxvotraTime.GetAdminTime();
            // Moves the cycle start from admin time to server time by the clocks' current
            // difference before counting.
            var startTime = GetCurrentCycleStartTime() + (int)timeDiff;

            return GetUserData().Profile.Payments.GetPurchasesCountSinceTime(GetStoreItemId(), startTime);
        }

        private int GetCurrentCycleStartTime()
        {
            if (Period == 0)
                return 0;
            var period = Period;

            // Floors admin time to the window start. With Period 86400 and admin time 100000, the
            // cycle starts at 86400 and resets in 72800 seconds.
            return ((int)IxvotraTime.GetAdminTime() / period) * period;
        }
    }
}
