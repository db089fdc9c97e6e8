/*
 * Condition that passes only when the environment's platform number equals the configured integer.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class ElrolixPlatform : Base
    {
        [JsonProperty("value")]
        public readonly int Value;
        
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if(environment.ElrolixPlatform != Value) return PassType.False;

            return PassType.True;
        }
    }
}
