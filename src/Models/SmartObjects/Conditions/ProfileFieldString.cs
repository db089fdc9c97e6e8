/*
 * Passes when the field value, taken as a string, compares against Value by Comparison. A
 * non-string value arrives as null.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class ProfileFieldString : ProfileFieldCompare
    {
        [JsonProperty("value")] public readonly string Value;

        protected override PassType CanPass(object value)
        {
            if (!Utils.Compare(value as string, Value, Comparison))
                return PassType.False;
            return PassType.True;
        }
    }
}
