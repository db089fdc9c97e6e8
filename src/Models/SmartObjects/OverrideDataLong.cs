/*
 * Holds a long override value from JSON and returns it boxed as an object.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    internal class OverrideDataLong : OverrideData
    {
        [JsonProperty("value")]
        public readonly long Value;
        public override object GetValue() { return Value; }
    }
}
