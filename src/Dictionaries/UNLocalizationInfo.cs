/*
 * JSON model of localization data: an overall version plus a map of per-language versions keyed by
 * the JSON language key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    public class UNLocalizationInfo
    {
        [JsonProperty("version")]
        internal int Version { get; set; }
        
        [JsonProperty("languages")]
        internal Dictionary<string, LanguageInfo> Languages { get; set; }
        
        public class LanguageInfo
        {
            [JsonProperty("v")]
            public int Version { get; private set; }

            /// <summary>
            /// The public parameterless constructor lets Json.NET create entries, while code uses
            /// the internal constructor and UpdateVersion.
            /// </summary>
            public LanguageInfo()
            {
            }

            internal LanguageInfo(int version)
            {
                Version = version;
            }

            internal void UpdateVersion(int version)
            {
                Version = version;
            }
        }
    }
}
