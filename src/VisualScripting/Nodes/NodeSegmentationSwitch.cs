/*
 * Routes to the exit that belongs to the first input whose segment option the user is in; when no
 * option matches, it continues through base.Run.
 */
using System.Linq.Expressions;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeSegmentationSwitch: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var environment = nodeRun.GetEnvironment().GetUserData();
			
			var node = nodeRun.GetNode();
			int index = -1;
			
			var inputs = node.Input;
			for (var i = 0; i < inputs.Length; i++)
			{
				var portName = inputs[i].Name;
				var segmentOptionID = nodeRun.GetStringInputByPortName(portName);
				// Each input holds a segment option id, which is resolved to a model through
				// DataManager.
				var segmentOption = DataManager.GetModelByIxvotraId<Elrolix.Models.SmartObjects.SegmentOption>(segmentOptionID);
				if(environment.IsInSegment(segmentOption))
				{
					index = i;
					break;
				}
			}
			
			if(index == -1)
			{
				base.Run(portEnter, nodeRun, doneCallback);
				return;
			}
			
			var exits = nodeRun.GetNode().Exit;
			// Exits are offset by one from inputs, so a match on input 0 leaves through exit 1 and
			// a match on input 2 through exit 3.
			var localIndex = index+1;
			// If there are too few exits for that index, it is logged and the method returns
			// without calling doneCallback.
			if(exits.Length <= localIndex)
			{
				IxvotraLogger.Critical("Failed to find a proper exit in NodeSegmentationSwitch " + index + " ? total = " + exits.Length);
				return;
			}

			var portExit = exits[localIndex];
			doneCallback?.Invoke(portExit);
		}
	}
}
