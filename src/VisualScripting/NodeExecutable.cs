/*
 * Binds a node to the logic registered for its type in NodesManager. RunLogic and RunInnerLogic
 * first advance the state through the base class, then look up the logic and hand it this instance
 * with FinishLogic as the exit callback; only RunLogic raises the node-start event. Stopping from
 * outside runs the logic's Stop and turns any later finish into a no-op.
 */
using System;
using Elrolix.VisualScripting.Nodes;

namespace Elrolix.VisualScripting
{
    internal class NodeExecutable : BaseNodeExecutable
    {
        private readonly Node _node;
        
        public NodeExecutable(Node node, INodeEnvironment nodeEnvironment, OnExitDelegate onExit)
            :base(node, nodeEnvironment, onExit)
        {
            _node = node;
        }
        
        /// <summary>
        /// Each call replaces the state with a new NodeState, which base.CreateState then returns.
        /// </summary>
        public override NodeState CreateState()
        {
            _state = new NodeState();
            return base.CreateState();
        }

        public override void OnPreExit()
        {
            base.OnPreExit();
            NodesManager.GetNode(_node.Type)?.StopBeforeExiting(this);
        }

        public override void StopExecution()
        {
            base.StopExecution();
            CleanUp();
        }

        /// <summary>
        /// After an outside stop nothing happens here: no cleanup, no finish event and no onExit. A
        /// null port skips the finish event but still reaches onExit.
        /// </summary>
        protected override void FinishLogic(PortExit port, bool cleanUp)
        {
            if (!_stoppedFromOutside)
            {
                if (cleanUp)
                    CleanUp();
                
                if (port != null)
                    InternalEvents.VisualScripting.InvokeNodeFinish(_node, port, GetEnvironment().GetScriptId());
                
                base.FinishLogic(port, cleanUp);
            }
        }
        
        private void CleanUp()
        {        
            NodesManager.GetNode(_node.Type)?.Stop(this);
        }
        
        protected override void RunInnerLogic(PortEnter portEnter)
        {
            base.RunInnerLogic(portEnter);
            
            var logic = NodesManager.GetNode(_node.Type);
            if (logic == null)
            {
                // An unknown type is logged and FinishLogic is not called.
                IxvotraLogger.Critical($"Node type wasn't found {_node.Type}");
                return;
            }
            
            logic.RunInnerLogic(portEnter, this, FinishLogic);
        }

        protected override void RunLogic(PortEnter portEnter)
        {
            base.RunLogic(portEnter);
            
            var logic = NodesManager.GetNode(_node.Type);
            if (logic == null)
            {
                IxvotraLogger.Critical($"Node type wasn't found {_node.Type}");
                return;
            }
            
            InternalEvents.VisualScripting.InvokeNodeStart(_node, portEnter, GetEnvironment().GetScriptId());
            logic.Run(portEnter, this, FinishLogic);
        }
    }
}
