/*
 * Fires the event when the field at PATH on a stored object changes. After the object loads by ID,
 * a simple-typed field is compared with the value kept in the node's Cache output. The first run
 * stores that value, and a later run that finds a different value fires at once. Otherwise the
 * node subscribes to updates of the field and, when the value is a BaseData, to changes inside it.
 * Stop runs the stored action that removes both subscriptions.
 */
using System;
using Elrolix.Data;
using Elrolix.Models.LogicGraph;
using Elrolix.VisualScripting;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeOnFieldChanged: EventNodeLogicBase
	{
		public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			base.RunInnerLogic(portEnter, nodeRun, doneCallback);

			var id = nodeRun.GetStringInputByPortName(ID);
			var path = nodeRun.GetStringInputByPortName(PATH);

			SmartStorage.LoadSmartObject(nodeRun.GetEnvironment().GetUserData().EnvId, id, null, parentData =>
			{
				if (parentData == null)
				{
					IxvotraLogger.Critical($"NodeOnFieldСhanged: parentData failed to load by {id}");
					return;
				}

				var item = parentData.GetStorageValue(path);
				// A null field neither fires nor subscribes.
				if(item==null) return;
				
				if (Utils.IsSimpleType(item))
				{
					var cache = nodeRun.GetOutputByPortName("Cache");
					if (cache == null)
					{
						nodeRun.SetPortOutValue("Cache", item);
					}
					else
					{
						// An equal cached value falls through to subscribing.
						if (!Utils.Equal(cache, item))
						{
							EventTriggered(nodeRun, doneCallback);
							return;
						}
					}
				}

				if (item is BaseData baseData)
				{
					baseData.SubscribeForChanges(OnChanged);
				}

				parentData.SubscribeForFieldUpdate(path, OnValueChanged);
				CacheData(nodeRun, () =>
				{
					if (item is BaseData data)
					{
						data.UnsubscribeFromChanges(OnChanged);
					}

					parentData.UnsubscribeFromFieldUpdate(path, OnValueChanged);
				});

				return;

				void OnValueChanged(ParentBaseData parentBaseData, object newValue)
				{
					OnChanged();
				} 

				void OnChanged(bool canWait = false)
				{
					EventTriggered(nodeRun, doneCallback);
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
