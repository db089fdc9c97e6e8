/*
 * RESULT is true when A equals B as decimals, so 2.0 equals 2.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareEqual : NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left == right;
	}
}
