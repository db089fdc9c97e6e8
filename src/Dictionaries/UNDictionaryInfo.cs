/*
 * Versioned dictionary entry keyed by a fixed id, carrying a name and two separate version
 * counters read from JSON.
 */
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    internal class UNDictionaryInfo : IDictionaryInfo
    {
        [JsonProperty("version")]
        public int Version { get; private set; }
        
        [JsonProperty("v2")] 
        public int Version2 { get; set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("id")]
        public string Id { get; }

        public UNDictionaryInfo(string id, string name, int version, int version2)
        {
            Id = id;
            Name = name;
            Version = version;
            Version2 = version2;
        }

        /// <summary>
        /// Replaces the name and both versions; the id never changes, so the entry's key in an id
        /// index stays valid.
        /// </summary>
        public void UpdateVersion(string name, int version, int version2)
        {
            Name = name;
            Version = version;
            Version2 = version2;
        }

        public string GetUniqueId()
        {
            return Id;
        }
    }
}
