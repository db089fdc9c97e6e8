/*
 * Removes the element at INDEX from the resolved list and outputs the LIST input's string on
 * RESULT. The node completes even after a logged error.
 */
using System;
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeRemoveListItem : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
	        if (list != null)
	        {
		        var index = nodeRun.GetIntInputByPortName(INDEX);
		        // The valid range is 0 to Count-1. Example: with 2 elements, index 2 is logged and
		        // the list is unchanged.
		        if (index < 0 || index >= list.Count)
			        IxvotraLogger.Critical($"NodeRemoveListItem: index {index} is out of bound, list size is {list.Count}");
		        else
			        list.RemoveAt(index);
	        }
	        else
	        {
		        IxvotraLogger.Critical("NodeRemoveListItem: no list");
	        }

	        var obj = nodeRun.GetInputByPortName(LIST)?.ToString();
	        nodeRun.SetPortOutValue(RESULT, obj);
	        onCompleted?.Invoke();
        }
    }
}
