/*
 * RESULT is true only when A is strictly less than B.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareLower : NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left < right;
	}
}
