/*
 * Persisted record that ties a script's state to its script id.
 */
using Elrolix.Data; 
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class ScriptInstance : BaseData
    {
        [JsonProperty] private string instanceId;
        [JsonProperty] private string scriptId;
        [JsonProperty] private ScriptState state;

        /// <summary>
        /// Uses the id inside State, and falls back to the stored field when State or its
        /// InstanceId is null.
        /// </summary>
        [JsonIgnore] public string InstanceId => State?.InstanceId ?? instanceId;
        [JsonIgnore] public string ScriptId
        {
            get => scriptId;
            set => UpdateValue(ref scriptId, value);
        }
        
        [JsonIgnore] public ScriptState State
        {
            get => state;
            set => UpdateValue(ref state, value);
        }

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref state);
        }

        /// <summary>
        /// Both setters go through UpdateValue; State is set before ScriptId.
        /// </summary>
        public void Init(ScriptNode script, ScriptState scriptState)
        {
            State = scriptState;
            ScriptId = script.Id;
        }
    }
}
