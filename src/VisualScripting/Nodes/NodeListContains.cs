/*
 * Sets RESULT to whether the list holds the ELEMENT input, stopping at the first match. A null
 * element gives false, and a missing list leaves RESULT unset.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeListContains : NodeListAbstract
    {
        protected override void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted)
        {
            if (list == null)
            {
                IxvotraLogger.Critical("NodeGetListItemAtIndex: no list");
            }
            else
            {
                var item = nodeRun.GetInputByPortName(ELEMENT);
                var result = false;
                if (item != null)
                {
                    foreach (var obj in list)
                    {
                        // A model matches when its IxvotraId equals the raw input, so passing an
                        // id string finds the model.
                        if (obj is BaseModel baseModel)
                        {
	                        if (Equals(baseModel.IxvotraId, item))
	                        {
		                        result = true;
		                        break;
	                        }
                        }
                        
                        if (obj is BaseData baseData)
                        {
	                        var baseDataToCheck = nodeRun.GetObjectInputByPortName<object>(ELEMENT);
	                        // Data objects are compared by their JSON text against the ELEMENT
	                        // object input, so separate instances with the same serialized fields
	                        // match.
	                        var s1 = JsonConvert.SerializeObject(baseData);
	                        var s2 = JsonConvert.SerializeObject(baseDataToCheck);
	                        if (s1 == s2)
	                        {
		                        result = true;
		                        break;
	                        }
                        }

                        // This general check runs for every entry, including models and data that
                        // did not match above.
                        if (Utils.Equal(item, obj))
                        {
	                        result = true;
	                        break;
                        }
                    }
                }

                nodeRun.SetPortOutValue(RESULT, result);
            }
            onCompleted?.Invoke();
        }
    }
}
