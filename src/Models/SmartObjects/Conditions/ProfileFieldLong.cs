/*
 * Passes when the field value, converted by Utils.ToLong, compares against Value using the
 * inherited Comparison.
 */
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class ProfileFieldLong : ProfileFieldCompare
    {
        [JsonProperty("value")] public readonly long Value;

        protected override PassType CanPass(object value)
        {
            if (!Utils.Compare(Utils.ToLong(value), Value, Comparison))
                return PassType.False;
            return PassType.True;
        }
    }
}
