/*
 * Holds a deserialized daily bonus: its name, its type, an array of rewards, a separate bonus
 * reward, and the id of a Logic condition that DataManager looks up each time Condition is read.
 */
using System;
using UnityEngine;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;
using Elrolix.Models.SmartObjects.Conditions;

namespace Elrolix.Models.LiveOps
{
    class DailyBonus : BaseModel
    {
        [JsonProperty] string ixvotraIdCondition;

        [JsonProperty("name")] public readonly string Name;
        [JsonProperty("type")] public readonly DailyBonusType Type;
        
        [JsonProperty("rewards")] public readonly Reward[] Rewards;
        [JsonProperty("bonusReward")] public readonly Reward BonusReward;

        /// <summary>
        /// Resolved from ixvotraIdCondition on every access rather than stored.
        /// </summary>
        [JsonIgnore]
        public Logic Condition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdCondition);
    }
}
