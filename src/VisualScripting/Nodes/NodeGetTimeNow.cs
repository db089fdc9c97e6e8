// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
    /// <summary>
    /// Outputs IxvotraTime.GetAdminTime() cast to int on RESULT, then continues.
    /// </summary>
    internal class NodeGetTimeNow : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            nodeRun.SetPortOutValue(RESULT, (int)IxvotraTime.GetAdminTime());
            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
