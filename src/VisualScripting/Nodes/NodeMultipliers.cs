/*
 * Two nodes change the user data's multiplier: one activates it with the MULTIPLIER number input
 * narrowed to float, and the other resets it. Both then continue through RunExit rather than base
 * Run.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeActivateMultiplier : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
	        var value = nodeRun.GetNumberInputByPortName(MULTIPLIER);
	        nodeRun.GetEnvironment().GetUserData().ActivateMultiplier((float)value);
	        RunExit(nodeRun, doneCallback);
        }
    }
    
    internal class NodeResetMultiplier : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
	        nodeRun.GetEnvironment().GetUserData().ResetMultiplier();
	        RunExit(nodeRun, doneCallback);
        }
    }
}
