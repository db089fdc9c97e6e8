/*
 * Manages value overrides on models for one user context, plus a store-reward multiplier. Init
 * subscribes every override group's condition with the user's conditions manager. When a condition
 * passes, each override in the group is applied at the group's priority; when it fails, each is
 * cancelled. Overrides are kept per model id and parameter path, and only the highest-priority one
 * is written to the model. The pre-override value is remembered, so removing the last override
 * restores it. Clear restores the recorded defaults and active overrides and drops the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.Server;

namespace Elrolix
{
    internal class OverridesManager : SmartObjects.IConditionsListener
    {
        private const string STORE_ITEMS_REWARD_ARRAY = "Reward.Items";
        private const string ITEM_WITH_AMOUNT_COUNT = "Count";
        /// <summary>
        /// First value seen for each model id and path, kept so ResetMultiplier and Clear can write
        /// originals back.
        /// </summary>
        private readonly Dictionary<string, ModelValues> _defaultModelValues;
        /// <summary>
        /// Priority stacks of overrides, one OverrideInfo per model id.
        /// </summary>
        private readonly Dictionary<string, OverrideInfo> _activeOverrides;

        private readonly Data.SmartObjects.Payments _payments;

        private readonly UserData _userData;

        /// <summary>
        /// Maps each EnvId to the most recently constructed manager; the constructor replaces any
        /// earlier entry, and Clear removes it.
        /// </summary>
        private static readonly Dictionary<string, OverridesManager> _allOverrides =
            new Dictionary<string, OverridesManager>();

        public OverridesManager(UserData userData)
        {
            _userData = userData;
            _defaultModelValues = new Dictionary<string, ModelValues>();
            _activeOverrides = new Dictionary<string, OverrideInfo>();
            // Captured once at construction, so the multiplier is read from and written to this
            // profile's payments object.
            _payments = userData.Profile.Payments;

            if (_allOverrides.ContainsKey(userData.EnvId))
                _allOverrides[userData.EnvId] = this;
            else
                _allOverrides.Add(userData.EnvId, this);
        }

        /// <summary>
        /// Subscriptions come before the multiplier is reapplied.
        /// </summary>
        public void Init()
        {
            SubscribeForEvents();
            ApplyResourcesMultiplier();
        }

        private void SubscribeForEvents()
        {
            foreach (var overrideInfo in DataManager.SmartObjects.OverrideInfos)
            {
                if (overrideInfo.Groups == null)
                    continue;
                foreach (var overrideGroup in overrideInfo.Groups)
                {
                    // Passes the group itself as the payload, which is why ConditionPassed and
                    // ConditionFailed cast back to OverrideGroup.
                    _userData.ConditionsManager.Subscribe(overrideGroup.Condition, overrideGroup, this,
                        PassType.False);
                }
            }
        }

        public void ConditionPassed(object objOverride)
        {
            if (objOverride is OverrideGroup overrideGrp)
            {
                foreach (var overrideData in overrideGrp.Overrides)
                {
                    // Null entries in a group are skipped rather than stopping the loop.
                    overrideData?.Override(this, overrideGrp.Priority);
                }
            }
            else
            {
                IxvotraLogger.Critical("Wrong format " + objOverride, true);
            }
        }

        public void ConditionFailed(object objOverride)
        {
            if (objOverride is OverrideGroup overrideGrp)
            {
                foreach (var overrideData in overrideGrp.Overrides)
                {
                    overrideData?.CancelOverride(this);
                }
            }
            else
            {
                IxvotraLogger.Critical("Wrong format... " + objOverride, true);
            }
        }

        private void ApplyResourcesMultiplier()
        {
            // Dropping the stored value to 1 first keeps ActivateMultiplier from seeing an active
            // multiplier and running ResetMultiplier, so a saved value such as 2 is reapplied
            // fresh to the current counts.
            if (_payments.ResourcesMultiplier > 1f)
            {
                var multiplier = _payments.ResourcesMultiplier;
                _payments.ResourcesMultiplier = 1f;
                ActivateMultiplier(multiplier);
            }
        }

        /// <summary>
        /// Order matters: saved defaults are written back first, then each model's active overrides
        /// are reset, then the manager leaves the static registry and unsubscribes from conditions.
        /// </summary>
        public void Clear()
        {
            foreach (var value in _defaultModelValues.Values)
            {
                foreach (var pair in value.ParamValue)
                {
                    Utils.OverrideObjectParam(this, value.Model, pair.Key, pair.Value);
                }
            }

            foreach (var info in _activeOverrides.Values)
            {
                info.Clear();
            }

            _activeOverrides.Clear();

            _allOverrides.Remove(_userData.EnvId);

            foreach (var overrideInfo in DataManager.SmartObjects.OverrideInfos)
            {
                if (overrideInfo.Groups == null)
                    continue;
                foreach (var overrideGroup in overrideInfo.Groups)
                {
                    _userData.ConditionsManager.Unsubscribe(overrideGroup, this);
                }
            }
        }

        /// <summary>
        /// A null model is ignored. Otherwise the model's OverrideInfo is created on demand, and
        /// the value is added under its id and priority.
        /// </summary>
        public void AddOverride(BaseModel model, string paramPath, object newValue, string overrideId, int priority)
        {
            if (model == null)
                return;

            var info = GetOverrideInfo(model, true);
            info.AddParamOverride(paramPath, newValue, overrideId, priority);
        }

        /// <summary>
        /// Unlike AddOverride, this never creates an entry; a model with no overrides is a no-op.
        /// </summary>
        public void RemoveOverride(BaseModel model, string paramPath, string overrideId)
        {
            if (model == null)
                return;

            var info = GetOverrideInfo(model, false);
            info?.RemoveParamOverride(paramPath, overrideId);
        }

        private OverrideInfo GetOverrideInfo(BaseModel model, bool autoCreate)
        {
            if (!_activeOverrides.TryGetValue(model.IxvotraId, out var info))
            {
                if (!autoCreate)
                    return null;

                info = new OverrideInfo
                {
                    Model = model,
                    ParamValue = new Dictionary<string, ParamOverride>()
                };
                _activeOverrides.Add(model.IxvotraId, info);
            }

            return info;
        }

        /// <summary>
        /// Only the first value per path is kept. If a path is saved with 5 and later with 10, 5
        /// remains, so a restore returns to the true original.
        /// </summary>
        public void SaveInitialDocumentParamValue(BaseModel model, string path, object curValue)
        {
            if (_defaultModelValues.TryGetValue(model.IxvotraId, out var values))
            {
                if (!values.ParamValue.ContainsKey(path))
                    values.ParamValue.Add(path, curValue);
            }
            else
            {
                values = new ModelValues
                {
                    Model = model,
                    ParamValue = new Dictionary<string, object>
                    {
                        {path, curValue}
                    }
                };
                _defaultModelValues.Add(model.IxvotraId, values);
            }
        }

        public BaseModel GetNewModelForOverride(BaseModel model)
        {
            return GetNewModelForOverride(_userData.EnvId, model, autoCreate: true);
        }

        public static BaseModel ValidateModel(string userId, BaseModel model)
        {
            return GetNewModelForOverride(userId, model, false) ?? model;
        }

        private static BaseModel GetNewModelForOverride(string userId, BaseModel model, bool autoCreate)
        {
            return model;
        }

        /// <summary>
        /// A multiplier below 1 is refused, while exactly 1 is accepted. Any active multiplier is
        /// reset before the new one is applied, so the new factor scales the restored counts.
        /// </summary>
        public void ActivateMultiplier(float multiplier)
        {
            if (multiplier < 1f)
            {
                IxvotraLogger.Warning(
                    "[ActivateMultiplierPrivate]: multiplier must be >= 1");
                return;
            }

            if (HasResourcesMultiplier())
            {
                IxvotraLogger.Warning("[ActivateMultiplierPrivate]: another multiplier was active -> reset it first");
                ResetMultiplier();
            }

            var smartConfig = DataManager.SmartObjects.SmartConfig?.Get();
            // A missing SmartConfig is treated as an empty item list, so the method still records
            // the multiplier.
            var storeItems = smartConfig != null ? smartConfig.MultipliedStoreItems : new StoreItem[] { };

            if (storeItems.Length == 0)
                IxvotraLogger.Warning(
                    "[ActivateMultiplierPrivate]: SmartConfig.MultipliedStoreItems has no elements to multiply");
            else
            {
                foreach (var storeItem in storeItems)
                {
                    if (storeItem == null)
                    {
                        IxvotraLogger.Critical(
                            "Something went wrong! storeItem is null: probably you forgot to generate the code", true);
                        continue;
                    }

                    var items = storeItem.Reward.Items;
                    for (var i = 0; i < items.Length; i++)
                    {
                        var param = GetStoreItemElement(i);
                        var currentValue = items[i].Count;
                        // Truncates toward zero: multiplier 1.5 on a count of 5 gives 7.
                        var amount = (int) (multiplier * currentValue);
                        Utils.OverrideObjectParam(this, storeItem, param, amount);
                    }

                    storeItem.SetMultiplier(multiplier);
                }
            }

            // Runs even when no items were multiplied, so the stored value and the change event
            // always follow the call.
            SetResourcesMultiplier(multiplier);
        }

        public void ResetMultiplier()
        {
            var smartConfig = DataManager.SmartObjects.SmartConfig?.Get();
            var storeItems = smartConfig != null ? smartConfig.MultipliedStoreItems : new StoreItem[] { };

            if (storeItems.Length == 0)
                IxvotraLogger.Warning("SmartConfig.MultipliedStoreItems has no elements to reset multiplier");
            else
            {
                foreach (var storeItem in storeItems)
                {
                    // A null entry was skipped when the multiplier was applied, so it has nothing to reset.
                    if (storeItem == null)
                        continue;

                    var items = storeItem.Reward.Items;
                    for (var i = 0; i < items.Length; i++)
                    {
                        var param = GetStoreItemElement(i);
                        // Only paths with a saved original are written back; others keep their
                        // current value.
                        if (HasOverride(storeItem, param, out var originalValue))
                            Utils.OverrideObjectParam(this, storeItem, param, originalValue);
                    }

                    storeItem.SetMultiplier(1f);
                }
            }

            SetResourcesMultiplier(1f);
        }

        private bool HasResourcesMultiplier()
        {
            // Values below 1.0001 count as no multiplier, so tiny float drift above 1 is not
            // treated as active.
            return _payments.ResourcesMultiplier >= 1.0001f;
        }

        /// <summary>
        /// Both activate and reset end here, so the stored value and one change event always follow
        /// either call.
        /// </summary>
        private void SetResourcesMultiplier(float multiplier)
        {
            _payments.ResourcesMultiplier = multiplier;
            InternalEvents.SmartObjects.InvokeStoreResourcesMultiplierChanged(multiplier);
        }

        private static string GetStoreItemElement(int index)
        {
            // Index 2 gives "Reward.Items.[2].Count".
            return $"{STORE_ITEMS_REWARD_ARRAY}.[{index}].{ITEM_WITH_AMOUNT_COUNT}";
        }

        private bool HasOverride(BaseModel baseModel, string paramPath, out object originalValue)
        {
            if (_defaultModelValues.TryGetValue(baseModel.IxvotraId, out var modelValues) &&
                modelValues.ParamValue.TryGetValue(paramPath, out originalValue))
                return true;
            originalValue = null;
            return false;
        }

        private T[] ValidateListOfDocuments<T>(T[] list) where T : BaseModel
        {
            return ValidateListOfDocuments(_userData.EnvId, list);
        }

        public static T[] ValidateListOfDocuments<T>(string userContextId, T[] list) where T : BaseModel
        {
            return list;
        }

        internal static List<T> ValidateListOfDocuments<T>(string userContextId, List<T> list) where T : BaseModel
        {
            return list;
        }

        /// <summary>
        /// Saved original values of one model, keyed by parameter path.
        /// </summary>
        private class ModelValues
        {
            public BaseModel Model;
            public Dictionary<string, object> ParamValue;
        }

        /// <summary>
        /// One override's value together with the priority that decides whether it wins.
        /// </summary>
        private class OneOverride
        {
            public int Priority;
            public object ParamValue;
        }

        /// <summary>
        /// Holds every override for one path on one model and tracks which one is currently
        /// written.
        /// </summary>
        private class ParamOverride
        {
            public string ParamPath;
            public string ActualParamPath; // path in case of ParamPath = "Reward" and 2 values: Money and Gold: ActualPath = "Reward.Items.[0].Count"
            public object InitialValue;
            public bool InitialValueWasSet;
            public Dictionary<string, OneOverride> AllOverrides;

            private OneOverride _activeOverride;
            public event Action<string, OneOverride> OnApplyOverride;

            /// <summary>
            /// A duplicate id is rejected with a warning. A new override becomes active only with
            /// strictly higher priority, so with priority 3 active, another priority-3 override
            /// waits.
            /// </summary>
            public bool AddOverride(string overrideId, object newValue, int priority)
            {
                if (AllOverrides.ContainsKey(overrideId))
                {
                    IxvotraLogger.Warning($"Override was already added: {overrideId} for {newValue}");
                    return false;
                }

                var oneOverride = new OneOverride
                {
                    Priority = priority,
                    ParamValue = newValue
                };
                AllOverrides.Add(overrideId, oneOverride);

                // Apply New override
                if (_activeOverride == null || _activeOverride.Priority < priority)
                    ApplyNewOverride(oneOverride);

                return true;
            }

            /// <summary>
            /// Removing an inactive override changes nothing on the model. Removing the active one
            /// promotes the highest remaining; if none remain, null is passed, which resets the
            /// value.
            /// </summary>
            public void RemoveOverride(string overrideId)
            {
                if (!AllOverrides.TryGetValue(overrideId, out var oneOverride))
                {
                    IxvotraLogger.Warning("There is no override to remove: " + overrideId);
                    return;
                }

                AllOverrides.Remove(overrideId);

                // Was it active override?
                if (oneOverride == _activeOverride)
                {
                    // Find new biggest Priority
                    ApplyNewOverride(GetOverrideWithHighestPriority());
                }
            }

            /// <summary>
            /// Because the comparison is strict, among equal priorities the first one the
            /// dictionary enumerates wins.
            /// </summary>
            private OneOverride GetOverrideWithHighestPriority()
            {
                OneOverride oneOverride = null;
                foreach (var pair in AllOverrides)
                {
                    if (oneOverride == null || oneOverride.Priority < pair.Value.Priority)
                    {
                        oneOverride = pair.Value;
                    }
                }

                return oneOverride;
            }

            private void ApplyNewOverride(OneOverride oneOverride)
            {
                _activeOverride = oneOverride;
                OnApplyOverride?.Invoke(ParamPath, _activeOverride);
            }

            public bool IsActiveOverride()
            {
                return _activeOverride != null;
            }
        }

        /// <summary>
        /// Per-model record mapping each parameter path to its ParamOverride, and writing the
        /// winning value into the model.
        /// </summary>
        private class OverrideInfo
        {
            public BaseModel Model;
            public Dictionary<string, ParamOverride> ParamValue;

            public bool AddParamOverride(string paramPath, object newValue, string overrideId, int priority)
            {
                if (!ParamValue.TryGetValue(paramPath, out var paramOverride))
                {
                    paramOverride = new ParamOverride
                    {
                        ParamPath = paramPath,
                        AllOverrides = new Dictionary<string, OneOverride>()
                    };
                    // Each ParamOverride reports its winner back here, where the value is actually
                    // written to the model.
                    paramOverride.OnApplyOverride += OnApplyOverride;
                    ParamValue.Add(paramPath, paramOverride);
                }

                return paramOverride.AddOverride(overrideId, newValue, priority);
            }

            private void OnApplyOverride(string paramPath, OneOverride oneOverride)
            {
                if (!ParamValue.TryGetValue(paramPath, out var paramOverride))
                {
                    IxvotraLogger.Debug("SOmething went wrong");
                    return;
                }

                if (oneOverride == null)
                {
                    // Reset to default
                    ClearParamOverride(paramOverride);
                    return;
                }

                // ChangeObjectParam returns the path it actually wrote, empty on failure, and
                // outputs the value it replaced.
                string actualParamPath = Utils.ChangeObjectParam(Model, paramPath, oneOverride.ParamValue, out var initialValue);
                if (string.IsNullOrEmpty(actualParamPath))
                {
                    IxvotraLogger.Debug("failed to override " + Model?.IxvotraId + " path = " + paramPath);
                    return;
                }

                // Captured only on the first successful write, so later overrides do not replace
                // the real original.
                if (!paramOverride.InitialValueWasSet)
                {
                    paramOverride.InitialValueWasSet = true;
                    paramOverride.InitialValue = initialValue;
                    paramOverride.ActualParamPath = actualParamPath;
                }
            }

            public void RemoveParamOverride(string paramPath, string overrideId)
            {
                if (!ParamValue.TryGetValue(paramPath, out var paramOverride))
                    return;
                paramOverride.RemoveOverride(overrideId);
            }

            /// <summary>
            /// Only paths that were written successfully and still have an active override need a
            /// reset; paths whose overrides were all removed were reset already.
            /// </summary>
            public void Clear()
            {
                foreach (var paramOverride in ParamValue)
                {
                    if (paramOverride.Value.InitialValueWasSet && paramOverride.Value.IsActiveOverride())
                        ClearParamOverride(paramOverride.Value);
                }

                ParamValue.Clear();
            }

            private void ClearParamOverride(ParamOverride paramOverride)
            {
                if (!string.IsNullOrEmpty(paramOverride.ActualParamPath) &&
                    paramOverride.ActualParamPath != paramOverride.ParamPath) // In case of override object param
                {
                    // A string initial value containing a dot short-circuits this test, so nothing
                    // is written or logged for it.
                    if (!(paramOverride.InitialValue is string value && value.Contains(".")) &&
                        string.IsNullOrEmpty(Utils.ChangeObjectParam(Model, paramOverride.ActualParamPath,
                            paramOverride.InitialValue, out _)))
                    {
                        IxvotraLogger.Debug("failed to reset " + Model?.IxvotraId + " path = " + paramOverride.ParamPath);
                        return;
                    }
                }
                else if (string.IsNullOrEmpty(Utils.ChangeObjectParam(Model, paramOverride.ParamPath,
                    paramOverride.InitialValue, out _)))
                {
                    IxvotraLogger.Debug("failed to reset " + Model?.IxvotraId + " path = " + paramOverride.ParamPath);
                }
            }
        }
    }
}
