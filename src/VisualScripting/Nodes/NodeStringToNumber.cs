/*
 * Reads VALUE through the numeric input getter and writes that number to RESULT, so
 * GetNumberInputByPortName does the conversion.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeStringToNumber: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetNumberInputByPortName(VALUE);

			nodeRun.SetPortOutValue(RESULT, value);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
