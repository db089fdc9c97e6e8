/*
 * Names four daily bonus variants, implicitly numbered 0 through 3 in declaration order.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.Models.LiveOps
{
	public enum DailyBonusType{
		CollectAllToReset, SkipToReset, CalendarReset, SkipToResetCurrentWeek
	}
}
