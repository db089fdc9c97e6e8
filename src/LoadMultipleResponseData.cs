/*
 * Data shapes for load and save responses and for save requests, read and written with
 * Newtonsoft.Json. Response types keep their payload in private fields marked JsonProperty and
 * expose it through JsonIgnore properties, so each value is serialized once, under the field's
 * name. LoadData is generic over the stored value type. The single and multiple load responses
 * wrap one LoadData or an array of them.
 */
using Newtonsoft.Json;

namespace Elrolix
{
    public class LoadData<T> : ResponseData
    {
        [JsonProperty]
        private int version;
        [JsonProperty]
        private string key;
        /// <summary>
        /// The JSON name is set to value explicitly, because the field itself has another name.
        /// </summary>
        [JsonProperty("value")]
        private T loadedValue;
        [JsonIgnore]
        public int Version
        {
            get => version;
            set => version = value;
        }
        
        [JsonIgnore]
        public string Key
        {
            get => key;
            set => key = value;
        }
        
        [JsonIgnore]
        public T Value
        {
            get => loadedValue;
            set => loadedValue = value;
        }
    }
    
    public class LoadMultipleResponseData<T> : ResponseData
    {
        [JsonProperty]
        private LoadData<T>[] data;
        [JsonIgnore]
        public LoadData<T>[] Data
        {
            get => data;
            set => data = value;
        }
    }
    
    public class LoadResponseData<T> : ResponseData
    {
        [JsonProperty]
        private LoadData<T> data;
        [JsonIgnore]
        public LoadData<T> Data
        {
            get => data;
            set => data = value;
        }
    }
    
    public class SaveData
    {
        [JsonProperty]
        private int version;
        /// <summary>
        /// Read-only here; within this class the field is set only by deserialization.
        /// </summary>
        [JsonIgnore]
        public int Version => version;
    }
    
    public class SaveResponseData : ResponseData
    {
        [JsonProperty]
        private SaveData data;
        [JsonIgnore]
        public SaveData Data => data;
    }

    /// <summary>
    /// Carries the version reported for each saved key, as a list of key and version pairs.
    /// </summary>
    public class SaveSeveralData
    {
        [JsonProperty]
        private System.Collections.Generic.List<SaveSeveralVersionData> versions;
        [JsonIgnore]
        public System.Collections.Generic.List<SaveSeveralVersionData> Versions => versions;
    }
    
    public class SaveSeveralVersionData
    {
        [JsonProperty]
        private int version;
        [JsonProperty]
        private string key;
        
        [JsonIgnore]
        public int Version => version;
        
        [JsonIgnore]
        public string Key => key;
    }

    /// <summary>
    /// Unlike the response types, this request uses public fields and is marked Serializable.
    /// version starts at -1. value is typed object, so any payload fits.
    /// </summary>
    [System.Serializable]
    public class SaveSeveralRequestData
    {
        public string key;
        public int version = -1;
        public object value;
    }
    
    public class SaveSeveralResponseData : ResponseData
    {
        [JsonProperty]
        private SaveSeveralData data;
        [JsonIgnore]
        public SaveSeveralData Data => data;
    }
}
