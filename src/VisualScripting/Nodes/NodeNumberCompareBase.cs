/*
 * Reads numeric inputs A and B, writes Compare(A, B) to RESULT and continues through base.Run.
 * Each subclass supplies only the comparison itself.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
    internal abstract class NodeNumberCompareBase : NodeLogicBase
	{
        protected abstract bool Compare(decimal left, decimal right);
		
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetNumberInputByPortName("A");
			var b = nodeRun.GetNumberInputByPortName("B");

			nodeRun.SetPortOutValue(RESULT, Compare(a, b));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
