/*
 * Nodes that read, write, increment and decrement script variables, which the environment holds as
 * strings under the id from the INTERNAL_VARIABLE_ID input. Getters convert the stored value for
 * the VALUE port, and setters turn their input into the string they store. Every node then
 * continues through base Run.
 */
using Elrolix.Models.SmartObjects;
using System.Globalization;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeDecrementNumberVariable : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var guid = nodeRun.GetStringInputByPortName(INTERNAL_VARIABLE_ID);
			var oldValue = Utils.ToDecimal(nodeRun.GetEnvironment().GetVariableValue(guid));
			var delta = nodeRun.GetNumberInputByPortName(DELTA);
			// Invariant culture keeps the stored text using a dot, so "2.5" minus 1 is stored as
			// "1.5", never "1,5".
			nodeRun.GetEnvironment().SetVariableValue(guid, (oldValue - delta).ToString(CultureInfo.InvariantCulture));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
	
	/// <summary>
	/// Base for the getters: Run reads the raw stored value, and subclasses only decide how
	/// GetValueWithCorrectType converts it for the VALUE port.
	/// </summary>
	internal abstract class NodeGetVariable : NodeLogicBase
	{
		protected abstract object GetValueWithCorrectType(object variableValue);
		
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var guid = nodeRun.GetStringInputByPortName(INTERNAL_VARIABLE_ID);
			object value = nodeRun.GetEnvironment().GetVariableValue(guid);
			
			nodeRun.SetPortOutValue(VALUE, GetValueWithCorrectType(value));
			
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
	
	internal class NodeGetNumberVariable : NodeGetVariable
	{
		protected override object GetValueWithCorrectType(object variableValue)
		{
			return Utils.ToDecimal(variableValue);
		}
	}
	
	internal class NodeGetLongVariable : NodeGetVariable
	{
		/// <summary>
		/// Long variables come back as decimal too, the same as number variables.
		/// </summary>
		protected override object GetValueWithCorrectType(object variableValue)
		{
			return Utils.ToDecimal(variableValue);
		}
	}
	
	internal class NodeGetStringVariable : NodeGetVariable
	{
		protected override object GetValueWithCorrectType(object variableValue)
		{
			return variableValue;
		}
	}
	
	internal class NodeGetObjectVariable : NodeGetVariable
	{
		protected override object GetValueWithCorrectType(object variableValue)
		{
			return variableValue;
		}
	}
	internal class NodeGetBaseModelVariable : NodeGetStringVariable
	{
	}
	
	internal class NodeGetBooleanVariable : NodeGetVariable
	{
		protected override object GetValueWithCorrectType(object variableValue)
		{
			// Only the exact string "true" reads as true; "True", null or any other value gives
			// false, matching what NodeSetBooleanVariable stores.
			return Equals(variableValue, "true");
		}
	}

	internal class NodeIncrementNumberVariable : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var guid = nodeRun.GetStringInputByPortName(INTERNAL_VARIABLE_ID);
			var oldValue = Utils.ToDecimal(nodeRun.GetEnvironment().GetVariableValue(guid));
			var delta = nodeRun.GetNumberInputByPortName(DELTA);
			// Same as decrement but adding, so stored "2.5" with DELTA 1 becomes "3.5".
			nodeRun.GetEnvironment().SetVariableValue(guid, (oldValue + delta).ToString(CultureInfo.InvariantCulture));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}

	/// <summary>
	/// Setters share Run and differ only in how GetValue reads the VALUE port into the string to
	/// store.
	/// </summary>
	internal abstract class NodeSetVariable : NodeLogicBase
	{
		protected abstract string GetValue(INodeRun nodeRun, string portInName);

		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var guid = nodeRun.GetStringInputByPortName(INTERNAL_VARIABLE_ID);
			nodeRun.GetEnvironment().SetVariableValue(guid, GetValue(nodeRun, VALUE));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}

	/// <summary>
	/// Number and long values are stored as the string read from VALUE, with no numeric check here.
	/// </summary>
	internal class NodeSetNumberVariable : NodeSetStringVariable
	{
	}
	
	internal class NodeSetLongVariable : NodeSetStringVariable
	{
	}

	internal class NodeSetObjectVariable : NodeSetVariable
	{
		protected override string GetValue(INodeRun nodeRun, string portInName)
		{
			return  nodeRun.GetObjectInputByPortName(portInName);
		}
	}

	internal class NodeSetStringVariable : NodeSetVariable
	{
		protected override string GetValue(INodeRun nodeRun, string portInName)
		{
			return  nodeRun.GetStringInputByPortName(portInName);
		}
	}
	
	internal class NodeSetBaseModelVariable : NodeSetStringVariable
	{
	}
	
	internal class NodeSetBooleanVariable : NodeSetVariable
	{
		protected override string GetValue(INodeRun nodeRun, string portInName)
		{
			// Writes lowercase "true" or "false", the only forms the boolean getter reads as a
			// definite value.
			return nodeRun.GetBoolInputByPortName(portInName) ? "true" : "false";
		}
	}
}
