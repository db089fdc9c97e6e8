/*
 * Writes the VALUE input into a stored smart object, loaded by the ID input and the user's EnvId,
 * at the storage path given by PATH.
 */
using Elrolix.Models.SmartObjects;
using Elrolix.Data;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeSetProfileValue : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			string id = nodeRun.GetStringInputByPortName(ID);
			string path = nodeRun.GetStringInputByPortName(PATH);
			// Loading finishes in the callback, so VALUE is read and base Run is called there,
			// even when parentData is null.
			SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, (parentData) =>
			{
				var value = nodeRun.GetInputByPortName(VALUE);
				if(parentData != null)
					parentData.SetStorageValue(path, value);
				else 
					IxvotraLogger.Critical("SET: parentData failed to load by " + id);
				
				base.Run(portEnter, nodeRun, doneCallback);
			});
		}
	}
}
