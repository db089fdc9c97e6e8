/*
 * Waits until a numeric field of a stored object satisfies Compare against the Value input, then
 * calls EventTriggered. The object is loaded by ID and the field at PATH is tested immediately. On
 * a miss, OnValueChanged subscribes to that field and re-tests each new value. Stop runs the
 * unsubscribe action kept through CacheData, and subclasses supply only Compare.
 */
using System;
using Elrolix.Data;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal abstract class NodeFieldNumberWaitBase : EventNodeLogicBase
	{
		protected abstract bool Compare(decimal left, decimal right);

		public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			base.RunInnerLogic(portEnter, nodeRun, doneCallback);

			var id = nodeRun.GetStringInputByPortName(ID);
			var path = nodeRun.GetStringInputByPortName(PATH);

			SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
			{
				// A failed load is only logged, and nothing is subscribed.
				if (parentData == null)
				{
					IxvotraLogger.Critical($"FieldNumberWait: parentData failed to load by {id}");
					return;
				}

				decimal right = nodeRun.GetNumberInputByPortName("Value");
				// Convert.ToDecimal accepts any numeric field type, so an int field holding 7
				// compares as 7m.
				decimal left = Convert.ToDecimal(parentData.GetStorageValue(path));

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
					left = Convert.ToDecimal(newValue);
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
