/*
 * A profile field condition that passes only when the field value is a bool equal to Value; any
 * non-bool value fails.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class ProfileFieldBool : ProfileField
    {
        [JsonProperty("value")] public readonly bool Value;

        protected override PassType CanPass(object value)
        {
            if (!(value is bool boolValue))
                return PassType.False;
            if (boolValue != Value)
                return PassType.False;
            return PassType.True;
        }
    }
}
