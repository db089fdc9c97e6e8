/*
 * Turns the LIST input into a list before the subclass logic runs. If the port already holds an
 * object, it is converted at once. Otherwise the list is loaded asynchronously and the subclass
 * runs in the callback. The onCompleted passed in calls base.Run, so a subclass must invoke it for
 * the node to continue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
	internal abstract class NodeListAbstract : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var obj = nodeRun.GetObjectInputByPortName<object>(LIST);
			var list = nodeRun.GetSmartListFromObject(obj);
   
			// If object was't loaded - start asynch loading
			if (obj == null)
			{
				// The subclass runs inside this callback, so nothing after Run can rely on the
				// list being loaded yet.
				nodeRun.GetSmartObjectInputByPortNameAsync(LIST, loaded =>
				{
					list = nodeRun.GetSmartListFromObject(loaded);
				
					ContinueLogicWhenEverythingIsLoaded(nodeRun, doneCallback, list, () =>
					{
						base.Run(portEnter, nodeRun, doneCallback);
					});
				});
			}
			else
			{
				ContinueLogicWhenEverythingIsLoaded(nodeRun, doneCallback, list, () =>
				{
					base.Run(portEnter, nodeRun, doneCallback);
				});
			}
		}

		protected abstract void ContinueLogicWhenEverythingIsLoaded(INodeRun nodeRun, OnExitDelegate doneCallback, List<object> list, Action onCompleted);
	}
}
