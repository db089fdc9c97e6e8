/*
 * Runs one node of a visual script, gathering all of its inputs before any logic starts. Run or
 * RunInnerAfterLoad marks entry on the state and calls RequestInput. For each input port,
 * RequestInput takes the port's own value, or fetches it asynchronously when the environment
 * reports the port as fed by a connection. Only after every port has reported does it invoke
 * RunLogic or RunInnerLogic. Subclasses override those hooks and FinishLogic, which closes the
 * state and passes the exit port to the onExit delegate, while the getters read the gathered
 * values by port name and the object helpers keep outputs as storage ids held in the environment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elrolix.Data;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.VisualScripting.Nodes;

namespace Elrolix.VisualScripting
{
    internal abstract class BaseNodeExecutable : INodeRun
    {    
        /// <summary>
        /// Must be assigned through CreateState or SetState before Run, RunInnerAfterLoad, the
        /// output accessors or FinishLogic, since each of them dereferences it.
        /// </summary>
        protected NodeState _state;
        
        private readonly BaseNode _baseNode;
        protected readonly INodeEnvironment _nodeEnvironment;
        protected readonly OnExitDelegate _onExit;

        /// <summary>
        /// Set by StopExecution; NodeExecutable reads it to ignore any finish that arrives after an
        /// outside stop.
        /// </summary>
        protected bool _stoppedFromOutside;

        /// <summary>
        /// Filled by RequestInput or replaced wholesale by SetInputValues; every input getter reads
        /// from it.
        /// </summary>
        private Dictionary<string, object> _inputValues;
        
        protected BaseNodeExecutable(BaseNode node, INodeEnvironment parentScript, OnExitDelegate onExit)
        {
            _nodeEnvironment = parentScript;

            _baseNode = node;
            _onExit = onExit;
        }

        public virtual NodeState CreateState() { return _state; }
        public void SetState(NodeState state) { _state = state; }
        
        public bool GoalOnUnsynchronizedClock
        {
            // Without a state the flag reads false and assignments are dropped.
            get => _state?.GoalOnUnsynchronizedClock ?? false;
            set
            {
                if (_state != null)
                    _state.GoalOnUnsynchronizedClock = value;
            }
        }

        public virtual void Run(PortEnter portEnter)
        {
            _state.Enter(portEnter);
            RequestInput(() => { RunLogic(portEnter); });
        }

        public virtual void RunInnerAfterLoad(PortEnter portEnter)
        {
            _state.Enter(portEnter);
            RequestInput(() => { RunInnerLogic(portEnter); });
        }

        protected void RequestInput(Action loadedCallback)
        {
            _state.WaitForInput();

            var waitingParamsCount = _baseNode.Input?.Length ?? 0;
            // With no input ports the callback runs at once, synchronously, and _inputValues keeps
            // whatever it held before.
            if (waitingParamsCount == 0)
            {
                loadedCallback();
                return;
            }
            
            // Each request starts from an empty dictionary, so a value from an earlier run cannot
            // survive into this one.
            _inputValues = new Dictionary<string, object>();
            for (var i = 0; i < _baseNode.Input.Length; i++)
            {
                var input = _baseNode.Input[i];
                // Ports not fed by a connection, and every port when there is no environment, use
                // the value stored on the port itself.
                if (_nodeEnvironment?.IsPortFromConnected(input) != true)
                {
                    ParamLoaded(input, input.Value);
                }
                else
                {
                    // The reply may come now or later; only the count, not the order of replies
                    // across ports, decides when loading is complete.
                    _nodeEnvironment.GetOutputValueAsync(input, value => ParamLoaded(input, value));
                }
            }

            // Counts down from the port count. With three inputs of which one is connected, the
            // two direct calls bring it to 1, and the async reply brings it to 0 and runs
            // loadedCallback once. Values are keyed by port name, so two ports sharing a name keep
            // the later value.
            void ParamLoaded(Port port, object value)
            {
                waitingParamsCount--;
                _inputValues[port.Name] = value;
                if (waitingParamsCount == 0)
                {
                    loadedCallback();
                }
            }
        }

        protected virtual void RunInnerLogic(PortEnter portEnter)
        {
            _state.RunLogic();
        }
        protected virtual void RunLogic(PortEnter portEnter)
        {
            _state.RunLogic();
        }
        /// <summary>
        /// Finishes the state first, then hands the exit port and cleanUp flag to the onExit
        /// delegate when one was given.
        /// </summary>
        protected virtual void FinishLogic(PortExit port, bool cleanUp)
        {
            _state.FinishLogic(cleanUp);
            _onExit?.Invoke(port, cleanUp);
        }

        public void SetPortOutValue(string portName, object value)
        {
            // Models are stored as their IxvotraId rather than as the object, so outputs hold
            // identifiers.
            if (value is BaseModel model)
                value = model.IxvotraId;
            
            _state.SetOutput(portName, value);
        }

        public object GetOutputByPortName(string portName)
        {
            return _state.GetOutput(portName);
        }

        public void SetInputValues(Dictionary<string, object> inputValues)
        {
            _inputValues = inputValues;
        }

        public decimal GetNumberInputByPortName(string portName)
        {
            // Convert.ToDecimal turns a missing (null) input into 0 and throws on text that is not
            // a number.
            return Convert.ToDecimal(GetInputByPortName(portName));
        }

        public bool GetBoolInputByPortName(string portName)
        {
            // A null input reads as false.
            return Convert.ToBoolean(GetInputByPortName(portName));
        }
        
        public int GetIntInputByPortName(string portName)
        {
            // Goes through decimal, so Convert.ToInt32 rounds half to even: 2.5 gives 2 and 3.5
            // gives 4.
            return Convert.ToInt32(GetNumberInputByPortName(portName));
        }
        
        public string GetObjectInputByPortName(string portName)
        {
            return GetInputByPortName(portName)?.ToString();
        }
        
        /// <summary>
        /// An empty guid changes nothing. Otherwise the object named by this port's current output
        /// is deleted from storage unless some variable still refers to it, and the new object is
        /// stored under guid for portName; the port's output value is not written here.
        /// </summary>
        public void SetObject(string portName, string guid, object obj)
        {
            if (string.IsNullOrEmpty(guid))
                return;

            var oldGuid = GetOutputByPortName(portName) as string;
            if (oldGuid != null)
            {
                if (!GetEnvironment().HasAnyVariable(oldGuid))
                    GetEnvironment().DeleteStorageObject(oldGuid);
            }
            
            GetEnvironment().SetStorageObject(portName, guid, obj);
        }

        public T GetObjectInputByPortName<T>(string portName)
        {
            var guid = GetInputByPortName(portName)?.ToString();
            return GetStorageObjectByGuid<T>(guid);
        }

        public T GetStorageObjectByGuid<T>(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return default(T);
            
            var obj = GetEnvironment().GetStorageObject(guid);
            // A missing guid or object yields default(T); a stored object of another type makes
            // the cast throw InvalidCastException.
            return obj == null ? default(T) : (T) obj;
        }

        /// <summary>
        /// Splits the input into a profile id and a path, loads that smart object for the user's
        /// environment id, and passes the value at the path to callback. An unparsable input and a
        /// failed load both end with callback receiving null.
        /// </summary>
        public void GetSmartObjectInputByPortNameAsync(string portName, Action<object> callback)
        {
            var fullPath = Utils.GetSmartObjectPathsFromFullPath(GetInputByPortName(portName)?.ToString());
            if (fullPath != null)
            {
                string id = fullPath.Profile;
                string path = fullPath.Path;
                
                SmartStorage.LoadSmartObject(
                    GetEnvironment().GetUserData().EnvId, 
                    id, 
                    null, 
                    (parentData) => 
                    {
                        if (parentData != null)
                        {
                            var obj = parentData.GetStorageValue(path);
                            callback?.Invoke(obj);
                        }
                        else
                        {
                            IxvotraLogger.Critical("GET: parentData failed to load by " + id);
                            callback?.Invoke(null);
                        }
                    });
            }
            else
                callback?.Invoke(null);
        }

        /// <summary>
        /// Accepts a List&lt;object&gt; as is, or a SmartList&lt;T&gt; converted through its public
        /// ToList method by reflection and copied into a new List&lt;object&gt;. Null, non-generic
        /// and other generic types give null.
        /// </summary>
        public List<object> GetSmartListFromObject(object obj)
        {
            if (obj == null)
                return null;

            var objType = obj.GetType();
            if (!objType.IsGenericType)
                return null;

            var genericType = objType.GetGenericTypeDefinition();
            if (genericType == typeof(List<>))
            {
                // Only a List<object> is returned; another List<T> gives null.
                return obj as List<object>;
            }

            if (genericType != typeof(SmartList<>))
                return null;
            
            var lst = obj
                .GetType()
                .GetMethod("ToList")
                ?.Invoke(obj, null) as IList;
                
            return lst?.Cast<object>().ToList();
        }

        public string GetStringInputByPortName(string portName)
        {
            return GetInputByPortName(portName)?.ToString();
        }

        /// <summary>
        /// A missing port name is logged as critical and read as null, which the typed getters then
        /// turn into 0, false or null.
        /// </summary>
        public object GetInputByPortName(string portName)
        {
            if (_inputValues.TryGetValue(portName, out object value))
                return value;

            IxvotraLogger.Critical("Something went wrong... Failed to get Input at port " + portName + " for " + _baseNode?.Name + "[" + _baseNode?.Id + "]");
            return null;
        }

        public INodeEnvironment GetEnvironment() => _nodeEnvironment;

        public BaseNode GetNode() => _baseNode;

        public virtual void OnPreExit()
        {
        }

        /// <summary>
        /// Only raises the flag here; overrides add their own stopping.
        /// </summary>
        public virtual void StopExecution()
        {
            _stoppedFromOutside = true;
        }
        
        public IUserScriptEnvironment GetUserData()
        {
            return _nodeEnvironment.GetUserData();
        }
    }
}
