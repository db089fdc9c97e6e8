/*
 * Store slot limited to Limit purchases per repeating cycle of Period seconds, with cycles aligned
 * to multiples of Period in admin time. Period 0 means one endless cycle starting at time 0.
 */
namespace Elrolix.Models.LiveOps.Store
{
	public class SlotPeriod : Slot
	{
		[Newtonsoft.Json.JsonPropertyAttribute("period")]
		public readonly global::System.Int32 Period;

		[Newtonsoft.Json.JsonPropertyAttribute("limit")]
		public readonly global::System.Int32 Limit;

		public override bool IsAvailable()
		{
			var purchasesCount = GetPurchasesDoneCount();
			return Limit > purchasesCount;
		}

		public override int GetSecondsLeftUntilAvailable()
		{
			return IsAvailable() ? 0 : GetSecondsUntilReset();
		}
		
		public int GetSecondsUntilReset()
		{
			if (Period == 0)
			{
				return 0;
			}
			var startTime = GetCurrentCycleStartTime();
			var diff = (int) IxvotraTime.GetAdminTime() - startTime;
			return Period - diff;
		}

		public int GetPurchasesDoneCount()
		{
			// Shifts the cycle start from admin time into server time before counting purchases,
			// which compares them against server-time timestamps.
			var offset = IxvotraTime.GetServerTime() - IxvotraTime.GetAdminTime();
			var startTime = GetCurrentCycleStartTime() + (int) offset;
			var number =  GetUserData().Profile.Payments.GetPurchasesCountSinceTime(StoreItem.IxvotraId, startTime);

			return number;
		}

		/// <summary>
		/// Rounds admin time down to a multiple of Period. For example, Period 3600 at time 7300
		/// gives start 7200, and GetSecondsUntilReset then returns 3600 - 100 = 3500.
		/// </summary>
		private int GetCurrentCycleStartTime()
		{
			var period = Period;
			return period == 0 ? 0 : (int) IxvotraTime.GetAdminTime() / period * period;
		}
	}
}
