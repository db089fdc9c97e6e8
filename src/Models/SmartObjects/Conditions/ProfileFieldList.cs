/*
 * A condition on a list stored in the player profile. It first keeps the elements that pass the
 * optional Filter logic. It then checks the number of those elements, or whether any of them
 * passes Condition, or whether each one does. Subscribe loads the profile data for the environment
 * and, if the path resolves to a BaseData, registers a change callback that re-evaluates the
 * condition. The matching removal action is stored under the environment id, so Unsubscribe can
 * remove exactly that callback.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class ProfileFieldList : ProfileField
    {
        [JsonProperty] string ixvotraIdCondition;
        [JsonProperty] string ixvotraIdFilter;

        [JsonIgnore]
        public Logic Condition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdCondition);
        [JsonIgnore]
        public Logic Filter => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdFilter);
        
        [JsonProperty("checkType")] public readonly ConditionCheckType CheckType;
        [JsonProperty("comparison")] public readonly ComparisonType Comparison;
        [JsonProperty("value")] public readonly int Value;

        /// <summary>
        /// Keyed by environment id. A second Subscribe for the same id overwrites the earlier
        /// removal action.
        /// </summary>
        Dictionary<string, Action> _subscribedCallbacks = new Dictionary<string, Action>();

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);

            // Until this load callback runs, no removal action exists for the environment, and
            // Unsubscribe only calls the base.
            SmartStorage.LoadSmartObject(environment.EnvId, FullPath.Profile, null, parentData =>
            {
                if (parentData.GetStorageValue(FullPath.Path) is BaseData baseData)
                {
                    // canWait is ignored; every change simply re-evaluates through OnUpdate.
                    Action<bool> onUpdateValue = (canWait) =>
                    {
                        OnUpdate(environment);
                    };
                    baseData.SubscribeForChanges(onUpdateValue);
                    _subscribedCallbacks[environment.EnvId] = () =>
                    {
                        baseData.UnsubscribeFromChanges(onUpdateValue);
                    };
                }
            });
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);

            if (_subscribedCallbacks.ContainsKey(environment.EnvId))
            {
                _subscribedCallbacks[environment.EnvId]?.Invoke();
                _subscribedCallbacks.Remove(environment.EnvId);
            }
        }
        
        protected override PassType CanPass(object value)
        {
            if (value is SmartListBase list)
            {
                List<BaseData> baseDatas = GetFilteredElements(list);

                switch (CheckType)
                {
                    case ConditionCheckType.Count:
                        {
                            // Count compares only the number of filtered elements against Value,
                            // not their contents.
                            if (!Utils.Compare(baseDatas.Count, Value, Comparison))
                                return PassType.False;
                            return PassType.True;
                        }
                    case ConditionCheckType.Any:
                        {
                            // With no Condition, Any passes as soon as one filtered element
                            // exists. An empty filtered list fails.
                            foreach (var baseData in baseDatas)
                                if (Condition == null || Condition.CanPass(baseData))
                                    return PassType.True;
                            return PassType.False;
                        }
                    case ConditionCheckType.Each:
                        {
                            // Each passes on an empty filtered list, and it always passes when
                            // Condition is missing.
                            foreach (var baseData in baseDatas)
                                if (Condition != null && !Condition.CanPass(baseData))
                                    return PassType.False;
                            return PassType.True;
                        }
                }
            }
            else
                IxvotraLogger.Critical("Trying to access not List Type : " + FullPath.Profile + " : " + FullPath.Path, true);

            // Reached for non-list values and for CheckType values that have no case above.
            return PassType.False;
        }

        List<BaseData> GetFilteredElements(SmartListBase originalList)
        {
            List<BaseData> filteredList = new List<BaseData>();
            for (int i = 0; i < originalList.Count; ++i)
            {
                // Null or non-BaseData elements are logged and skipped rather than counted.
                var element = originalList.GetElementAtIndex(i) as BaseData;
                if (element == null)
                    IxvotraLogger.Warning($"Element is null or not a {nameof(BaseData)} : {FullPath.Profile} : {FullPath.Path} : [{i}]");
                else if (Filter == null || Filter.CanPass(element))
                    filteredList.Add(element);
            }
            return filteredList;
        }
    }
}
