/*
 * Lets a node run a nested script by acting as that script's environment. Run records the entry
 * port, asks the parent ScriptExecutable to prepare the inner script under the node's id, and
 * starts it at the inner entry port of the same name. While the script runs, its input requests
 * resolve by name to the outer node's already gathered inputs, and its variable and storage calls
 * go to the inner ScriptExecutable. When it exits, OnFinishScript maps the exit to the outer port
 * of the same name, copies connected outputs onto the outer node run, and then calls the done
 * callback.
 */
using System;
using Elrolix.Models.SmartObjects;
using Elrolix.VisualScripting.Nodes;
using UnityEngine;

namespace Elrolix.VisualScripting
{
    internal class InnerScriptEnvironment : INodeEnvironment
    {
        private readonly ScriptNode _script;
        private readonly Node _node;
        
        private readonly OnExitDelegate _doneCallback;
        private readonly INodeRun _nodeRun;
        /// <summary>
        /// Assigned only in RunScript; every delegating member below dereferences it, so each
        /// relies on Run having reached that point.
        /// </summary>
        private ScriptExecutable _nodeEnvironment;

        private PortEnter _portEnter;
        internal PortEnter PortEnter => _portEnter;

        internal INodeRun NodeRun => _nodeRun;
        internal OnExitDelegate OnExitDelegate => _doneCallback;

        public InnerScriptEnvironment(INodeRun nodeRun, OnExitDelegate doneCallback, ScriptNode script)
        {
            _nodeRun = nodeRun;
            _node = nodeRun.GetNode() as Node;
            _script = script;
            _doneCallback = doneCallback;
        }

        public void Run(PortEnter portEnter)
        {
            _portEnter = portEnter;
            RunScript(_nodeRun.GetEnvironment() as ScriptExecutable, portEnter);
        }

        /// <summary>
        /// Discards the parent's inner script for this node and runs the Custom node logic again
        /// with the saved entry port, node run and callback; _portEnter comes from an earlier Run.
        /// </summary>
        public void RelaunchNewScriptInCustomNode()
        {
            (_nodeRun.GetEnvironment() as ScriptExecutable).ResetInnerScript(_node.Id);
            NodesManager.GetNode(NodeType.Custom).Run(
                _portEnter, 
                _nodeRun, 
                _doneCallback
            );
        }
        
        private void RunScript(ScriptExecutable parent, PortEnter portEnter)
        {
            // Without a ScriptExecutable parent the failure is only logged and no script starts.
            if (parent == null)
            {
                IxvotraLogger.Critical("Script Executable Parent is null");
                return;
            }
            
            var port = GetPortEnter(portEnter);
            // OnFinishScript is handed over as the inner script's exit callback, together with
            // this instance.
            _nodeEnvironment = parent.PrepareInnerScript(
                _node.Id, 
                _script, 
                OnFinishScript,
                this
            );
            
            _nodeEnvironment.Run(port);
        }

        private PortEnter GetPortEnter(PortEnter portEnter)
        {
            return _script.GetPortEnterByName(portEnter.Name);
        }
        
        private void OnFinishScript(PortExit portExit, bool cleanUp)
        {
            // A null exit port ends here without calling the done callback.
            if (portExit == null)
                return;

            var port = _node.GetPortExitByName(portExit.Name);
            ConnectOutParams(() => 
            {
                _doneCallback?.Invoke(port, cleanUp);
            });
        }
        
        /// <summary>
        /// Uses the same countdown as input loading. With two outer outputs of which one is
        /// connected, the unconnected one drops the count to 1 at once and the fetched value drops
        /// it to 0, so loadedCallback runs once after every output is handled. Unconnected outputs
        /// leave the outer node's value as it was.
        /// </summary>
        private void ConnectOutParams(Action loadedCallback)
        {
            var waitingParamsCount = _node.Output?.Length ?? 0;
            if (waitingParamsCount == 0)
            {
                loadedCallback();
                return;
            }
            
            for (var i = 0; i < _node.Output.Length; i++)
            {
                var output = _node.Output[i];
                var scriptOutput = _script.GetPortOutByName(output.Name);

                if (!_nodeEnvironment.IsPortFromConnected(scriptOutput))
                {
                    ParamLoaded();
                }
                else
                {
                    _nodeEnvironment.GetOutputValueAsync(scriptOutput, (value) =>
                    {
                        _nodeRun.SetPortOutValue(scriptOutput.Name, value);
                        ParamLoaded();
                    });
                }
            }

            void ParamLoaded()
            {
                waitingParamsCount--;
                if (waitingParamsCount == 0)
                {
                    loadedCallback();
                }
            }
        }

        public void StopExecution()
        {
            _nodeEnvironment.StopExecution();
        }
        
        public bool IsPortToConnected(Port port)
        {
            return false;
        }

        /// <summary>
        /// A script port counts as fed from outside when the outer node has an input with the same
        /// name.
        /// </summary>
        public bool IsPortFromConnected(Port port)
        {
            return _node.GetPortInByName(port.Name) != null;
        }	
        /// <summary>
        /// Answers synchronously with the outer node's gathered input, so the inner node's
        /// RequestInput counts it as loaded immediately.
        /// </summary>
        public void GetOutputValueAsync(Port portIn, PortValueDelegate callback)
        {
            var input = _node.GetPortInByName(portIn.Name);
            var value = _nodeRun.GetInputByPortName(input.Name);
            callback(value);
        }

        public void Reset()
        {
            NodeCustom.RestartScript(this);
        }
        public void Reset(ScriptExecutable scriptExecutable)
        {
            NodeCustom.RestartScript(this);
        }
        
        public string GetVariableValue(string variableId)
        {
            return _nodeEnvironment.GetVariableValue(variableId);
        }

        public object GetStorageObject(string guid)
        {
            return _nodeEnvironment.GetStorageObject(guid);
        }

        public string GetScriptId()
        {
            return _nodeEnvironment.GetScriptId();
        }

        public string GetLauncherId()
        {
            return _nodeEnvironment.GetLauncherId();
        }

        public string GetParentNodeId()
        {
            return _nodeEnvironment.GetParentNodeId();
        }

        public void SetStorageObject(string portName, string guid, object obj)
        {
            _nodeEnvironment.SetStorageObject(portName, guid, obj);
        }

        public bool HasAnyVariable(string variableId)
        {
            return _nodeEnvironment.HasAnyVariable(variableId);
        }

        public void DeleteStorageObject(string guid)
        {
            _nodeEnvironment.DeleteStorageObject(guid);
        }
        
        public void DeleteVariable(string variableId)
        {
            _nodeEnvironment.DeleteVariable(variableId);
        }

        public void SetVariableValue(string variableId, string variableValue)
        {
            _nodeEnvironment.SetVariableValue(variableId, variableValue);
        }

        public string GetSystemVariableValue(string variableId)
        {
            return _nodeEnvironment.GetSystemVariableValue(variableId);
        }
        public void SetSystemVariableValue(string variableId, string variableValue)
        {
            _nodeEnvironment.SetSystemVariableValue(variableId, variableValue);
        }

        /// <summary>
        /// Reads user data through the outer environment, so unlike the delegating members it works
        /// before Run.
        /// </summary>
        public IUserScriptEnvironment GetUserData()
        {
            return _nodeRun.GetEnvironment().GetUserData();
        }
    }
}
