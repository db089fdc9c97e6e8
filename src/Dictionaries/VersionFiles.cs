/*
 * Json.NET models for small version files: a bare version, the smart-object defaults version with
 * its path, defaults content keyed by object name, and addressables hashes keyed by integer
 * platform. Each field maps to the JSON name given in its attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    internal class VersionMeta
    {
        [JsonProperty("version")] 
        public int Version;
    }

    internal class SmartObjectsDefaultsVersion
    {
        [JsonProperty("version")] 
        public int Version;
        [JsonProperty("path")]
        public string Path;
    }

    internal class SmartObjectsDefaults
    {
        [JsonProperty("version")] 
        public int Version;
        [JsonProperty("defaults")]
        public List<SmartObjectDefaults> Defaults;
    }

    internal class SmartObjectDefaults
    {
        [JsonProperty("name")] 
        public string Name;
        [JsonProperty("defaults")]
        public string Defaults;
    }

    internal class AddressablesPlatform
    {
        [JsonProperty("hash")] 
        public string Hash;
    }
    
    internal class AddressablesFile
    {
        [JsonProperty("platforms")] 
        public Dictionary<int, AddressablesPlatform> Platforms;
    }
}
