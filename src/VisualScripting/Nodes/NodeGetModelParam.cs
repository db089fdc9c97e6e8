/*
 * Looks up a model by id and outputs it on RESULT, or the value at PATH inside it when PATH is not
 * empty. An unknown id outputs null. The node always continues.
 */
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.SmartObjects;
// ReSharper disable once RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeGetModelParam : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var id = nodeRun.GetStringInputByPortName(ID);
			var path = nodeRun.GetStringInputByPortName(PATH);
			var model = DataManager.GetModelByIxvotraId<BaseModel>(id);
			nodeRun.SetPortOutValue(RESULT, string.IsNullOrEmpty(path) || model == null ? model : Utils.GetObjectParam(model, path));
			base.Run(portEnter, nodeRun, doneCallback);
		}
	}
}
