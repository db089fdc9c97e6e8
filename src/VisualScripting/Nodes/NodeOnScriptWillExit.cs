/*
 * Waits for the running script to announce it will exit. RunInnerLogic subscribes a handler to
 * ScriptWillExitEvent and caches an action that removes that handler, and Stop runs the action.
 */
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
    internal class NodeOnScriptWillExit : EventNodeLogicBase
    {
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
	        base.RunInnerLogic(portEnter, nodeRun, doneCallback);
            void OnScriptWillExit(ScriptExecutable scriptExecutable)
            {
	            // The event is shared by all scripts, so the handler ignores every script except
	            // this node's own environment.
	            if (scriptExecutable == nodeRun.GetEnvironment())
		            EventTriggered(nodeRun, doneCallback);
            }
            InternalEvents.VisualScripting.ScriptWillExitEvent += OnScriptWillExit;
            
            CacheData(nodeRun, () =>
            {
	            InternalEvents.VisualScripting.ScriptWillExitEvent -= OnScriptWillExit;
            });
        }

        protected override bool ShouldCleanUpBeforeExiting() => false;

        public override void Stop(INodeRun nodeRun)
        {
	        base.Stop(nodeRun);
	        ((System.Action)GetData(nodeRun))?.Invoke();
        }
    }
}
