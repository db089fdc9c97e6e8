/*
 * Writes the text of the VALUE input to the debug log, passing null for a null input, then
 * continues through base.Run.
 */
using Elrolix.Models.LogicGraph;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeLog: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetInputByPortName(VALUE);
			IxvotraLogger.Debug(value?.ToString());
			
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
