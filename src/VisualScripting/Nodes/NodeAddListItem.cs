/*
 * Adds an item to the resolved list, either at INDEX or at the end when INDEX is -1. It then
 * outputs the LIST input's string on RESULT and completes, even if the add failed.
 */
using System;
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeAddListItem : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
            if (list == null)
            {
                IxvotraLogger.Critical("NodeAddListItem: no list");
            }
            else
            {
                var index = nodeRun.GetIntInputByPortName(INDEX);
                var item = nodeRun.GetObjectInputByPortName<object>(ITEM);
                // If the port holds no object, its string value is used, so plain values can be
                // added too.
                if(item == null)
                    item = nodeRun.GetStringInputByPortName(ITEM);
                
                if (item == null)
                {
                    IxvotraLogger.Critical("NodeAddListItem: no item to add");
                }
                else
                {
                    // The valid range is -1 to Count. Example: with 3 elements, index 3 inserts at
                    // the end, index 4 is logged and nothing is added.
                    if (index < -1 || index > list.Count)
                    {
                        IxvotraLogger.Critical($"NodeAddListItem: index {index} is out of bound, list size is {list.Count}");
                    }
                    else if (index == -1)
                    {
                        list.Add(item);
                    }
                    else
                    {
                        list.Insert(index, item);
                    }
                }
            }

            // RESULT carries the list's string handle, such as the guid NodeCreateList outputs,
            // and not the list object.
            var listport = nodeRun.GetStringInputByPortName(LIST);
            nodeRun.SetPortOutValue(RESULT, listport);
            onCompleted?.Invoke();
        }
    }
}
