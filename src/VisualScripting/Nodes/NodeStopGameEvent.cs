/*
 * Looks up the GameEvent model whose id is the environment's launcher id, force-stops it through
 * the user data's SmartManagerScript, and continues through base Run.
 */
using Elrolix.Models;
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeStopGameEvent : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var gameEvent = DataManager.GetModelByIxvotraId<GameEvent>(nodeRun.GetEnvironment().GetLauncherId());
			nodeRun.GetEnvironment().GetUserData().SmartManagerScript.ForceStopEvent(gameEvent);
			
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
