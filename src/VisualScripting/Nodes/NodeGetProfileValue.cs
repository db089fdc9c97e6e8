/*
 * Loads a smart object by id for the user's environment and reads the value at PATH. Null or
 * simple values go out on RESULT directly. Complex values go out as a full-path string built from
 * the id and path, so later nodes can fetch them again.
 */
using Elrolix.Data;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.SmartObjects;
// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetProfileValue : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var id = nodeRun.GetStringInputByPortName(ID);
            var path = nodeRun.GetStringInputByPortName(PATH);

            // Returns without base.Run, so a missing input stops the flow at this node.
            if (id == null || path == null)
            {
                IxvotraLogger.Critical("GET: Missing Id or Path: " + id + " " + path);
                return;
            }
            
            SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
            {
                if (parentData != null)
                {
                    var result = parentData.GetStorageValue(path);
                    if (result == null || Utils.IsSimpleType(result))
                    {
                        nodeRun.SetPortOutValue(RESULT, result);
                    }
                    else
                    {
                        // The complex value itself is not output. The reference string from
                        // Utils.CreateSmartObjectFullPath is output instead.
                        var fullPath = Utils.CreateSmartObjectFullPath(id, path);
                        nodeRun.SetPortOutValue(RESULT, fullPath);
                    }
                }
                else
                {
                    IxvotraLogger.Critical("GET: parentData failed to load by " + id);
                }

                // base.Run is reached inside the load callback on both branches, so the node moves
                // on only after the load has finished, whether it succeeded or not.
                Continue(parentData);
                return;

                void Continue(ParentBaseData parentData1)
                {
                    base.Run(portEnter, nodeRun, doneCallback);
                }
            });
        }
    }
}
