/*
 * Passes when the environment's platform id equals the configured integer Value; it has no
 * subscriptions.
 */
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class Platform : Base
    {
        [JsonProperty("value")]
        public readonly int Value;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (environment.PlatformId != Value)
                return PassType.False;

            return PassType.True;
        }
    }
}
