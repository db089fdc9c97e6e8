/*
 * Groups override entries under the condition inherited from ConditionalTemplate. The serialized
 * id list is turned into OverrideData objects on first read, and that array is kept for later
 * reads.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    class OverrideGroup : ConditionalTemplate
    {
        [JsonProperty]string[] ixvotraIdOverrides;
        OverrideData[] overrides;
        [JsonIgnore]
        public OverrideData[] Overrides
        {
            get
            {
                // Lookups run only once: later reads return the cached array even if the lookups
                // would now give other results, and a null id list caches an empty array.
                if (overrides == null)
                {
                    if (ixvotraIdOverrides == null)
                        return overrides = Array.Empty<OverrideData>();
                    overrides = new OverrideData[ixvotraIdOverrides.Length];
                    for (int i = 0; i < ixvotraIdOverrides.Length; i++)
                        overrides[i] = DataManager.GetModelByIxvotraId<OverrideData>(ixvotraIdOverrides[i]);
                }
                return overrides;
            }
        }
    }
}
