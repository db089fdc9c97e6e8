/*
 * Removes COUNT units of the item with the given id from the profile inventories and then
 * continues. A non-positive count, a null id or an unknown item is logged as critical and returns
 * before base.Run.
 */
using Elrolix.Models.SmartObjects;
// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeRemoveInventoryItem : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var itemId = nodeRun.GetStringInputByPortName(ITEM);
            var count = nodeRun.GetIntInputByPortName(COUNT);
            
            // The count is checked first, so 0 is reported even if the item is also missing.
            if (count <= 0)
            {
                IxvotraLogger.Critical($"RemoveInventoryItem: Count cannot be negative or zero: {count}");
                return;
            }
            
            if (itemId == null)
            {
                IxvotraLogger.Critical("RemoveInventoryItem: Missing Item: " + itemId);
                return;
            }

            var item = DataManager.GetModelByIxvotraId<Item>(itemId);
            if (item == null)
            {
                IxvotraLogger.Critical("RemoveInventoryItem: Missing Item: " + itemId);
                return;
            }

            // At this point count is at least 1 and item is a loaded model.
            LiveOps.Profile.Inventories.RemoveItems(item, count);
            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
