/*
 * Versioned document entry identified by id; its Name always returns the id, so the name and id
 * indexes in UNInfo use the same key for it.
 */
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    internal class UNDocumentInfo : IDictionaryInfo
    {
        [JsonProperty("version")]
        public int Version { get; private set; }
        
        [JsonProperty("v2")] 
        public int Version2 { get; set; }
        
        [JsonIgnore]
        public string Name => Id;
        
        [JsonProperty("id")]
        public string Id { get; private set; }

        public UNDocumentInfo(string guid, string name, int version, int version2)
        {
            Id = guid;
            Version = version;
            Version2 = version2;
        }

        /// <summary>
        /// Only the two versions change, because the name is always the id.
        /// </summary>
        public void UpdateVersion(string name, int version, int version2)
        {
            Version = version;
            Version2 = version2;
        }

        public string GetUniqueId()
        {
            return Id;
        }
    }
}
