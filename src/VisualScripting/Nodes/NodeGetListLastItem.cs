/*
 * Supplies Count-1 as the index to the base element lookup, resolving the list itself because it
 * runs before that lookup.
 */
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetListLastItem : NodeGetListItemAtIndex
    {
        protected override int GetItemIndex(INodeRun nodeRun)
        {
	        var obj = nodeRun.GetObjectInputByPortName<object>(LIST);
	        var list = nodeRun.GetSmartListFromObject(obj);
	        
	        if (obj == null)
	        {
		        // list is assigned in the callback only if it runs before the null check below.
		        // Otherwise the method logs and returns 0.
		        nodeRun.GetSmartObjectInputByPortNameAsync(LIST, smartList =>
		        {
			        list = nodeRun.GetSmartListFromObject(smartList);
		        });
	        }

	        if (list == null)
	        {
		        IxvotraLogger.Critical("NodeGetListLastItem: no list");
	        }
	        else
	        {
		        // An empty list gives -1, which the caller rejects as out of bounds.
		        return list.Count - 1;
	        }

	        return 0;
        }
    }
}
