/*
 * Runs one visual script as a node graph and serves as the environment its nodes query. A fresh
 * Run raises the start event, starts auto-start nodes, then follows the entry port. Each node gets
 * a NodeExecutable whose exit callback goes through FinishNode to the connected port, until one of
 * the script's exit ports ends the script through FinishLogic. A loaded state instead resumes the
 * saved nodes. Inner scripts link to their parent through _parent, and storage, launcher id and
 * the fallback variable lookup use the root of that chain.
 */
using System;
using System.Collections.Generic;
using Elrolix.Models;
using Elrolix.VisualScripting.Nodes;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;

namespace Elrolix.VisualScripting
{
    internal class ScriptExecutable : BaseNodeExecutable, INodeEnvironment
    {
        private readonly ScriptNode _script;
        private ScriptExecutable _parent;
        private bool _loaded;

        private readonly OnExitDelegatePublic _onExitPublic;
        public string ParentNodeId;
        private bool _isStopping;

        /// <summary>
        /// Holds every node made by CreateNewNode; an entry leaves only when its node exits with
        /// cleanUp set, and FinishLogic uses the list to pre-exit and stop whatever is still live.
        /// </summary>
        private readonly List<NodeExecutable> _runningNodes = new List<NodeExecutable>();
        
        public ScriptExecutable(ScriptNode script, INodeEnvironment nodeEnvironment, OnExitDelegate onExit, OnExitDelegatePublic onExitPublic = null) : base(script, nodeEnvironment, onExit)
        {
            _script = script;
            _onExitPublic = onExitPublic;
        }

        private void SetParent(ScriptExecutable parent)
        {
            _parent = parent;
        }

        public override NodeState CreateState()
        {
            SetState(new ScriptState());
            return base.CreateState();
        }

        public NodeState CreateState(string instanceId, Dictionary<string, object> inputs)
        {
            var state = (ScriptState) CreateState();
            // Inputs are cleared first so the state carries only the given inputs; null inputs
            // leave it empty.
            state.input.Clear();
            if (inputs != null)
            {
                foreach (var pair in inputs)
                {
                    // Models are stored by their IxvotraId rather than as objects, so the saved
                    // input holds only plain values.
                    if (pair.Value is BaseModel model)
                    {
                        state.input.Add(pair.Key, model.IxvotraId);
                    }
                    else
                    {
                        state.input.Add(pair.Key, pair.Value);
                    }
                }
            }

            state.InstanceId = string.IsNullOrEmpty(instanceId) ? Guid.NewGuid().ToString() : instanceId;
            return state;
        }

        public void LoadState(ScriptState state)
        {
            SetState(state);
            // Makes the next Run resume the saved nodes instead of starting from the entry.
            _loaded = true;
        }

        private void ContinueRunningNode()
        {
            if (!(_state is ScriptState scriptState)) return;

            // Resuming waits for the inputs first; the saved nodes are collected, then auto-start
            // nodes the saved state lacks are launched, then the saved nodes run.
            RequestInput(() =>
            {
                // Capturing the actions first fixes the set of saved nodes before
                // SubscribeForEvents and the reruns can start and register more nodes.
                Action[] actions = new Action[scriptState.Nodes.Count];
                int i = 0;
                foreach (var kvp in scriptState.Nodes)
                {
                    actions[i++] = () => { RunSavedNode(kvp.Key, kvp.Value); };
                }

                SubscribeForEvents(true);
                foreach (var act in actions)
                {
                    act();
                }
            });
        }
        
        private void RunSavedNode(string nodeId, NodeState nodeState)
        {
            // Only the four listed states are resumed, and a saved id that is no longer found in
            // the script is skipped.
            switch (nodeState.State)
            {
                case State.Enter:
                case State.WaitForInput:
                // A node saved while running its logic is also rerun so that it can finish its exit.
                case State.RunLogic:
                {
                    var node = _script.GetNodeById(nodeId);
                    if (node == null) return;

                    var nodeEnvironment = CreateNewNode(node);
                    nodeEnvironment.SetState(nodeState);
                    var portEnter = _script.GetPortById(nodeState.EnterPort) as PortEnter;
                    nodeEnvironment.Run(portEnter);
                    break;
                }
                case State.ExitWithoutCleanUp:
                {
                    var node = _script.GetNodeById(nodeId);
                    if (node == null) return;

                    var nodeEnvironment = CreateNewNode(node);
                    nodeEnvironment.SetState(nodeState);
                    var portEnter = _script.GetPortById(nodeState.EnterPort) as PortEnter;
                    nodeEnvironment.RunInnerAfterLoad(portEnter);
                    break;
                }
            }
        }

        private void SetState(ScriptState state)
        {
            // Every state this executable adopts, new or loaded, first has its variables
            // synchronized with this script.
            state.SynchVariables(_script);
            _state = state;
        }

        public void Run()
        {
            Run(null);
        }

        public override void Run(PortEnter portEnter)
        {
            // Any exception from a start or a resume is logged as critical and not rethrown, so
            // Run returns normally to its caller.
            try
            {
                if (_loaded)
                {
                    ContinueRunningNode();
                }
                else
                {
                    base.Run(portEnter);
                }
            }
            catch (Exception e)
            {
                IxvotraLogger.Critical($"***!*** {e.Message} : {e.StackTrace}", true);
            }
        }

        protected override void RunLogic(PortEnter portEnter)
        {
            InternalEvents.VisualScripting.InvokeScriptStart(_script, portEnter);
            
            base.RunLogic(portEnter);
            // Passing false applies no saved-state filter, so every auto-start node is launched
            // before the entry port is followed.
            SubscribeForEvents(false);

            RunEnterNode(portEnter);
        }

        private void SubscribeForEvents(bool onlyNew)
        {
            var scriptState = _state as ScriptState;
            foreach (var node in _script.Nodes)
            {
                // With onlyNew true, only nodes absent from the saved state are considered, so
                // resumed nodes are not started twice.
                if (!onlyNew || scriptState == null || !scriptState.Nodes.ContainsKey(node.Id))
                {
                    if (NodesManager.GetNode(node.Type).ShouldAutoStartNode(node, this))
                        RunNode(node, null);
                }
            }
        }

        private void RunEnterNode(PortEnter portEnter)
        {
            // With no explicit port the script's first entry is used; a script without entries
            // runs nothing from here, leaving only auto-started nodes.
            if (portEnter != null)
            {
                MoveFromPort(portEnter);
            }
            else if (_script.Enter?.Length > 0)
            {
                var port = _script.Enter[0];
                MoveFromPort(port);
            }
        }

        public ScriptExecutable PrepareInnerScript(string nodeId, ScriptNode script, OnExitDelegate onExit, INodeEnvironment environment)
        {
            var scriptExecutable = new ScriptExecutable(script, environment, onExit)
            {
                ParentNodeId = nodeId
            };
            scriptExecutable.SetParent(this);
            // A saved inner state is resumed; otherwise a fresh state with a new GUID is
            // registered under nodeId in this script's state.
            var innerState = _state.GetScriptState(nodeId);
            if (innerState != null)
            {
                scriptExecutable.LoadState(innerState);
            }
            else
            {
                _state.AddNode(nodeId, scriptExecutable.CreateState(Guid.NewGuid().ToString(), null), this);
            }

            return scriptExecutable;
        }

        public void ResetInnerScript(string nodeId)
        {
            AsScriptState().RemoveInnerScript(nodeId);
        }

        
        private NodeExecutable CreateNewNode(Node node)
        {
            // Declared before assignment so the exit lambda can capture the variable and pass the
            // finished node to FinishNode.
            NodeExecutable nodeEnvironment = null;
            nodeEnvironment = new NodeExecutable(node, this, (portExit, cleanUp) =>
            {
                FinishNode(nodeEnvironment, portExit, cleanUp);
            });
            
            _runningNodes.Add(nodeEnvironment);
            return nodeEnvironment;
        }

        private void RunNode(Node node, PortEnter portEnter)
        {
            var nodeEnvironment = CreateNewNode(node);
            _state.AddNode(node.Id, nodeEnvironment.CreateState(), this);
            nodeEnvironment.Run(portEnter);
        }

        private void FinishNode(NodeExecutable execute, PortExit port, bool cleanUp)
        {
            // Without cleanUp the node stays in _runningNodes, so FinishLogic still stops it when
            // the script ends.
            if (cleanUp) _runningNodes.Remove(execute);
            MoveFromPort(port);
        }

        private void MoveFromPort(Port port)
        {
            if (port == null) return;

            // A connected enter port starts that node; a connected exit that is one of the
            // script's own exits ends the script; any other exit is logged; a port with no
            // connection leads nowhere.
            var connectedPort = _script.GetConnectedPort(port);

            if (connectedPort is PortEnter connectedEnter)
            {
                var connectedNode = _script.GetNodeWithPort(connectedPort);
                RunNode(connectedNode, connectedEnter);
            }
            else if (connectedPort is PortExit connectedExit)
            {
                if (_script.ContainsExitPort(connectedExit))
                {
                    FinishLogic(connectedExit, true);
                }
                else
                {
                    IxvotraLogger.Critical("Something went wrong with exit " + connectedExit.Id, true);
                }
            }
        }
        public bool IsPortFromConnected(Port port)
        {
            return _script.IsPortFromConnected(port.Id);
        }

        public bool IsPortToConnected(Port port)
        {
            return _script.IsPortToConnected(port.Id);
        }

        public void GetOutputValueAsync(Port portIn, PortValueDelegate callback)
        {
            var connectedPort = _script.GetConnectedPort(portIn);
            // A port wired to the script's own input is read from the script inputs; otherwise the
            // producing node's saved output is used, and a node is run to compute it only when it
            // has no saved state.
            if (_script.ContainsInPort(connectedPort))
            {
                var value = GetInputByPortName(connectedPort.Name);
                callback.Invoke(value);
            }
            else
            {
                var node = _script.GetNodeWithPort(connectedPort);
                if (!TryToGetValueFromState(node, connectedPort, callback))
                    CalculateValueFromNode(node, connectedPort, callback);
            }
        }

        public void Reset()
        {
            _nodeEnvironment.Reset(this);
        }

        public void Reset(ScriptExecutable scriptExecutable)
        {
            // Stops this run, then has the user data relaunch the same script with its current
            // state and both exit callbacks.
            StopExecution();
            var state = _state as ScriptState;
            GetUserData().RelaunchScript(_script, state, _onExit, _onExitPublic);
        }

        private ScriptState AsScriptState()
        {
            return _state as ScriptState;
        }

        public string GetVariableValue(string variableId)
        {
            return AsScriptState()?.GetVariableValue(variableId);
        }

        public void DeleteVariable(string variableId)
        {
            AsScriptState()?.DeleteVariable(variableId);
        }

        public bool HasAnyVariable(string variableId)
        {
            if (AsScriptState()?.HasVariableValue(variableId) ?? false) return true;
            // The fallback checks the root state, matching variableId against the stored variable
            // values rather than their keys.
            return GetRootState().variables.ContainsValue(variableId);
        }

        internal ScriptState GetRootState()
        {
            var scriptExecutable = this;
            // Walks _parent to the outermost script; a script with no parent is its own root.
            for (; scriptExecutable._parent != null; scriptExecutable = scriptExecutable._parent)
            {
            }

            return scriptExecutable.AsScriptState();
        }

        public string GetLauncherId()
        {
            return GetRootState().LauncherId;
        }

        public string GetParentNodeId()
        {
            return ParentNodeId;
        }
        
        internal void CheckStorage()
        {
            AsScriptState()?.CheckStorageState(this);
        }
        public string GetScriptId()
        {
            return _script.Id;
        }

        public void DeleteStorageObject(string guid)
        {
            GetRootState().storage.Remove(guid);
        }

        public void SetStorageObject(string portName, string guid, object obj)
        {
            GetRootState().storage.Add(guid, obj);
        }

        public object GetStorageObject(string guid)
        {
            // Storage lives on the root state, so every script in the chain shares one store; an
            // unknown guid gives null.
            return GetRootState().storage.TryGetValue(guid, out var obj) ? obj : null;
        }

        public void SetVariableValue(string variableId, string variableValue)
        {
            AsScriptState()?.SetVariableValue(variableId, variableValue);
        }

        public string GetSystemVariableValue(string variableId)
        {
            return AsScriptState()?.GetSystemVariableValue(variableId);
        }

        public void SetSystemVariableValue(string variableId, string variableValue)
        {
            AsScriptState()?.SetSystemVariableValue(variableId, variableValue);
        }

        private bool TryToGetValueFromState(Node node, Port port, PortValueDelegate callback)
        {
            var nodeState = _state.GetNodeState(node.Id);
            if (nodeState == null) return false;

            // A node with saved state answers from it even when the named output is null, and is
            // not run again.
            var value = nodeState.GetOutput(port.Name);
            callback.Invoke(value);
            return true;
        }

        private void CalculateValueFromNode(Node node, Port port, PortValueDelegate callback)
        {
            var nodeLogic = NodesManager.GetNode(node.Type);
            bool ShouldStartNode() => nodeLogic.ShouldRunNodeForOutput(node, this);

            if (!ShouldStartNode())
            {
                callback?.Invoke(null);
                return;
            }

            NodeState nodeState = null;
            void Callback(PortExit portExit, bool cleanUp)
            {
                var output = nodeState.GetOutput(port.Name);
                callback?.Invoke(output);
            }

            // This node is neither added to _runningNodes nor registered in the script state, and
            // its output is read from its own state when it exits. If the node's logic declines to
            // run for output, the callback gets null instead.
            var nodeEnvironment = new NodeExecutable(node, this, Callback);
            nodeState = nodeEnvironment.CreateState();
            nodeEnvironment.Run(null);
        }
        
        protected override void FinishLogic(PortExit port, bool cleanUp)
        {
            // Guards against re-entry, since stopping nodes below can lead back here through their
            // exit callbacks and MoveFromPort.
            if (_isStopping) return;
            _isStopping = true;
            
            // ToArray snapshots the list because exits and stops can remove nodes during the loop;
            // every node gets OnPreExit before any is stopped.
            foreach (var runningNode in _runningNodes.ToArray())
                runningNode.OnPreExit();

            InternalEvents.VisualScripting.InvokeScriptWillExit(this);

            // Set before the nodes are stopped, so a StopExecution that reaches this script again
            // returns early.
            _stopped = true;
            foreach (var runningNode in _runningNodes.ToArray())
                runningNode.StopExecution();
            
            base.FinishLogic(port, cleanUp);
            
            InternalEvents.VisualScripting.InvokeScriptFinish(_script, port);
            _isStopping = false;
            
        }

        private bool _stopped;
        /// <summary>
        /// Stops the script and its nodes without FinishLogic, so no will-exit or finish event is
        /// raised and no exit port is followed.
        /// </summary>
        public void StopExecutionBecausePlayerLeft()
        {
            if (_stopped) return;
            _stopped = true;
            
            base.StopExecution();
            foreach (var runningNode in _runningNodes.ToArray())
                runningNode.StopExecution();
        }

        public override void StopExecution()
        {
            // _stopped is never cleared here, so after a finish or a player-left stop further
            // calls do nothing.
            if (_stopped) return;

            base.StopExecution();
            // Finishing with a null port still raises the will-exit and finish events.
            FinishLogic(null, true);
        }
    }
}
