/*
 * Compares the VALUE input with the numbered Case_i inputs and leaves through Exit_i for the first
 * match. When nothing matches, it continues through base.Run. Numbers and strings each have their
 * own comparison; any other type is logged and treated as no match.
 */
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeConditionSwitch: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var value = nodeRun.GetInputByPortName(VALUE);

			var node = nodeRun.GetNode();
			var inputs = node.Input;
			// Index 0 means no match, and the loops start at 1, so a node with four inputs checks
			// Case_1 to Case_3.
			var index = 0;

			switch (System.Type.GetTypeCode(value?.GetType()))
			{
				case System.TypeCode.Int32:
				case System.TypeCode.Int64:
				case System.TypeCode.Decimal:
					// Int64 and decimal values are converted to Int32 before comparing, so 5.0m
					// matches a case of 5.
					var numberValue = System.Convert.ToInt32(value);
					for(var i = 1; i < inputs.Length; ++i)
					{
						var port = $"Case_{i}";
						if(nodeRun.GetIntInputByPortName(port) == numberValue)
						{
							index = i;
							break;
						}
					}
					break;
				case System.TypeCode.String:
					var stringValue = (string)value;
					for(var i = 1; i < inputs.Length; ++i)
					{
						var port = $"Case_{i}";
						if(nodeRun.GetStringInputByPortName(port) == stringValue)
						{
							index = i;
							break;
						}
					}
					break;
				// A null VALUE also lands here, because Type.GetTypeCode(null) returns
				// TypeCode.Empty.
				default:
					IxvotraLogger.Critical("UNSUPPORTED SWITCH TYPE " + value?.GetType());
					break;
			}
			
			if(index==0)
			{
				base.Run(portEnter, nodeRun, doneCallback);
				return;
			}
			
			// A match on Case_2 leaves through Exit_2.
			var portExitName = $"Exit_{index}";
			var portExit = nodeRun.GetNode().GetPortExitByName(portExitName);
			doneCallback?.Invoke(portExit);
		}
	}
}
