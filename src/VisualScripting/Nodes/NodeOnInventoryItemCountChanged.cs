// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
	
	/// <summary>
	/// Fires its event on every count change of the watched item, passing the new total.
	/// </summary>
	internal class NodeOnInventoryItemCountChanged : EventNodeInventoryItemCountBase
	{
		protected override void OnItemCountChanged(int count, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			nodeRun.SetPortOutValue(COUNT, count);
			EventTriggered(nodeRun, doneCallback);
		}
	}
}
