/*
 * Serializable runtime state of one node: when and through which port it was entered, its
 * lifecycle state, and output values by port name. SetState only moves the state forward, except
 * that Exit always wins and ExitWithoutCleanUp can't replace Exit. Enter, FinishLogic and
 * SetOutput call SetDirty(false); WaitForInput and RunLogic do not.
 */
using System.Collections.Generic; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class NodeState : Data.BaseData
    {
        [JsonProperty] private ulong enter;
        [JsonProperty] private string enterPort;
        [JsonProperty] private ulong exit;
        [JsonProperty] private State state;
        [JsonProperty] private Dictionary<string, object> output;

        [JsonIgnore] public string EnterPort => enterPort;
        [JsonIgnore] public State State => state;
        [JsonIgnore] public bool GoalOnUnsynchronizedClock { get; set; }

        public void Enter(PortEnter portEnter)
        {
            // The enter time is server time, taken from IxvotraTime.
            enter = IxvotraTime.GetServerTime();
            // A null port stores a null enter port id.
            enterPort = portEnter?.Id;
            SetState(State.Enter);
            SetDirty(false);
        }

        public void WaitForInput()
        {
            SetState(State.WaitForInput);
        }

        public void RunLogic()
        {
            SetState(State.RunLogic);
        }

        public void FinishLogic(bool cleanUp)
        {
            SetState(cleanUp ? State.Exit : State.ExitWithoutCleanUp);
            SetDirty(false);
        }

        private void SetState(State newState)
        {
            switch (newState)
            {
                // Exit replaces any state, including ExitWithoutCleanUp.
                case State.Exit:
                    state = newState;
                    break;
                case State.ExitWithoutCleanUp:
                    if (state != State.Exit) state = newState;
                    break;
                default:
                    // Other states rely on the numeric order of the State enum: a value lower than
                    // or equal to the current one is ignored.
                    if (newState > state) state = newState;
                    break;
            }
        }

        public bool IsRunning()
        {
            // ExitWithoutCleanUp still counts as running here.
            return state != State.None && state != State.Exit;
        }

        public void SetOutput(string portName, object value)
        {
            // The map is created on the first write, and a repeated port name overwrites the
            // earlier value.
            if (output == null)
                output = new Dictionary<string, object> { { portName, value } };
            else if (output.ContainsKey(portName))
                output[portName] = value;
            else
                output.Add(portName, value);
            SetDirty(false);
        }

        internal Dictionary<string, object> GetOutputs()
        {
            return output;
        }

        public object GetOutput(string portName)
        {
            if (string.IsNullOrEmpty(portName)) return null;
            return output != null && output.TryGetValue(portName, out object value) ? value : null;
        }

        /// <summary>
        /// These base versions do nothing or return null; subclasses can override them.
        /// </summary>
        public virtual void AddNode(string nodeId, NodeState state, ScriptExecutable env)
        {
        }

        public virtual NodeState GetNodeState(string nodeId)
        {
            return null;
        }

        public virtual ScriptState GetScriptState(string nodeId)
        {
            return null;
        }
    }
}
