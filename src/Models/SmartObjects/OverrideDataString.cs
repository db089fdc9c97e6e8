/*
 * Holds a plain string override from the JSON value field, returned as an object.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    class OverrideDataString : OverrideData
    {
        [JsonProperty("value")]
        public readonly string Value;
        public override object GetValue() { return Value; }
    }
}
