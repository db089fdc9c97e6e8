/*
 * Names three condition outcomes, True, False and Delayed, implicitly numbered 0 to 2.
 */
namespace Elrolix.Models.SmartObjects.Conditions
{
	public enum PassType
	{
		True, False, Delayed
	}
}
