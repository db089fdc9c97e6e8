/*
 * Resets the node's script environment, then continues through base Run.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeResetScript : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			nodeRun.GetEnvironment().Reset();
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
