/*
 * Empties the resolved list in place and outputs the LIST input's string form on RESULT. A missing
 * list is logged, but the node still completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeClearList : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
            if (list == null)
                IxvotraLogger.Critical("NodeClearList: no list");
            else
                list.Clear();

            var obj = nodeRun.GetInputByPortName(LIST)?.ToString();
            nodeRun.SetPortOutValue(RESULT, obj);
            onCompleted?.Invoke();
        }
    }
}
