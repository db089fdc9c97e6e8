/*
 * Reads the element at the index that GetItemIndex returns; subclasses override GetItemIndex.
 * Simple values go out on ITEM directly, and other objects go out as a new guid. RESULT always
 * repeats the LIST input as a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetListItemAtIndex : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
	        if (list == null)
	        {
		        IxvotraLogger.Critical("NodeGetListItemAtIndex: no list");
	        }
	        else
	        {
		        var index = GetItemIndex(nodeRun);
		        // The valid range is 0 to Count-1. Example: with size 3, index 3 is logged and
		        // ITEM is left unset.
		        if (index < 0 || index >= list.Count)
		        {
			        IxvotraLogger.Critical($"NodeGetListItemAtIndex: index {index} is out of bound, list size is {list.Count}");
		        }
		        else
		        {
			        var item = list[index];
			        if (Utils.IsSimpleType(item))
			        {
				        nodeRun.SetPortOutValue(ITEM, item);
			        }
			        else
			        {
				        var guid = Guid.NewGuid().ToString();
				        nodeRun.SetObject(ITEM, guid, list[index]);
				        nodeRun.SetPortOutValue(ITEM, guid);
			        }
		        }
	        }

	        var obj = nodeRun.GetInputByPortName(LIST)?.ToString();
	        nodeRun.SetPortOutValue(RESULT, obj);
	        onCompleted?.Invoke();
        }

        /// <summary>
        /// By default the index comes from the INDEX port.
        /// </summary>
        protected virtual int GetItemIndex(INodeRun nodeRun)
        {
	        return nodeRun.GetIntInputByPortName(INDEX);
        }
    }
}
