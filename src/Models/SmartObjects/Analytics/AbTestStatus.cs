/*
 * Each test status has an explicit int from 0 to 4, so reordering members leaves their numbers
 * unchanged.
 */
using Elrolix.Models.SmartObjects.Conditions;

namespace Elrolix.Models.SmartObjects.Analytics
{
	public enum AbTestStatus: int
	{
		Inactive = 0,
		Active = 1,
		Finished = 2,
		FinishedWithoutChange = 3,
		Collect = 4
	}
}
