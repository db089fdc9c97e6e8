// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
	/// <summary>
	/// Sets RESULT to true only when every input port reads as true, stopping at the first false
	/// one. A node with no inputs yields true. Then it continues through base.Run.
	/// </summary>
	internal class NodeConditionAnd : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var result = true;

			foreach (var portIn in nodeRun.GetNode().Input)
			{
				if (!nodeRun.GetBoolInputByPortName(portIn.Name))
				{
					result = false;
					break;
				}
			}

			nodeRun.SetPortOutValue(RESULT, result);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
