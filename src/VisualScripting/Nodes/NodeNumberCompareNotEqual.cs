/*
 * RESULT is true when A and B differ as decimal values.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberCompareNotEqual: NodeNumberCompareBase
	{
		protected override bool Compare(decimal left, decimal right) => left != right;
	}
}
