using System;
using System.Collections.Generic;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Localization;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Player;
using Elrolix.SmartObjects;
// ReSharper disable once RedundantUsingDirective
// ReSharper disable once CheckNamespace

namespace Elrolix.VisualScripting.Nodes
{
    /// <summary>
    /// Graph node that outputs a model plus one value per "Param_x" input port, written to the
    /// matching "Output_x" port.
    /// </summary>
    internal class NodeGetModel : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var id = nodeRun.GetStringInputByPortName(ID);

            // A null result means the id is not a smart-object full path, so it is treated as a
            // document id and handled synchronously.
            var smartObjPaths = Utils.GetSmartObjectPathsFromFullPath(id);
            if (smartObjPaths == null)
            {
                RunDocumentsLogic(nodeRun, id);
                // Only the document branch continues here; the smart-object branch continues from
                // inside its load callback.
                base.Run(portEnter, nodeRun, doneCallback);
            }
            else
            {
                RunSmartObjectsLogicAsynch(portEnter, nodeRun, doneCallback, smartObjPaths);
            }
        }

        /// <summary>
        /// Looks the model up by id, falling back to run storage, then resolves each Param_x path
        /// against it.
        /// </summary>
        private void RunDocumentsLogic(INodeRun nodeRun, string ixvotraId)
        {
            object model = DataManager.GetModelByIxvotraId<BaseModel>(ixvotraId);
            if (model == null)
            {
                // Try to get him from Storage
                model = nodeRun.GetStorageObjectByGuid<object>(ixvotraId);
            }

            nodeRun.SetPortOutValue(RESULT, model);

            foreach (var portIn in nodeRun.GetNode().Input)
            {
                if (portIn.Name.Contains("Param_"))
                {
                    // The index is whatever follows the last underscore, so "Param_3" gives 3; a
                    // non-numeric suffix makes int.Parse throw.
                    var paramIndex = int.Parse(portIn.Name.Substring(portIn.Name.LastIndexOf('_') + 1)); // Param_(x) get x from the port name
                    var outPortName = $"Output_{paramIndex}";
                    if (nodeRun.GetNode().GetPortOutByName(outPortName) == null)
                    {
                        IxvotraLogger.Critical("NodeGetModel: can't find matched output port for input port " + portIn.Name);
                        // Returning here skips every remaining parameter port, not just this one.
                        return;
                    }

                    var valuePath = portIn.Value.ToString();
                    if (string.IsNullOrEmpty(valuePath))
                    {
                        IxvotraLogger.Critical("NodeGetModel: empty path in port " + portIn.Name);
                        return;
                    }

                    // Get the value by path and set it on the port out.
                    var value = Utils.GetObjectParam(model, valuePath);

                    // If it's simple type - just set without any special checks
                    if (value == null || Utils.IsSimpleType(value))
                    {
                        nodeRun.SetPortOutValue(outPortName, value);
                        continue;
                    }

                    //Check if it's a localized string and specific case for it
                    if (value is LocalizedString localizedString)
                    {
                        nodeRun.SetPortOutValue(outPortName, localizedString.Key);
                        continue;
                    }

                    // For a path "a.b.c" this inserts before the last segment, giving
                    // "a.b.ixvotraIdc"; with no dot (-1) it prefixes the whole path.
                    var lastDotIndex = valuePath.LastIndexOf('.');
                    var pathWithId = valuePath.Insert(lastDotIndex + 1, "ixvotraId");
                    var id = Utils.GetObjectParam(model, pathWithId);

                    // When the nested object yields an id, the id is output instead of the object
                    // itself.
                    if (id != null)
                    {
                        // If this is an array or list - create copy and set copy's guid to the port out.
                        if (id.GetType().IsArray)
                        {
                            CreateCopyOfList(nodeRun, id, outPortName);
                        }
                        // Else just set the model's guid in the port out
                        else
                        {
                            nodeRun.SetPortOutValue(outPortName, id);
                        }
                    }
                    else
                    {
                        // If this is an array or list - create copy and set copy's guid to the port out.
                        if (value.GetType().IsArray)
                        {
                            CreateCopyOfList(nodeRun, value, outPortName);
                        }
                        // Else - store the object under a new guid and set the guid as a port out value
                        else
                        {
                            // Non-simple values travel between nodes as a guid key into run
                            // storage rather than as the object.
                            var guid = Guid.NewGuid().ToString();
                            nodeRun.SetObject(outPortName, guid, value);
                            nodeRun.SetPortOutValue(outPortName, guid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the smart object asynchronously; outputs are set and the graph continues inside
        /// the callback.
        /// </summary>
        private void RunSmartObjectsLogicAsynch(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback, ProfileFullPath smartObjPaths)
        {
            var id = smartObjPaths.Profile;
            var path = smartObjPaths.Path;
            
            SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
            {
                if (parentData != null)
                {
                    var result = parentData.GetStorageValue(path);

                    nodeRun.SetPortOutValue(RESULT, result);

                    foreach (var portIn in nodeRun.GetNode().Input)
                    {
                        if (portIn.Name.Contains("Param_"))
                        {
                            var paramIndex = int.Parse(portIn.Name.Substring(portIn.Name.LastIndexOf('_') + 1)); // Param_(x) get x from the port name
                            var outPortName = $"Output_{paramIndex}";
                            if (nodeRun.GetNode().GetPortOutByName(outPortName) == null)
                            {
                                IxvotraLogger.Critical("NodeGetModel: can't find matched output port for input port " + portIn.Name);
                                break;
                            }

                            var valuePath = portIn.Value.ToString();
                            var fullPath = Utils.GetSmartObjectPathsFromFullPath(valuePath);
                            
                            // A value that does not parse as a full path is logged as an empty
                            // path and stops parameter processing.
                            if (fullPath == null)
                            {
                                IxvotraLogger.Critical("NodeGetModel: empty path in port " + portIn.Name);
                                break;
                            }

                            var pathInSmartObject = fullPath.Path;

                            // Get the value by path and set it on the port out.
                            var value = parentData.GetStorageValue(pathInSmartObject);

                            // If it's simple type - just set without any special checks
                            if (value == null || Utils.IsSimpleType(value))
                            {
                                nodeRun.SetPortOutValue(outPortName, value);
                                continue;
                            }

                            //Check if it's a localized string and specific case for it
                            if (value is LocalizedString localizedString)
                            {
                                nodeRun.SetPortOutValue(outPortName, localizedString.Key);
                                continue;
                            }

                            // Otherwise set full path value to the output
                            nodeRun.SetPortOutValue(outPortName, valuePath);
                        }
                    }
                }
                else
                {
                    IxvotraLogger.Critical("GET: parentData failed to load by " + id);
                }

                // Runs even when loading failed, so the graph still continues with no outputs set.
                Continue(parentData);
                return;

                void Continue(ParentBaseData parentData1)
                {
                    base.Run(portEnter, nodeRun, doneCallback);
                }
            });
        }

        /// <summary>
        /// Copies an array or enumerable into a new List&lt;object&gt;, stores it under a fresh
        /// guid and outputs the guid.
        /// </summary>
        private void CreateCopyOfList(INodeRun nodeRun, object listToCopy, string portName)
        {
            var guid = Guid.NewGuid().ToString();

            var listGenericType = typeof(Object);
            var listType = typeof(List<>).MakeGenericType(listGenericType);

            object list;
            if (listToCopy.GetType().IsArray)
            {
                var il = (System.Collections.IList)Activator.CreateInstance(listType);
                var arr = (Array)listToCopy;
                foreach (var item in arr)
                {
                    il.Add(item);
                }

                list = il;
            }
            else
            {
                // The non-array path relies on the List<object>(IEnumerable) constructor, so the
                // input must be enumerable of objects.
                list = Activator.CreateInstance(listType, listToCopy);
            }
            
            nodeRun.SetObject(portName, guid, list);
            nodeRun.SetPortOutValue(portName, guid);
        }
    }
}
