/*
 * Subscribes, when the node runs, to the user's inventory update event and passes the item's new
 * total count to the subclass hook OnItemCountChanged. The unsubscribe action is stored per run
 * through CacheData, so Stop can get it back with GetData and detach the handler.
 */
using System;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;

// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
	internal abstract class EventNodeInventoryItemCountBase : EventNodeLogicBase
	{
		public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			base.RunInnerLogic(portEnter, nodeRun, doneCallback);

			var itemId = nodeRun.GetStringInputByPortName(ITEM);

			if (itemId == null)
			{
				IxvotraLogger.Critical("OnInventoryItemCount: Missing Item");
				return;
			}

			var userData = nodeRun.GetEnvironment().GetUserData();
			// The handler is a local function that captures itemId, nodeRun and doneCallback.
			// Removing it in DeInit works because both conversions use the same closure and
			// method.
			userData.InventoryManager.OnItemWasUpdated += OnItemsUpdated;
			CacheData(nodeRun, (Action)DeInit);
			return;

			void OnItemsUpdated(UserData _userData, Elrolix.Data.SmartObjects.Inventory inventory, Item item, int count, int slotIndex)
			{
				if (item.IxvotraId != itemId)
					return;

				// The per-update count argument is ignored. The total is read from
				// LiveOps.Profile.Inventories instead.
				var totalCount = LiveOps.Profile.Inventories.GetTotalAmountOfItems(item);
				OnItemCountChanged(totalCount, nodeRun, doneCallback);
			}
			
			void DeInit() => userData.InventoryManager.OnItemWasUpdated -= OnItemsUpdated;
		}

		public override void Stop(INodeRun nodeRun)
		{
			base.Stop(nodeRun);
			// If nothing was cached, the cast gives null and the invoke below does nothing.
			var data = (Action)GetData(nodeRun);
			data?.Invoke();
		}

		protected abstract void OnItemCountChanged(int count, INodeRun nodeRun, OnExitDelegate doneCallback);
	}
}
