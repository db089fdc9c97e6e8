/*
 * RESULT is true only when A is strictly greater than B.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareGreater : NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left > right;
	}
}
