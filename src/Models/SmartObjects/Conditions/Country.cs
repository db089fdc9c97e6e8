/*
 * Passes when the profile's GeneralInfo.Country value equals Code.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class Country : ProfileField
    {
        [JsonProperty("code")]
        public readonly string Code;

        protected override PassType CanPass(object value)
        {
            // A value that is not a string becomes null through the as cast before the comparison.
            if (Utils.Compare(value as string, Code, ComparisonType.Equal) == false)
                return PassType.False;

            return PassType.True;
        }

        /// <summary>
        /// Runs after JSON deserialization and sets FullPath to the fixed country field, replacing
        /// any path read from JSON.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserializedMethod(StreamingContext context)
        {
            FullPath = new ProfileFullPath("SmartObjects.IxvotraProfile", "GeneralInfo.Country");
        }
    }
}
