/*
 * Writes the negation of the boolean VALUE input to RESULT, so true becomes false, then continues
 * through base.Run.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeConditionNot: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetBoolInputByPortName(VALUE);
			nodeRun.SetPortOutValue(RESULT, !value);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
