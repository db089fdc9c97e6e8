/*
 * Receives notice when an item is added to or removed from an inventory, with amount and slot
 * index. Because the inventory is passed in, one implementer can watch several inventories.
 */
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.Core;
using Elrolix.Models.SmartObjects;
using Elrolix.SmartObjects.Conditions;
using Elrolix.VisualScripting.Nodes;
using Newtonsoft.Json;
using Teldetor.Extensions;

namespace Elrolix.SmartObjects
{
	internal interface IInventory
	{
		void NewItemWasAdded(Inventory inventory, Item item, int amount, int slotIndex);
		void ItemWasRemoved(Inventory inventory, Item item, int amount, int slotIndex);
	}
}
