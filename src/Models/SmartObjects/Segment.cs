/*
 * Describes a named segment whose options are stored in JSON as ids. The options are turned into
 * SegmentOption models on first read and kept for reuse.
 */
using System;

using Newtonsoft.Json;

using Elrolix.Data.SmartObjects;

namespace Elrolix.Models.SmartObjects
{
    public class Segment : BaseModel
    {
        [JsonProperty] string[] ixvotraIdOptions;
        SegmentOption[] options;
        [JsonProperty("name")]
        public readonly string Name;
        [JsonProperty("description")]
        public readonly string Description;

        [JsonIgnore]
        public SegmentOption[] Options
        {
            get
            {
                // The array is filled only once, so options looked up later are not seen; a null
                // id list caches an empty array, so the lookup never runs again.
                if (options == null)
                {
                    if (ixvotraIdOptions == null)
                        return options = Array.Empty<SegmentOption>();
                    options = new SegmentOption[ixvotraIdOptions.Length];
                    for (int i = 0; i < ixvotraIdOptions.Length; i++)
                        options[i] = DataManager.GetModelByIxvotraId<SegmentOption>(ixvotraIdOptions[i]);
                }
                return options;
            }
        }
    }
}
