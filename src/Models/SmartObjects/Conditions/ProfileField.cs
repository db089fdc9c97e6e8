/*
 * Evaluates a stored profile value at FullPath through a check supplied by a subclass. Against raw
 * data the value is read directly. Against an environment it is loaded from SmartStorage, which
 * may answer later, so the check can return Delayed and then notify subscribers when the value
 * arrives. Field-update subscriptions route each change to the environment whose EnvId matches the
 * changed profile, or to all environments when none matches.
 */
using System;
using Elrolix.Models.LiveOps.Profile;
using Elrolix.SmartObjects;
using Newtonsoft.Json;
using Elrolix.Data;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public abstract class  ProfileField : Base
    {
        [JsonProperty("fullPath")]
        public ProfileFullPath FullPath;

        protected abstract PassType CanPass(object value);

        internal override bool CanPass(BaseData data)
        {
            var value = Utils.GetObjectParam(data, FullPath.Path);
            return CanPass(value) == PassType.True;
        }
        
        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            var calculated = false;
            var completed = false;
            object value = null;
            
            // If the load callback runs before this call returns, calculated is set while
            // completed is still false, and the value is used directly. If it runs later,
            // completed is true and subscribers are notified to re-evaluate, unless the loaded
            // object is marked removed.
            SmartStorage.LoadSmartObject(environment.EnvId, FullPath.Profile, null, (parentData) =>
            {
                calculated = true;
                value = parentData.GetStorageValue(FullPath.Path);
                if (completed && parentData.IxvotraSystem.Removed == false)
                    OnUpdate(environment);
            });

            completed = true;

            // Nothing has loaded yet, so the answer is pending.
            if (calculated == false)
                return PassType.Delayed;

            return CanPass(value);
        }
        
        /// <summary>
        /// Static and shared by all ProfileField instances. Unsubscribe removes the entry; a change
        /// whose environment is not listed notifies all subscribers.
        /// </summary>
        private static System.Collections.Generic.Dictionary<String, IUserConditionEnvironment> _allEnvironments = new System.Collections.Generic.Dictionary<string, IUserConditionEnvironment>();
        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            // Keeps the latest environment object for an EnvId.
            if (_allEnvironments.ContainsKey(environment.EnvId))
                _allEnvironments[environment.EnvId] = environment;
            else
                _allEnvironments.Add(environment.EnvId, environment);
            
            SmartStorage.SubscribeForFieldUpdate(environment.EnvId, FullPath, null, OnUpdate);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            _allEnvironments.Remove(environment.EnvId);
            SmartStorage.UnsubscribeFromFieldUpdate(environment.EnvId, FullPath, null, OnUpdate);
        }

        private void OnUpdate(ParentBaseData parentBaseData, object newValue)
        {
            if (String.IsNullOrEmpty(parentBaseData.IxvotraSystem.ProfileId) == false
                && _allEnvironments.TryGetValue(parentBaseData.IxvotraSystem.ProfileId, out var environment))
            {
                OnUpdate(environment);
                return;
            }
            OnUpdate(null);
        }
    }

    public abstract class ProfileFieldCompare : ProfileField
    {
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
    }

    public class ProfileFieldNumber : ProfileFieldCompare
    {
        [JsonProperty("value")]
        public readonly decimal Value;
        
        protected override PassType CanPass(object value)
        {
            // The stored value is converted with Utils.ToDecimal before the comparison with Value.
            if (Utils.Compare(Utils.ToDecimal(value), Value, Comparison) == false)
                return PassType.False;
            return PassType.True;
        }
    }
}
