using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrolix.Analytics
{
    /// <summary>
    /// One analytics event: its name and its parameters (null when it has none). Sent in the
    /// "events" array of a batch and kept in the analytics cache file, so it is read back from
    /// JSON as well.
    /// </summary>
    internal class AEventInfo
    {
        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("params")]
        public Dictionary<string, object> Params { get; private set; }

        public AEventInfo(string name, Dictionary<string, object> prms = null)
        {
            Name = name;
            Params = prms;
        }
    }
}
