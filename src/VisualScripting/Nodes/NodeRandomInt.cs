/*
 * Writes a random int from Min up to but excluding Max to Result, so Min 1 and Max 4 give 1, 2 or
 * 3, then takes the default exit.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeRandomInt : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var min = nodeRun.GetIntInputByPortName(MIN);
            var max = nodeRun.GetIntInputByPortName(MAX);
            var randomInt = UnityEngine.Random.Range(min, max);
            nodeRun.SetPortOutValue(RESULT, randomInt);
            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
