/*
 * Waits until a boolean field of a stored object satisfies Compare against the Value input, then
 * calls EventTriggered. After base.RunInnerLogic, the object is loaded by ID and the field at PATH
 * is checked at once. A match fires immediately. Otherwise OnValueChanged is subscribed to that
 * field and re-checks on every update. Stop invokes the unsubscribe action stored through
 * CacheData, and subclasses supply only Compare.
 */
using System;
using Elrolix.Data;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal abstract class NodeFieldBoolWaitBase : EventNodeLogicBase
	{
		protected abstract bool Compare(bool left, bool right);

		public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			base.RunInnerLogic(portEnter, nodeRun, doneCallback);

			var id = nodeRun.GetStringInputByPortName(ID);
			var path = nodeRun.GetStringInputByPortName(PATH);

			SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
			{
				// A failed load is only logged, and no subscription is made.
				if (parentData == null)
				{
					IxvotraLogger.Critical($"FieldBoolWait: parentData failed to load by {id}");
					return;
				}

				// Value is read once here, and every later update is compared against this same
				// value.
				bool right = nodeRun.GetBoolInputByPortName("Value");
				bool left = (bool) parentData.GetStorageValue(path);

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
					left = (bool) newValue;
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
