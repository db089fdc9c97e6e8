/*
 * Holds an override value read through the localized string converter and returns it as an object.
 */
using Newtonsoft.Json;
using Elrolix.Localization;

namespace Elrolix.Models.SmartObjects
{
    class OverrideDataLocalizedString : OverrideData
    {
        [JsonProperty("value"), JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Value;
        public override object GetValue() { return Value; }
    }
}
