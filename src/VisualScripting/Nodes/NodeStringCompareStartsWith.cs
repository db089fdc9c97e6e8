/*
 * Writes to RESULT whether STRING starts with SUB_STRING; a null or empty STRING gives false, and
 * "abc" with "ab" gives true.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeStringCompareStartsWith: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetStringInputByPortName(STRING);
			var b = nodeRun.GetStringInputByPortName(SUB_STRING);
			nodeRun.SetPortOutValue(RESULT, !string.IsNullOrEmpty(a) && a.StartsWith(b));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
