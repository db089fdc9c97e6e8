/*
 * Passes when the profile's install version compares to Value under the configured comparison,
 * with both parsed as System.Version.
 */
using System;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class InstallVersion : Base
    {
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
        
        [JsonProperty("value")]
        public readonly String Value;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var installVersion = Elrolix.LiveOps.Profile.GeneralInfo.InstallVersion;
            // With no install version yet the result is Delayed, so And and Or treat it as pending
            // rather than failing.
            if (installVersion == null)
                return PassType.Delayed;

            // Version.Parse throws on a string it cannot read.
            var curVersion = Version.Parse(installVersion);
            var confValue = Version.Parse(Value);
            if (Utils.Compare(curVersion, confValue, Comparison) == false)
                return PassType.False;

            return PassType.True;
        }
    }
}
