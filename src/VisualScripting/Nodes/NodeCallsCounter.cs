/*
 * Counts how often the node is entered, keeping the count as a string system variable under the
 * node id, and lets flow continue only on the call that reaches COUNT.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeCallsCounter : NodeLogicBase
	{
		private const string DEFAULT_VALUE = "0";
		
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var nodeId = nodeRun.GetNode().Id;
			var countReached = false;
			if (string.Equals(portEnter?.Name, RESET))
				nodeRun.GetEnvironment().SetSystemVariableValue(nodeId, DEFAULT_VALUE);
			else
			{
				var currentValueStr = nodeRun.GetEnvironment().GetSystemVariableValue(nodeId);
				if (string.IsNullOrEmpty(currentValueStr))
					currentValueStr = DEFAULT_VALUE;

				if(int.TryParse(currentValueStr, out int currentValue))
				{
					currentValue++;
					nodeRun.GetEnvironment().SetSystemVariableValue(nodeId, currentValue.ToString());
					// Only exact equality fires. With COUNT 3, calls one and two finish through
					// doneCallback and call three runs base.Run. Call four does not fire unless
					// RESET first puts the count back to 0.
					countReached = nodeRun.GetIntInputByPortName(COUNT) == currentValue;
				}
				else
				{
					IxvotraLogger.Critical($"NodeCallsCounter has wrong system value {currentValueStr} on node = {nodeId}");
				}
			}
			
			if (countReached)
				base.Run(portEnter, nodeRun, doneCallback);
			else
				doneCallback?.Invoke();
		}
	}
}
