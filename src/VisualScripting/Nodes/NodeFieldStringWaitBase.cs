/*
 * Waits until a string field of a stored object satisfies Compare against the Value input, then
 * calls EventTriggered. The object is loaded by ID and the field at PATH is checked at once. If
 * that check fails, OnValueChanged subscribes to the field and re-checks each update. Stop invokes
 * the unsubscribe action stored via CacheData, and subclasses supply only Compare.
 */
using System;
using Elrolix.Data;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal abstract class NodeFieldStringWaitBase : EventNodeLogicBase
	{
		protected abstract bool Compare(string left, string right);

		public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			base.RunInnerLogic(portEnter, nodeRun, doneCallback);

			var id = nodeRun.GetStringInputByPortName(ID);
			var path = nodeRun.GetStringInputByPortName(PATH);

			SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
			{
				// A failed load is only logged, and no subscription follows.
				if (parentData == null)
				{
					IxvotraLogger.Critical($"FieldStringWait: parentData failed to load by {id}");
					return;
				}

				string right = nodeRun.GetStringInputByPortName("Value");
				// The as cast yields null for a missing or non-string field, and string.Equals
				// treats two nulls as equal.
				string left = parentData.GetStorageValue(path) as string;

				if (Compare(left, right))
				{
					EventTriggered(nodeRun, doneCallback);
					return;
				}
				
				parentData.SubscribeForFieldUpdate(path, OnValueChanged);
				CacheData(nodeRun, () =>
				{
					parentData.UnsubscribeFromFieldUpdate(path, OnValueChanged);
				});

				return;

				void OnValueChanged(ParentBaseData parentBaseData, object newValue)
				{
					left = newValue as string;
					if (Compare(left, right))
					{
						EventTriggered(nodeRun, doneCallback);
					}
				}
			});
		}

		public override void Stop(INodeRun nodeRun)
		{
			base.Stop(nodeRun);
			((Action) GetData(nodeRun))?.Invoke();
		}
	}
}
