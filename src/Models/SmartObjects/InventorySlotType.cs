/*
 * Bit flags for slot behavior, so a single value can combine both options.
 */
using System;
using Elrolix.Data.Core;
using Elrolix.Models.Core;

namespace Elrolix.Models.SmartObjects
{
	[Flags]
	public enum InventorySlotType
	{
		AutoResize = 1 << 0,
		UnlimitedStacks = 1 << 1
	}
}
