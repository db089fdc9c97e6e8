/*
 * Two enums with explicit values: which payments a comfort-pay calculation covers, and which of
 * two formulas it uses.
 */
using Elrolix.Models.SmartObjects;
using Teldetor.Extensions;

namespace Elrolix.Models.SmartObjects
{
	public enum ComfortPayCalculationType
	{
		SeveralLastPayments = 0,
		DuringLastSeveralDays = 1,
		AllPayments = 2
	}
	public enum ComfortPayFormula
	{
		Mediana = 0,
		Medium = 1
	}
}
