/*
 * Picks a random index for the base element lookup. Unity's integer Random.Range excludes the max,
 * so the index falls in 0 to Count-1.
 */
using System;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetRandomItem : NodeGetListItemAtIndex
    {
        protected override int GetItemIndex(INodeRun nodeRun)
        {
	        var obj = nodeRun.GetObjectInputByPortName<object>(LIST);
	        var list = nodeRun.GetSmartListFromObject(obj);
	        
	        if (obj == null)
	        {
		        nodeRun.GetSmartObjectInputByPortNameAsync(LIST, smartList =>
		        {
			        list = nodeRun.GetSmartListFromObject(smartList);
		        });
	        }

	        if (list == null)
	        {
		        IxvotraLogger.Critical("NodeGetListLastItem: no list");
		        // -1 makes the caller log an out-of-bounds index and skip ITEM.
		        return -1;
	        }

	        // For an empty list, Range(0, 0) returns 0, which the caller then rejects because 0 >=
	        // Count.
	        var index = UnityEngine.Random.Range(0, list.Count);
	        return index;
        }
    }
}
