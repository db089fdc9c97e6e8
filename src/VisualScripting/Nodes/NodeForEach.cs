/*
 * Runs the BODY exit once for each list element, in order. Before each run it outputs the element,
 * its index and the list handle. After the loop, onCompleted lets the node continue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeForEach : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
	        if (list == null)
	        {
		        IxvotraLogger.Critical("NodeForEach: no list");
	        }
	        else
	        {
		        // list.Count is read again on every pass, not cached before the loop.
		        for (var i = 0; i < list.Count; ++i)
		        {
			        IterItem(list[i], i, nodeRun, doneCallback);
		        }
	        }

	        onCompleted?.Invoke();
        }

        private void IterItem(object item, int index, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var oldlist = nodeRun.GetStringInputByPortName(LIST);
            
            // Simple values go out as they are. Any other object is stored under a new guid for
            // each iteration, and that guid is output.
            if (Utils.IsSimpleType(item))
            {
	            nodeRun.SetPortOutValue(ITEM, item);
            }
            else
            {
	            var guid = Guid.NewGuid().ToString();
	            nodeRun.SetObject(ITEM, guid, item);
	            nodeRun.SetPortOutValue(ITEM, guid);
            }

            nodeRun.SetPortOutValue(INDEX, index);
            // LIST is output again on every iteration with the input's string value.
            nodeRun.SetPortOutValue(LIST, oldlist);
            RunExit(nodeRun, doneCallback, BODY);
        }
    }
}
