/*
 * Looks up the item by id and outputs its total amount across the profile inventories on COUNT. A
 * null id or an unknown item is logged, and base.Run is not reached.
 */
using Elrolix.Models.SmartObjects;
// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeGetInventoryItemCount : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var itemId = nodeRun.GetStringInputByPortName(ITEM);

			if (itemId == null)
			{
				IxvotraLogger.Critical("GetInventoryItemCount: Missing Item: " + itemId);
				return;
			}

			var item = DataManager.GetModelByIxvotraId<Item>(itemId);
			if (item == null)
			{
				IxvotraLogger.Critical("GetInventoryItemCount: Missing Item: " + itemId);
				return;
			}

			var count = LiveOps.Profile.Inventories.GetTotalAmountOfItems(item);

			nodeRun.SetPortOutValue(COUNT, count);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
