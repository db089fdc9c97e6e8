/*
 * Holds the serializable run state of a script, each part in a SmartDict with a JSON converter:
 * node states and nested script states keyed by node id, user variables, system variables, stored
 * objects and inputs. AddNode keeps a node id either among the nested scripts or among the plain
 * node states. Whenever a nested script is replaced or displaced, AddNode first deletes that
 * script's stored outputs from the environment. CheckStorageState sweeps the root storage and
 * removes every entry that no node output or variable value in this state tree refers to.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data;
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class ScriptState : NodeState
    {
        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, NodeState>))]
        private SmartDict<string, NodeState> nodes;

        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, ScriptState>))]
        private SmartDict<string, ScriptState> scripts;
        
        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, string>))]
        internal SmartDict<string, string> variables;
        
        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, string>))]
        private SmartDict<string, string> system;

        [JsonProperty]
        [JsonConverter(typeof(SmartDictWithTypesConverter))]
        internal SmartDict<string, object> storage;
        
        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, object>))]
        internal SmartDict<string, object> input;

        [JsonProperty] private string instanceId;
        [JsonIgnore] public string InstanceId
        {
            get => instanceId;
            set => UpdateValue(ref instanceId, value);
        }

        [JsonIgnore] public SmartDict<string, NodeState> Nodes => nodes;

        [JsonProperty] private string launcherId = null;
        [JsonIgnore] public string LauncherId
        {
            get => launcherId;
            set => UpdateValue(ref launcherId, value);
        }
        
        /// <summary>
        /// Collects every string output of the script's node states, recursing into nested states
        /// and scripts, plus one marker key per node formed as nodeId_Used_parentNodeId (node n1
        /// under parent p gives n1_Used_p). It then deletes each key from env storage unless a
        /// variable still refers to it; a null env does nothing.
        /// </summary>
        private static void CleanScriptStorage(string parentNodeId, ScriptState script, ScriptExecutable env)
        {
            if (env == null)
                return;
            
            var varsToClean = new List<string>();
            foreach (var kvp in script.nodes)
            {
                var outPorts = kvp.Value.GetOutputs();
                if (outPorts != null && outPorts.Count > 0)
                {
                    foreach (var outPort in outPorts)
                    {
                        var port = outPort.Value as string;
                        if (port != null)
                            varsToClean.Add(port);
                    }
                }

                var innerScript = kvp.Value as ScriptState;
                if (innerScript != null)
                    CleanScriptStorage(parentNodeId, innerScript, env);
                
                string usedPort = kvp.Key + "_Used_" + parentNodeId;
                varsToClean.Add(usedPort);
            }

            if (script.scripts != null)
            {
                foreach (var kvp in script.scripts)
                {
                    CleanScriptStorage(parentNodeId, kvp.Value, env);
                }
            }
            
            foreach (var variable in varsToClean)
            {
                if (env.HasAnyVariable(variable))
                    continue;
        
                env.DeleteStorageObject(variable);
            }
        }

        /// <summary>
        /// A nested script replacing another under the same id cleans the old one first. A plain
        /// node state overwrites or adds its entry and, if that id held a nested script, cleans and
        /// removes it. A nested script is not put into nodes, so GetNodeState returns null for its
        /// id.
        /// </summary>
        public override void AddNode(string nodeId, NodeState state, ScriptExecutable env)
        {
            var innerScript = state as ScriptState;
            if (innerScript != null)
            {
                if (scripts.ContainsKey(nodeId))
                {
                    CleanScriptStorage(nodeId, scripts[nodeId], env);
                    scripts.Set(nodeId, innerScript);
                }
                else
                {
                    scripts.Add(nodeId, innerScript);
                }
            }
            else
            {
                if (nodes.ContainsKey(nodeId))
                    nodes[nodeId] = state;
                else
                    nodes.Add(nodeId, state);

                if (scripts.ContainsKey(nodeId))
                {
                    CleanScriptStorage(nodeId, scripts[nodeId], env);
                    scripts.Remove(nodeId);
                }
            }
            
            base.AddNode(nodeId, state, env);
        }

        public override NodeState GetNodeState(string nodeId)
        {            
            return nodes.ContainsKey(nodeId) ? nodes[nodeId] : null;
        }

        public ScriptState()
        {
            Init();
        }
        
        protected override void InitParams()
        {
            base.InitParams();
            
            ValidateData(ref nodes);
            ValidateData(ref scripts);
            
            ValidateData(ref variables);
            ValidateData(ref system);
            ValidateData(ref storage);
            
            ValidateData(ref input);
        }

        /// <summary>
        /// Gathers into ports every string output of this script and its nested scripts, and into
        /// variableValues the variable values of each; the values, not the ids, because variables
        /// hold storage ids.
        /// </summary>
        void CheckScriptNodes(ICollection<string> ports, ICollection<string> variableValues, ScriptState state)
        {
            foreach (var kvp in state.nodes)
            {
                var outPorts = kvp.Value.GetOutputs();
                if (outPorts != null && outPorts.Count > 0)
                {
                    foreach (var outPort in outPorts)
                    {
                        var port = outPort.Value as string;
                        if (port != null)
                            ports.Add(port);
                    }
                }
            }

            if (state.scripts != null)
            {
                foreach (var kvp in state.scripts)
                {
                    CheckScriptNodes(ports, variableValues, kvp.Value);
                }
            }
            
            if (state.variables != null)
            {
                foreach (var kvp in state.variables)
                {
                    variableValues.Add(kvp.Value);
                }
            }
        }
        
        /// <summary>
        /// Keys are copied into a list before deleting, so root storage is not modified while being
        /// enumerated. An entry survives when it equals a string output of any node in this tree or
        /// the value of any variable in it; storage keys a and b with one node output a and no
        /// variables leaves only a.
        /// </summary>
        internal void CheckStorageState(ScriptExecutable env)
        {
            var nodePorts = new List<string>();
            var allStorageVars = new List<string>();
            var allStudioVariables = new List<string>();

            CheckScriptNodes(nodePorts, allStudioVariables, this);
            foreach (var kvp in env.GetRootState().storage)
            {
                allStorageVars.Add(kvp.Key);
            }
            
            foreach (var storageVar in allStorageVars)
            {
                if (nodePorts.Contains(storageVar))
                    continue;
                
                if (allStudioVariables.Contains(storageVar))
                    continue;
                
                env.GetRootState().DeleteStorageObject(storageVar);
            }
        }

        /// <summary>
        /// Nodes and scripts are separate dictionaries, so this lookup sees only nested scripts and
        /// gives null for a plain node id.
        /// </summary>
        public override ScriptState GetScriptState(string nodeId)
        {
            return scripts.ContainsKey(nodeId) ? scripts[nodeId] : null;
        }

        public void RemoveInnerScript(string nodeId)
        {
            scripts.Remove(nodeId);
        }

        internal void DeleteStorageObject(string guid)
        {
            storage.Remove(guid);
        }

        internal void DeleteVariable(string variableId)
        {
            variables.Remove(variableId);
        }
        
        /// <summary>
        /// Searches values, not keys: true when some variable currently holds the given string.
        /// </summary>
        public bool HasVariableValue(string variableId)
        {
            return variables.ContainsValue(variableId);
        }

        /// <summary>
        /// A missing variable is logged as critical and read as null; SetVariableValue likewise
        /// does not create one, and SynchVariables is what adds declared variables.
        /// </summary>
        public string GetVariableValue(string variableId)
        {
            if (variables.TryGetValue(variableId, out string value))
                return value;
            
            IxvotraLogger.Critical("Get: No such variable " + variableId);
            return null;
        }
        
        /// <summary>
        /// Unlike user variables, a system variable is created on first set, and a missing one
        /// reads as null without logging.
        /// </summary>
        public void SetSystemVariableValue(string variableId, string value)
        {
            if (system.ContainsKey(variableId))
                system[variableId] = value;
            else
                system.Add(variableId, value);
        }

        public string GetSystemVariableValue(string variableId)
        {
            if (system.TryGetValue(variableId, out string value))
                return value;
            
            return null;
        }
        
        public void SetVariableValue(string variableId, string value)
        {
            if (variables.ContainsKey(variableId))
                variables[variableId] = value;
            else
                IxvotraLogger.Critical("Set: No such variable " + variableId);
        }

        /// <summary>
        /// Adds each declared variable not yet present with its default value. Values already held,
        /// including ones set at run time, are kept, and entries not declared on the node stay in
        /// place.
        /// </summary>
        internal void SynchVariables(ScriptNode scriptNode)
        {
            if (scriptNode.Variables == null)
                return;
            
            foreach (var variable in scriptNode.Variables)
            {
                if (!variables.ContainsKey(variable.Id))
                    variables.Add(variable.Id, variable.DefaultValue);
            }
        }
    }
}
