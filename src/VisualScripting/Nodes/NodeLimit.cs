/*
 * Lets each enter port pass once per parent node, leaving through the exit port at the same index.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeLimit : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			// The marker key joins this node's id with the parent node id. Once a marker exists
			// under that key, the node returns silently and calls no callback.
			var guid = nodeRun.GetNode().Id + "_Used_" + nodeRun.GetEnvironment().GetParentNodeId();
			if (nodeRun.GetStorageObjectByGuid<object>(guid) != null)
				return;
			
			var enters = nodeRun.GetNode().Enter;
			var exits = nodeRun.GetNode().Exit;

			for (int i = 0; i < enters.Length; i++)
			{
				if (enters[i] != portEnter) continue;
				if (exits.Length <= i)
				{
					IxvotraLogger.Critical($"Wrong amount of Exit ports in NodeLimit {enters.Length} : {exits.Length} : {i}");
					return;
				}
				
				nodeRun.SetObject(exits[i]?.Name, guid, true);
				doneCallback?.Invoke(exits[i]);

				break;
			}
		}
	}
}
