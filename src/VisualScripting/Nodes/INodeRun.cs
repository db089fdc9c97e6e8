/*
 * Gives a running node typed reads of its input ports, output and storage writes, and links back
 * to its environment and node definition.
 */
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
	internal interface INodeRun
    {
		void SetPortOutValue(string portName, object value);
		int GetIntInputByPortName(string portName);
		bool GetBoolInputByPortName(string portName);
		decimal GetNumberInputByPortName(string portName);
		string GetStringInputByPortName(string portName);
		string GetObjectInputByPortName(string portName);
		T GetObjectInputByPortName<T>(string portName);
		T GetStorageObjectByGuid<T>(string guid);

		/// <summary>
		/// Smart-object inputs arrive through a callback rather than a return value.
		/// </summary>
		void GetSmartObjectInputByPortNameAsync(string portName, System.Action<object> callback);
		List<object> GetSmartListFromObject(object obj);

		void SetObject(string portName, string guid, object obj);
		object GetInputByPortName(string portName);
		object GetOutputByPortName(string portName);

		INodeEnvironment GetEnvironment();
		BaseNode GetNode();

		bool GoalOnUnsynchronizedClock { get; set; }
    }
}
