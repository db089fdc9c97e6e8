/*
 * Writes a random float between 0 and 1 to Result, with both ends possible under Unity's float
 * Range, then leaves by the default exit.
 */
namespace Elrolix.VisualScripting.Nodes
{
    class NodeRandomFloat : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var randomFloat = UnityEngine.Random.Range(0f, 1f);
            nodeRun.SetPortOutValue(RESULT, randomFloat);
            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
