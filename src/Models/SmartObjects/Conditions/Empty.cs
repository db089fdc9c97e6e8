/*
 * Returns True or False purely from the configured Pass flag and has no subscriptions, so it acts
 * as a constant in a condition tree.
 */
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class Empty : Base
    {
        [JsonProperty("pass")]
        public readonly bool Pass;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (Pass == false)
                return PassType.False;

            return PassType.True;
        }
    }
}
