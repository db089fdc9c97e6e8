/*
 * Runs visual scripts for one user. Script definitions are loaded lazily from Storage by id or
 * name and cached in static dictionaries shared by every controller, while running
 * ScriptExecutable instances are tracked per controller, keyed by instance id. Init rebuilds the
 * caches, then resumes each saved state from the profile. Stop requests that arrive before that
 * finishes are queued and applied afterwards. A run registers its ScriptInstance in the profile's
 * ScriptsState and in the running map, and its completion handler removes it from both and raises
 * the completed event.
 */
using System; using System.Collections.Generic; using System.Linq;

using Elrolix.Data.SmartObjects; using Elrolix.Server; using Elrolix.VisualScripting.Nodes; 
using Elrolix.VisualScripting.Nodes.SetInfo; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class Controller
    {
        private bool _initialized;
        private ScriptsState _scriptsState;
        private readonly Dictionary<string, ScriptExecutable> _runningScripts = new Dictionary<string, ScriptExecutable>();
        private readonly List<string> _scriptsToStopOnLoad = new List<string>();

        /// <summary>
        /// These are static, so cached definitions are shared by all controllers, and every Init
        /// replaces all three collections through LoadStaticInfo.
        /// </summary>
        private static List<ScriptNode> _allScripts;
        private static Dictionary<string, ScriptNode> _scriptsByName;
        private static Dictionary<string, ScriptNode> _scriptsById;
        private readonly UserData _userData;
        
        /// <summary>
        /// Only the keys are read; each queued id is stored with the value 1.
        /// </summary>
        private static readonly Dictionary<string, int> _loadingScripts = new Dictionary<string, int>();

        internal Controller(UserData userData)
        {
            _userData = userData;
        }

        internal static void PreloadScripts()
        {
            // The keys are copied first because the loop removes entries, and removing while
            // enumerating Keys directly would throw.
            var loadingScripts = _loadingScripts.Keys.ToArray();
            foreach (var id in loadingScripts)
            {
                // Before the first Init, _scriptsById is null and nothing is found, so every id
                // stays queued for a later call. Ids that are found are now cached.
                if (GetScriptById(id) != null)
                    _loadingScripts.Remove(id);
            }
        }

        internal static void AddScriptToPreload(string id)
        {
            if (!_loadingScripts.ContainsKey(id))
                _loadingScripts.Add(id, 1);
        }

        internal void Init()
        {
            LoadStaticInfo();
            // The order matters: the caches must exist before LoadState looks up saved scripts by
            // id.
            Start(_userData.Profile);
        }

        internal void Clear()
        {
            if (!CheckIfVSInitialized()) return;

            // ToArray takes a snapshot, so the map may change during the loop without breaking
            // enumeration.
            foreach (var v in _runningScripts.ToArray())
            {
                v.Value.StopExecutionBecausePlayerLeft();
            }

            _runningScripts.Clear();
        }

        internal void Reset()
        {
            Clear();
            // The profile's saved states are reset between Clear and Init, so the following Init
            // resumes from the reset state.
            _userData.Profile.ScriptsState.Reset();
            Init();
        }

        private void Start(IxvotraProfile profile)
        {
            LoadState(profile);
            // The controller must be marked initialized first, because StopScriptPrivate returns
            // early while _initialized is false.
            MarkInitialized();
            StopRemovedScripts();
        }

        private void StopRemovedScripts()
        {
            // The loop walks backward so that RemoveAt(i) does not shift entries that have not
            // been visited yet.
            for (int i = _scriptsToStopOnLoad.Count - 1; i >= 0; i--)
            {
                var v = _scriptsToStopOnLoad[i];
                StopScriptPrivate(v);
                _scriptsToStopOnLoad.RemoveAt(i);
            }
        }

        internal void CheckScriptsStorageGarbage()
        {
            if (_runningScripts != null)
            {
                foreach (var script in _runningScripts)
                    script.Value.CheckStorage();
            }
        }

        internal string Run(ScriptNode scriptNode, string launcherId, OnExitDelegatePublic onExit, Dictionary<string, object> inputs)
        {
            return RunScript(scriptNode, launcherId, null, onExit, null, inputs);
        }

        #region Public Methods

        /// <summary>
        /// Before initialization the id is queued and only stopped after Start has resumed the
        /// saved scripts, so a script restored from state can still be stopped.
        /// </summary>
        public void StopScript(string scriptInstanceId)
        {
            if (_initialized)
                StopScriptPrivate(scriptInstanceId);
            else
                _scriptsToStopOnLoad.Add(scriptInstanceId);
        }

        private void StopScriptPrivate(string scriptInstanceId)
        {
            if (!CheckIfVSInitialized()) return;

            if (_runningScripts.TryGetValue(scriptInstanceId, out var script))
            {
                script.StopExecution();
                // OnScriptCompleted also removes this key; Dictionary.Remove on a missing key just
                // returns false.
                _runningScripts.Remove(scriptInstanceId);
            }
        }

        #endregion

        #region Init Part

        private void LoadStaticInfo()
        {
            NodesManager.Init();
            _allScripts = new List<ScriptNode>();
            _scriptsByName = new Dictionary<string, ScriptNode>();
            _scriptsById = new Dictionary<string, ScriptNode>();
        }

        private void LoadState(IxvotraProfile source)
        {
            _scriptsState = source.ScriptsState;
            // The loop runs backward because states whose script can't be found are removed in
            // place.
            for (int i = _scriptsState.States.Count - 1; i >= 0; i--)
            {
                var loadedScript = _scriptsState.States[i];
                var state = loadedScript.State;

                // The wrapper's instance id is copied onto the inner state when only the wrapper
                // has one, since the running map is keyed by state.InstanceId.
                if (string.IsNullOrEmpty(state.InstanceId) && !string.IsNullOrEmpty(loadedScript.InstanceId))
                    state.InstanceId = loadedScript.InstanceId;

                var script = GetScriptById(loadedScript.ScriptId);
                // A state whose script can't be loaded is dropped from the profile. A state whose
                // script fails validation stays saved but is not resumed.
                if (script == null)
                    _scriptsState.States.RemoveAt(i);
                else if (script.ValidateScript())
                {
                    var newEnvironment = new ScriptRootEnvironment(_userData);
                    var executeScript = new ScriptExecutable(script, newEnvironment,
                        (port, cleanUp) =>
                        {
                            // Restored scripts pass a null onComplete, so their out params reach
                            // no caller; only the cleanup and the completion event happen.
                            OnScriptCompleted(loadedScript, port, newEnvironment, null);
                        },
                        null);
                    // The environment gets the executable before LoadState and Run are called.
                    newEnvironment.Init(script, state, executeScript);
                    executeScript.LoadState(state);
                    // Add throws if two saved states share an InstanceId.
                    _runningScripts.Add(state.InstanceId, executeScript);
                    executeScript.Run();
                }
            }
        }

        private void OnScriptCompleted(ScriptInstance loadedScript, PortExit port, ScriptRootEnvironment env, Action<Dictionary<string, object>> onComplete)
        {
            var scriptInstanceId = loadedScript.State.InstanceId;
            // Outputs are handed to onComplete before the instance is removed from the saved state
            // and the running map.
            env.ConnectOutParams(objects =>
            {
                onComplete?.Invoke(objects);
            });

            _scriptsState.RemoveScript(scriptInstanceId);
            _runningScripts.Remove(scriptInstanceId);
            
            // A null port sends a null port name in the event.
            ExternalEvents.VisualScripting.InvokeScriptWasCompleted(scriptInstanceId, loadedScript.ScriptId, port?.Name);
        }

        private void MarkInitialized()
        {
            _initialized = true;
            ExternalEvents.VisualScripting.InvokeOnInitialized();
        }

        #endregion

        #region Executing Part

        public string RunScriptById(string id, OnExitDelegatePublic onExit, Dictionary<string, object> inputs)
        {
            var script = GetScriptById(id);
            if (script != null)
                return RunScript(script, null, null, onExit, null, inputs);

            // Returning null here matches what RunScript returns for a script that fails
            // validation.
            IxvotraLogger.Critical("Script wasn't found (id): " + id, true);
            return null;
        }

        public string RunScriptByName(string name, OnExitDelegatePublic onExit, Dictionary<string, object> inputs)
        {
            var script = GetScriptByName(name);
            if (script != null)
                return RunScript(script, null, null, onExit, null, inputs);

            IxvotraLogger.Critical("Script wasn't found (name): " + name, true);
            return null;
        }

        internal string RelaunchScript(ScriptNode script, string launcherId, OnExitDelegate onExit, OnExitDelegatePublic onExitPublic, string instanceId, Dictionary<string, object> inputs)
        {
            return RunScript(script, launcherId, onExit, onExitPublic, instanceId, inputs);
        }

        private string RunScript(ScriptNode script, string launcherId, OnExitDelegate onExit,
            OnExitDelegatePublic onExitPublic,
            string instanceId,
            Dictionary<string, object> inputs)
        {
            if (!script.ValidateScript())
                return null;

            var loadedScript = new ScriptInstance();
            var newEnvironment = new ScriptRootEnvironment(_userData);
            ScriptState state = null;
            // This default handler applies only when the caller gives no onExit. RelaunchScript
            // can pass its own, and then OnScriptCompleted is not called from here.
            onExit ??= (port, cleanUp) =>
            {
                OnScriptCompleted(loadedScript, port, newEnvironment,
                    objects =>
                    {
                        // A null exit port means onExitPublic is not invoked.
                        if (port != null)
                        {
                            var parameters = new Dictionary<string, object>();
                            if (objects != null)
                            {
                                foreach (var obj in objects)
                                {
                                    // Each output value is also tried as a key into the script's
                                    // storage. For example, outputs {score: "v1"} with storage
                                    // v1→42 report score=42, and a value with no matching key is
                                    // reported as is. The captured state is assigned below, before
                                    // Run.
                                    if (obj.Key != null && obj.Value != null)
                                        parameters.Add(obj.Key, state.storage.TryGetValue(obj.Value?.ToString(), out var val) ? val : obj.Value);
                                }
                            }

                            onExitPublic?.Invoke(port.Name, parameters);
                        }
                    });
            };
            var executeScript = new ScriptExecutable(script, newEnvironment, onExit, onExitPublic);
            // The InstanceId of the returned state becomes the key in the running map and the
            // return value.
            state = executeScript.CreateState(instanceId, inputs) as ScriptState;
            state.LauncherId = launcherId;
            newEnvironment.Init(script, state, executeScript);
            loadedScript.Init(script, state);
            
            // Both registrations happen before Run, so a completion raised during Run finds the
            // entries it removes.
            _scriptsState.States.Add(loadedScript);
            _runningScripts.Add(loadedScript.State.InstanceId, executeScript);
            executeScript.Run();

            return loadedScript.State.InstanceId;
        }

        #endregion

        #region Static Library Methods

        private static ScriptNode AddScript(string scriptString)
        {
            var script = JsonConvert.DeserializeObject<ScriptNode>(scriptString);
            _allScripts.Add(script);
            return script;
        }
        
        /// <summary>
        /// Unlike the id lookup, this does not guard against null caches, so Init must have run
        /// first.
        /// </summary>
        private ScriptNode GetScriptByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_scriptsByName.TryGetValue(name, out var sc))
                return sc;

            // A miss is cached as a null under the name, so later lookups return null without
            // asking Storage again.
            var scriptJson = Storage.GetScriptByName(name);
            if (!string.IsNullOrEmpty(scriptJson))
            {
                sc = AddScript(scriptJson);
                // The cache for the other key is also filled, so a later lookup by id hits the
                // cache.
                if (!string.IsNullOrEmpty(sc.Id))
                    _scriptsById.Add(sc.Id, sc);
            }
            _scriptsByName.Add(name, sc);
            return sc;
        }
        
        internal static ScriptNode GetScriptById(string id)
        {
            return GetScriptByIdPrivate(id);
        }
        
        private static ScriptNode GetScriptByIdPrivate(string id)
        {
            // This returns null before the first Init, when the caches don't exist yet.
            if (string.IsNullOrEmpty(id) || _scriptsById == null)
                return null;

            if (_scriptsById.TryGetValue(id, out var sc))
                return sc;

            var scriptJson = Storage.GetScriptById(id);
            if ( !string.IsNullOrEmpty(scriptJson))
            {
                sc = AddScript(scriptJson);
                if (!string.IsNullOrEmpty(sc.Name))
                    _scriptsByName.Add(sc.Name, sc);
            }
            // Null results are cached as well, so Storage is asked about a missing id only once
            // per Init.
            _scriptsById.Add(id, sc);
            return sc;
        }

        #endregion

        /// <summary>
        /// Logs a warning and returns false until MarkInitialized has run.
        /// </summary>
        private bool CheckIfVSInitialized()
        {
            if (_initialized) return true;

            IxvotraLogger.Warning("Visual Scripting is not initialized. Please subscribe to 'Elrolix.ExternalEvents.VisualScripting.OnInitializedEvent'");
            return false;
        }
    }
}
