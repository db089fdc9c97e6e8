/*
 * Abstract base for templates that carry a priority and a condition. The condition id is looked up
 * through DataManager each time Condition is read.
 */
using Elrolix.Models.SmartObjects.Conditions;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public abstract class ConditionalTemplate : BaseModel
    {
        [JsonProperty]
        private string ixvotraIdCondition;

        [JsonProperty("priority")]
        public readonly int Priority;
        
        [JsonIgnore] 
        public Logic Condition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdCondition);
    }
}
