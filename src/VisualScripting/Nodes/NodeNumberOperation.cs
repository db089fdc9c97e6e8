/*
 * Shared base for two-operand number nodes: it reads numeric inputs A and B, writes GetResult(A,
 * B) to RESULT and continues through base.Run. Subclasses define only GetResult.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
    internal abstract class NodeNumberOperation: NodeLogicBase
	{
		protected abstract decimal GetResult(decimal left, decimal right);
		
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetNumberInputByPortName("A");
			var b = nodeRun.GetNumberInputByPortName("B");
			
			var result = GetResult(a, b);

			nodeRun.SetPortOutValue(RESULT, result);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
