/*
 * Serves as the outermost environment of a top-level script: it answers input-port queries from
 * the launch inputs held in the state, supplies user data, and sends a reset back to the
 * executable, while the other environment calls throw NotSupportedException. Init must be given
 * the script, its state and its executable before inputs are read or ConnectOutParams runs.
 * ConnectOutParams gathers the script's output values asynchronously and reports them once all
 * have arrived.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;

namespace Elrolix.VisualScripting
{
    internal class ScriptRootEnvironment : INodeEnvironment
    {
        private ScriptNode _script;
        private UserData _userData;
        protected ScriptState _state;
        private ScriptExecutable _nodeEnvironment;

        public void Init(ScriptNode script, ScriptState state, ScriptExecutable executable)
        {
            _state = state;
            _nodeEnvironment = executable;
            _script = script;
        }

        public bool IsPortFromConnected(Port port)
        {
            // An input counts as connected whenever the launch inputs hold a key with the port's
            // name, even one whose value is null.
            return _state.input.ContainsKey(port.Name);
        }

        public bool IsPortToConnected(Port port)
        {
            throw new NotSupportedException();
        }

        public void GetOutputValueAsync(Port portIn, PortValueDelegate callback)
        {
            if (_state.input.TryGetValue(portIn.Name, out var value))
            {
                callback.Invoke(value);
                return;
            }

            // A missing input still calls back, with the null that TryGetValue leaves in value.
            callback.Invoke(value);
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Reset(ScriptExecutable scriptExecutable)
        {
            // The executable's own Reset stops it and relaunches the script.
            scriptExecutable.Reset(scriptExecutable);
        }

        public string GetVariableValue(string variableId)
        {
            throw new NotSupportedException();
        }

        public object GetStorageObject(string guid)
        {
            throw new NotSupportedException();
        }

        public string GetScriptId()
        {
            throw new NotSupportedException();
        }

        public string GetLauncherId()
        {
            throw new NotSupportedException();
        }

        public string GetParentNodeId()
        {
            throw new NotSupportedException();
        }

        public void SetStorageObject(string portName, string guid, object obj)
        {
            throw new NotSupportedException();
        }

        public bool HasAnyVariable(string variableId)
        {
            throw new NotSupportedException();
        }

        public void DeleteStorageObject(string guid)
        {
            throw new NotSupportedException();
        }

        public void DeleteVariable(string variableId)
        {
            throw new NotSupportedException();
        }

        public void SetVariableValue(string variableId, string variableValue)
        {
            throw new NotSupportedException();
        }

        public string GetSystemVariableValue(string variableId)
        {
            throw new NotSupportedException();
        }

        public void SetSystemVariableValue(string variableId, string variableValue)
        {
            throw new NotSupportedException();
        }

        public ScriptRootEnvironment(UserData userData)
        {
            _userData = userData;
        }

        public IUserScriptEnvironment GetUserData()
        {
            return _userData;
        }

        internal void ConnectOutParams(Action<Dictionary<string, object>> loadedCallback = null)
        {
            // Counts outputs still awaited; each unconnected output and each delivered value takes
            // one off, and the dictionary is built when the count reaches 0. With three outputs
            // and one unconnected, it drops from 3 to 2 at once, then to 1 and 0 as the two values
            // arrive.
            var waitingParamsCount = _script.Output?.Length ?? 0;

            void CheckLoadedParam(Port port, object value)
            {
                // Each value is stored on the executable's output port first, so the final read
                // below finds it.
                _nodeEnvironment.SetPortOutValue(port.Name, value);
                CheckLoadedParams();
            }

            void CheckLoadedParams()
            {
                waitingParamsCount--;

                if (waitingParamsCount == 0)
                {
                    var outParams = new Dictionary<string, object>();

                    // Every output is read back, unconnected ones included, with whatever value
                    // its port holds.
                    for (var i = 0; i < _script.Output.Length; i++)
                    {
                        var paramValue = _nodeEnvironment.GetOutputByPortName(_script.Output[i].Name);
                        outParams.Add(_script.Output[i].Name, paramValue);
                    }
                    
                    loadedCallback?.Invoke(outParams);
                }
            }

            // A script with no outputs reports null, not an empty dictionary.
            if (waitingParamsCount == 0)
            {
                loadedCallback?.Invoke(null);
                return;
            }

            for (var i = 0; i < _script.Output.Length; i++)
            {
                var param = _script.Output[i];
                var scriptOutput = _script.GetPortOutByName(param.Name);
                var isOutputConnected = _nodeEnvironment.IsPortFromConnected(scriptOutput);
                if (!isOutputConnected)
                {
                    CheckLoadedParams();
                    continue;
                }

                _nodeEnvironment.GetOutputValueAsync(scriptOutput, value => { CheckLoadedParam(scriptOutput, value); });
            }
        }
    }
}
