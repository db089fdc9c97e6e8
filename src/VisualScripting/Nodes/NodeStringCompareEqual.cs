/*
 * Compares inputs A and B as strings with == and writes the boolean to RESULT; two nulls count as
 * equal.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeStringCompareEqual: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetStringInputByPortName("A");
			var b = nodeRun.GetStringInputByPortName("B");
			nodeRun.SetPortOutValue(RESULT, a == b);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
