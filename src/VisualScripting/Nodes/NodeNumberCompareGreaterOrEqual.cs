/*
 * RESULT is true when A is greater than or equal to B.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareGreaterOrEqual : NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left >= right;
	}
}
