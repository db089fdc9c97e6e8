/*
 * Writes to RESULT whether VALUE lies strictly between MIN and MAX; with MIN 1 and MAX 5, the
 * values 1 and 5 give false and 3 gives true.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberIsInRangeExclusive: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetNumberInputByPortName(VALUE);
			var min = nodeRun.GetNumberInputByPortName(MIN);
			var max = nodeRun.GetNumberInputByPortName(MAX);

			nodeRun.SetPortOutValue(RESULT, value > min && value < max);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
