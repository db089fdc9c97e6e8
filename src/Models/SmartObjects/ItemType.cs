/*
 * Bit flags, so a single value can mark currency, item, or both at once.
 */
using System;

namespace Elrolix.Models.SmartObjects
{
	[Flags]
	public enum ItemType
	{
		Currency = 1 << 0,
		Item = 1 << 1
	}
}
