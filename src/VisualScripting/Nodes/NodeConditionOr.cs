/*
 * Computes a logical OR over the node's input ports, writes it to RESULT and continues through
 * base.Run.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeConditionOr: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			bool result = false;
			var node = nodeRun.GetNode();

			// Every input port is read as a bool, so any number of inputs works; the loop stops at
			// the first true, and a node with no inputs gives false.
			foreach (var port in node.Input)
			{
				if (nodeRun.GetBoolInputByPortName(port.Name))
				{
					result = true;
					break;
				}
			}
			
			nodeRun.SetPortOutValue(RESULT, result);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
