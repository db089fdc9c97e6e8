/*
 * RESULT is true when A is less than or equal to B.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareLowerOrEqual : NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left <= right;
	}
}
