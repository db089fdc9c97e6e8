/*
 * Reads ports A and B as strings, writes GetResult of them to Result and then leaves through the
 * default exit; subclasses only define GetResult.
 */
namespace Elrolix.VisualScripting.Nodes
{
    abstract class NodeStringOperation : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var left = nodeRun.GetStringInputByPortName(A);
            var right = nodeRun.GetStringInputByPortName(B);

            nodeRun.SetPortOutValue(RESULT, GetResult(left, right));
            base.Run(portEnter, nodeRun, doneCallback);
        }

        protected abstract string GetResult(string left, string right);
    }
}
