/*
 * A named set of override groups, with both fields read straight from the JSON.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    class OverrideInfo : BaseModel
    {
        [JsonProperty("groups")]
        public readonly OverrideGroup[] Groups;
        [JsonProperty("name")]
        public readonly string Name;
    }
}
