/*
 * Outputs the number of elements in the list on COUNT. When the list is missing, it logs and
 * leaves COUNT unset, but still completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetListSize : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
	        if (list == null)
	        {
		        IxvotraLogger.Critical("NodeGetListSize: no list");
	        }
	        else
	        {
		        nodeRun.SetPortOutValue(COUNT, list.Count);
	        }
	        onCompleted?.Invoke();
        }
    }
}
