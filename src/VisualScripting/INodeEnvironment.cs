/*
 * Defines the contracts a visual-script node uses to reach its runtime. INodeEnvironment answers
 * port connection queries and fetches port values asynchronously through a PortValueDelegate. It
 * also reads and writes variables, system variables and guid-keyed storage objects. GetUserData
 * hands out an IUserScriptEnvironment, which exposes the profile, inventory, test variants,
 * segment checks and script launching. That environment also exposes an IScriptSmartManager for
 * offer, offer-group and event control and for purchase subscriptions. Script completion is
 * reported through the two exit delegates.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data.Migration;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.LiveOps.InAppReview;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.SmartObjects;
using Elrolix.VisualScripting.Interfaces;
using Newtonsoft.Json;
using IxvotraSDK.Utils;

namespace Elrolix.VisualScripting
{
	/// <summary>
	/// Receives the value once it is available; GetOutputValueAsync uses it instead of returning a
	/// value.
	/// </summary>
	internal delegate void PortValueDelegate(object value);

	internal interface INodeEnvironment
    {
		bool IsPortFromConnected(Port port);
		bool IsPortToConnected(Port port);
		void GetOutputValueAsync(Port portIn, PortValueDelegate callback);
		void Reset();
		void Reset(ScriptExecutable scriptExecutable);
		string GetVariableValue(string variableId);
		object GetStorageObject(string guid);
		string GetScriptId();
		string GetLauncherId();
		String GetParentNodeId();
		/// <summary>
		/// Objects are stored with a port name and a guid, but reading and deleting use the guid
		/// alone.
		/// </summary>
		void SetStorageObject(string portName, string guid, object obj);
		bool HasAnyVariable(string variableId);
		void DeleteStorageObject(string guid);
		void DeleteVariable(string variableId);
		void SetVariableValue(string variableId, string variableValue);
		String GetSystemVariableValue(string variableId);
		void SetSystemVariableValue(string variableId, string variableValue);
		IUserScriptEnvironment GetUserData();
    }

	internal interface IUserScriptEnvironment
	{
		IScriptSmartManager SmartManagerScript { get; }
		string EnvId { get; }
		Data.SmartObjects.IxvotraProfile Profile { get; }
		InventoryManager InventoryManager { get; }
		ABTestVariant GetTestVariant(ABTest test);
		bool IsInSegment(SegmentOption segment);
		string RelaunchScript(ScriptNode script, ScriptState scriptState, OnExitDelegate onExit, OnExitDelegatePublic onExitPublic);
		void RunScript(ScriptNode scriptNode, OnExitDelegatePublic onExit, Dictionary<string, object> inputs);
		void ActivateMultiplier(float multiplier);
		void ResetMultiplier();
	}

	internal interface IScriptSmartManager
	{
		void Reset();
		bool HasGameOffer(string instanceId);
		bool HasGameOfferGroup(string instanceId);
		string ActivateOffer(GameOffer gameOffer, float discount, string gameEventId, string nodeId, string[] attachments);
		string ActivateOfferGroup(GameOfferGroup gameOfferGroup, string gameEventId, string[] attachments);
		/// <summary>
		/// Omitting wasPurchased passes false; the group variant below has the same default.
		/// </summary>
		bool DeactivateOffer(string instanceId, bool wasPurchased = false);
		bool DeactivateOfferGroup(string instanceId, bool wasPurchased = false);
		void ForceStopEvent(GameEvent gameEvent);
		
		void SubscribeNewAnyPurchase(Action<Server.UserData, PurchaseBase> callback);
		void UnsubscribeNewAnyPurchase(Action<Server.UserData, PurchaseBase> callback);
	}

	/// <summary>
	/// Both parameters are optional: a bare call passes a null exit and cleanUp set to true.
	/// </summary>
	internal delegate void OnExitDelegate(PortExit exit = null, bool cleanUp = true);
	/// <summary>
	/// The public counterpart names the exit by string and carries outputs as name-to-value pairs.
	/// </summary>
	public delegate void OnExitDelegatePublic(string exit, Dictionary<string, object> outputs);	
}
