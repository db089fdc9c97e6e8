/*
 * Deactivates the offer whose id comes from the ID input. When DeactivateOffer returns false, the
 * same id is deactivated as an offer group before flow continues.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeDeactivateOffer : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var id = nodeRun.GetStringInputByPortName(ID);

			if(!nodeRun.GetEnvironment().GetUserData().SmartManagerScript.DeactivateOffer(id))
				nodeRun.GetEnvironment().GetUserData().SmartManagerScript.DeactivateOfferGroup(id);
			
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
