/*
 * Condition that compares the running app version with a configured version string using the
 * configured comparison.
 */
using System;
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class AppVersion : Base
    {
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
        
        [JsonProperty("value")]
        public readonly string Value;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            // Both strings go through System.Version.Parse, which throws on null or malformed
            // input and compares part by part as numbers: app 1.2.0 against value 1.10 is lower,
            // since 2 is less than 10.
            var a = System.Version.Parse(environment.AppVersion);
            var b = System.Version.Parse(Value);
            
            if(!Utils.Compare(a, b, Comparison))
                return PassType.False;

            return PassType.True;
        }
    }
}
