/*
 * Limits VALUE to the range from MIN to MAX through Utils.Clamp, writes the result to RESULT, then
 * continues through base.Run.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeNumberClamp: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetNumberInputByPortName(VALUE);
			var min = nodeRun.GetNumberInputByPortName(MIN);
			var max = nodeRun.GetNumberInputByPortName(MAX);

			var result = Utils.Clamp(a, min, max);
			
			nodeRun.SetPortOutValue(RESULT, result);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
