using System;

namespace Elrolix.Models.SmartObjects
{
	/// <summary>
	/// IsNullOrEmpty is the only member that needs no second operand. Handling code cannot assume
	/// every comparison has two sides.
	/// </summary>
	public enum ComparisonType
	{
		Equal, Greater, GreaterOrEqual, Lower, LowerOrEqual, NotEqual, IsNullOrEmpty
	}

	public enum ConditionCheckType
	{
		Count, Any, Each
	}

	/// <summary>
	/// Default is 0, so a group with no type set behaves as Default.
	/// </summary>
	public enum OfferGroupType
	{
		Default, 
		ChainDeals,
		OnePurchase,
		OnceForEach
	}
	
	/// <summary>
	/// Each value equals the number in its name, so a cast to int gives that number directly. For
	/// example, (int)TargetUsers.Target_30 is 30. Only these eleven values are declared.
	/// </summary>
	public enum TargetUsers
	{
		Target_5 = 5,
		Target_10 = 10,
		Target_20 = 20,
		Target_30 = 30,
		Target_40 = 40,
		Target_50 = 50,
		Target_60 = 60,
		Target_70 = 70,
		Target_80 = 80,
		Target_90 = 90,
		Target_100 = 100,
	}
	
	/// <summary>
	/// Bit flags can be combined. For example, OnActivate | SessionBegin is 3. No member is 0, so
	/// default(ShowType) matches no named value.
	/// </summary>
	[Flags]
	public enum ShowType
	{
		OnActivate = 1 << 0,
		SessionBegin = 1 << 1,
	}
	
	/// <summary>
	/// Each day takes one bit, so any set of days fits in one int. Weekdays Monday to Friday give
	/// 2+4+8+16+32 = 62, and all seven give 127. The bit order starts at Sunday and must not be
	/// shifted.
	/// </summary>
	[Flags]
	public enum DayOfTheWeek
	{
		Sunday    = 1 << 0,
		Monday    = 1 << 1,
		Tuesday   = 1 << 2,
		Wednesday = 1 << 3,
		Thursday  = 1 << 4,
		Friday    = 1 << 5,
		Saturday  = 1 << 6,
	}
	
	public enum SegmentType
	{
		Default, 
		CantLeave
	}
	
	/// <summary>
	/// The values are explicit, so stored numbers stay valid if members are reordered.
	/// </summary>
	public enum GroupType
	{
		New = 0,
		Old = 1,
		All = 2
	}

	/// <summary>
	/// The members take implicit values in declaration order, so new kinds should be appended to
	/// keep existing stored values.
	/// </summary>
	public enum RevenueConditionType
	{
		InAppRevenue,
		InAppsCount,
		AdsAllRevenue,
		AdsAllWatched,
		AdsRewardedRevenue,
		AdsRewardedWatched,
		AdsInterstitialRevenue,
		AdsInterstitialWatched,
		AdsCustomRevenue,
		AdsCustomWatched,
	}
	
	/// <summary>
	/// Only Duration ends by time. With Conditions or FromScript, an event can stay active
	/// indefinitely until its conditions pass or a script closes it.
	/// </summary>
	public enum EventFinishType
	{
		/// <summary>
		/// cобытие заканчивается только когда все условия соблюдены
		/// </summary>
		Conditions,  
		/// <summary>
		/// событие имеет ограничение по времени
		/// </summary>
		Duration,    
		/// <summary>
		/// не заканчивается само, но в любой момент может быть
		/// принудительно закрыто скриптом
		/// </summary>
		FromScript   
	}
}
