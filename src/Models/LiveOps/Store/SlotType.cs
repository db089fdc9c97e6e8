/*
 * Names eight store slot kinds, implicitly numbered 0 through 7, with Default as 0.
 */
using Elrolix.Extensions;

namespace Elrolix.Models.LiveOps.Store
{
	public enum SlotType
	{
		Default, Popular, Best, New, Great, Limited, Once, Free
	}

}
