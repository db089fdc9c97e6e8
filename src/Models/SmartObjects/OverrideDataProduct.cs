/*
 * Holds a product override read from the JSON value field and returns it as an object.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    class OverrideDataProduct : OverrideData
    {
        [JsonProperty("value")]
        public readonly IxvotraProduct Value;
        public override object GetValue() { return Value; }
    }
}
