/*
 * Outputs Payments.TotalSpend from the profile in the run environment's user data on RESULT, then
 * continues.
 */
using Elrolix.Data.SmartObjects;
// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeGetTotalSpend : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var profile = nodeRun.GetEnvironment().GetUserData().Profile;
            nodeRun.SetPortOutValue(RESULT, profile.Payments.TotalSpend);
            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
