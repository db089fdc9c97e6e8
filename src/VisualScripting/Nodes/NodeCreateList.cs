/*
 * Creates an empty list and stores it in the run under a new guid. It outputs that guid on LIST,
 * so later list nodes pass the guid around and not the object.
 */
using System;
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeCreateList : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var list = new List<object>();
            var guid = Guid.NewGuid().ToString();

            nodeRun.SetObject(LIST, guid, list);
            nodeRun.SetPortOutValue(LIST, guid);

            base.Run(portEnter, nodeRun, doneCallback);
        }
    }
}
