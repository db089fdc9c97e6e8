/*
 * Runs the BODY exit a given number of times, setting the INDEX output before each run, then
 * continues through base.Run.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeConditionRepeat: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var iterations = nodeRun.GetIntInputByPortName(ITERATIONS);
			
			// A zero or negative count is logged and the method returns without calling
			// doneCallback or base.Run.
			if(iterations<=0)
			{
				IxvotraLogger.Critical($"NodeRepeat: Iterations ({iterations}) cannot be negative or zero.");
				return;
			}
			
			// With ITERATIONS 3, BODY is entered with INDEX 0, then 1, then 2.
			for(var i=0; i< iterations; ++i)
			{
				Iterate(i, nodeRun, doneCallback);
			}
			base.Run(portEnter, nodeRun, doneCallback);
		}

		private void Iterate(int index, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			nodeRun.SetPortOutValue(INDEX, index);
			RunExit(nodeRun, doneCallback, BODY);
		}
	}
}
