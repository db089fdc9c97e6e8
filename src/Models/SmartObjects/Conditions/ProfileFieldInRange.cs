/*
 * Passes when the field value, converted to decimal, lies in the half-open range [Min, Max). For
 * example, with Min 1 and Max 5, 4.9 passes but 5 does not.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class ProfileFieldInRange : ProfileField
    {
        [JsonProperty("min")] public readonly decimal Min;
        [JsonProperty("max")] public readonly decimal Max;

        protected override PassType CanPass(object value)
        {
            decimal valueData = Utils.ToDecimal(value);
            if (valueData < Min || valueData >= Max)
                return PassType.False;
            return PassType.True;
        }
    }
}
