/*
 * Passes when the environment's engine version string compares to Value under the configured
 * comparison through Utils.Compare. The string is not parsed into a version here.
 */
using System;
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class EngineVersion : Base
    {
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
        [JsonProperty("value")]
        public readonly String Value;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (Utils.Compare(environment.EngineVersion, Value, Comparison) == false)
                return PassType.False;

            return PassType.True;
        }
    }
}
