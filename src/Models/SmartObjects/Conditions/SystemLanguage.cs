/*
 * Passes when the environment's language is the Language model resolved from the configured id.
 * The id is looked up on each access and compared with the != operator.
 */
using System;
using Elrolix.Models.Core;
using Newtonsoft.Json;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    internal class SystemLanguage : Base
    {
        [JsonProperty]
        private String ixvotraIdValue;

        [JsonIgnore]
        public Language Value
        {
            get
            {
                return DataManager.GetModelByIxvotraId<Language>(ixvotraIdValue);
            }
        }
        
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (environment.Language != Value)
                return PassType.False;

            return PassType.True;
        }
    }
}
