/*
 * Deactivates the offer group named by the ID input through the user data's SmartManagerScript,
 * then continues through base Run.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeDeactivateOfferGroup : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var id = nodeRun.GetStringInputByPortName(ID);
			nodeRun.GetEnvironment().GetUserData().SmartManagerScript.DeactivateOfferGroup(id);
			
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
