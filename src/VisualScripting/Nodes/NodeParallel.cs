/*
 * Fires every exit port in order through doneCallback, passing true as the second argument only
 * for the last one.
 */
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeParallel : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var exits = nodeRun.GetNode().Exit;
			for (int i = 0; i < exits.Length; i++)
			{
				var port = exits[i];
				doneCallback?.Invoke(port, i == exits.Length - 1);
			}
		}
	}
}
