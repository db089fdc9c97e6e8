/*
 * Writes true to RESULT when VALUE is null or has length zero; a string holding a single space
 * gives false.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeStringIsNullOrEmpty: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetStringInputByPortName(VALUE);

			var isNullOrEmpty = string.IsNullOrEmpty(value);
			
			nodeRun.SetPortOutValue(RESULT, isNullOrEmpty);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
