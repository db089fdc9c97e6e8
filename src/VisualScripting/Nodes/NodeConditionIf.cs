/*
 * Branches on the boolean VALUE input: it picks the exit port named TRUE or FALSE and hands it
 * straight to doneCallback instead of calling base.Run.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeConditionIf: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetBoolInputByPortName(VALUE);
			var portExitName = value ? TRUE: FALSE;
			var portExit = nodeRun.GetNode().GetPortExitByName(portExitName);
			doneCallback?.Invoke(portExit);
		}
	}
}
