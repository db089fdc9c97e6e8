/*
 * Sends execution to an exit that matches the user's A/B test variant. Each input port from index
 * 1 on holds a variant id. The first port i whose value equals the variant's id exits through
 * "Exit_i". If there is no variant or no port matches, the node falls back to base.Run.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.Localization;
using Elrolix.Models;
using Elrolix.Models.SmartObjects.Analytics;

// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeABTest : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var id = nodeRun.GetStringInputByPortName(VALUE);
            var abtest = DataManager.GetModelByIxvotraId<ABTest>(id);
            
            var node = nodeRun.GetNode();
            var exitPortNum = 0;

            var variant = nodeRun.GetEnvironment().GetUserData().GetTestVariant(abtest);

            if (variant != null)
            {
                // Get Exit Port Num by Input Port
                var inputs = node.Input;
                var variantId = variant.IxvotraId;
                // Index 0 is never compared, so exitPortNum 0 can mean "no match". Example: if the
                // variant id equals the value of input 2, the node exits through Exit_2.
                for (var i = 1; i < inputs.Length; i++)
                {
                    var portIn = inputs[i];
                    var portName = portIn.Name;
                    if (nodeRun.GetStringInputByPortName(portName) == variantId)
                    {
                        exitPortNum = i;
                        break;
                    }
                }
            }

            // Runs when there is no variant or no port value equals its id.
            if (exitPortNum == 0)
            {
                base.Run(portEnter, nodeRun, doneCallback);
                return;
            }
                        
            var portExit = nodeRun.GetNode().GetPortExitByName($"Exit_{exitPortNum}");
            doneCallback?.Invoke(portExit, true);
        }
    }
}
