/*
 * Rounds VALUE to the nearest multiple of MULTIPLIER, with halves rounded away from zero, and
 * writes the result to RESULT.
 */
using System;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeMRound: NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var a = nodeRun.GetNumberInputByPortName(VALUE);
			var b = nodeRun.GetNumberInputByPortName(MULTIPLIER);
			
			// Any multiplier below 1e-12, including zero and negatives, is logged and replaced by
			// 1.
			if(b < 0.000000000001m)
			{
				IxvotraLogger.Critical("NodeMRound: can't divide by zero");
				b = 1;
			}

			// Example: 7 and 5 give 7/5 = 1.4, which rounds to 1, so the result is 5; 7.5 gives
			// 1.5, which rounds to 2, so 10.
			var result = Math.Round(a / b, MidpointRounding.AwayFromZero) * b;
			
			nodeRun.SetPortOutValue(RESULT, result);
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
