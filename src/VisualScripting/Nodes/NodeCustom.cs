/*
 * Runs another script inside a custom node through an InnerScriptEnvironment, tracked in a static
 * map from node run to environment. Stop and RestartScript both stop the environment and drop its
 * entry, and RestartScript then relaunches it.
 */
using System.Collections.Generic;

namespace Elrolix.VisualScripting.Nodes
{
    class NodeCustom : NodeLogicBase
    {
        /// <summary>
        /// The map is static, so every NodeCustom shares it, with one entry per active run. Add
        /// throws if a run starts again while its entry remains.
        /// </summary>
        private static Dictionary<INodeRun, InnerScriptEnvironment> _innerScripts = new Dictionary<INodeRun, InnerScriptEnvironment>();

        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            RunPrivate(portEnter, nodeRun, doneCallback);
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            
            if(_innerScripts.TryGetValue(nodeRun, out var script))
            {
                script.StopExecution();
                _innerScripts.Remove(nodeRun);
            }
        }

        /// <summary>
        /// Finds the run by searching the map's values, since the map is keyed by run. A key that
        /// isn't a NodeExecutable also ends in the error log.
        /// </summary>
        internal static void RestartScript(InnerScriptEnvironment script)
        {
            NodeExecutable node = null;
            foreach(var item in _innerScripts)
            {
                if (item.Value == script)
                {
                    node = item.Key as NodeExecutable;
                    break;
                }
            }

            if(node == null)
            {
                UnityEngine.Debug.LogError("Inner Script wasn't found to be reset");
                return;
            }

            script.StopExecution();
            _innerScripts.Remove(node);
            script.RelaunchNewScriptInCustomNode();
        }

        private static void RunPrivate(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var scriptId = nodeRun.GetStringInputByPortName(INTERNAL_SCRIPT_ID);
            var script = Controller.GetScriptById(scriptId);
            var innerEnvironment = new InnerScriptEnvironment(nodeRun, doneCallback, script);
            _innerScripts.Add(nodeRun, innerEnvironment);
            innerEnvironment.Run(portEnter);
        }
    }
}
