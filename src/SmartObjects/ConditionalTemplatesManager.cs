/*
 * Tracks which conditional templates currently pass their conditions and notifies typed
 * subscribers when that changes. Template lists are registered statically per class through
 * RegisterDocuments. Init hands each template to the user's ConditionsManager, with this object as
 * the listener. ConditionPassed and ConditionFailed feed StatusChanged, which records the result
 * by IxvotraId in _modelPassed, updates each matching subscription's priority-sorted active list,
 * and then fires that subscription's callbacks. A subscription for T matches templates of T and of
 * its subclasses, and one created later is back-filled from _modelPassed, so callers may subscribe
 * before or after results arrive.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;

namespace Elrolix.SmartObjects
{
    public class ConditionalTemplatesManager: IConditionsListener
    {
        private readonly UserData _userData;

        public delegate void OnConditionChangedDelegate<in T>(T model, bool passed);
        public delegate void OnConditionChangedDelegate(ConditionalTemplate model, bool passed);
        
        #region Static

        /// <summary>
        /// Pairs one registered template list with the type it was registered under; subscription
        /// matching compares against that type.
        /// </summary>
        private class OneTypeModels
        { 
            public Type Type;
            public List<ConditionalTemplate> List;
        }
        
        /// <summary>
        /// Static, so every manager instance shares it. Keyed by DataManager's class name for the
        /// registered type, one entry per name.
        /// </summary>
        private static readonly Dictionary<string, OneTypeModels> _allModels = new Dictionary<string, OneTypeModels>();
        
        /// <summary>
        /// Registering a second list for the same type replaces the first rather than merging. Only
        /// lists registered before Init get subscribed to conditions.
        /// </summary>
        public static void RegisterDocuments<T>(List<ConditionalTemplate> list)
        {
            var className = DataManager.GetClassName<T>();
            _allModels[className] = new OneTypeModels
            {
                List = list,
                Type = typeof(T)
            };
        }

        /// <summary>
        /// Clear only unsubscribes templates that are still registered, so call it before this if
        /// templates were subscribed.
        /// </summary>
        public static void InitModels()
        {
            _allModels.Clear();
        }
        #endregion

        /// <summary>
        /// Hides T so that subscriptions of different types can share one list and be driven by
        /// StatusChanged.
        /// </summary>
        private abstract class SubscriptionInfo
        {
            public Type Type;
            
            public abstract void Invoke(ConditionalTemplate data, bool passed);
            public abstract void AddActiveModel(ConditionalTemplate model);
            public abstract void RemoveDeactivatedModel(ConditionalTemplate model);
            public abstract ConditionalTemplate GetModelWithHighestPriority();
        }

        /// <summary>
        /// There is one of these per subscribed type. It holds that type's callbacks and the
        /// passing templates of the type and its subclasses, highest priority first.
        /// </summary>
        private class SubscriptionTypedInfo<T>: SubscriptionInfo where T : ConditionalTemplate
        {
            public event OnConditionChangedDelegate<T> Callback;
            public readonly List<T> SortedActiveModels = new List<T>();
            
            public SubscriptionTypedInfo()
            {
                Type = typeof(T);
            }
            
            public override void Invoke(ConditionalTemplate data, bool passed)
            {
                Callback?.Invoke(data as T, passed);
            }

            /// <summary>
            /// Orders by descending Priority: for priorities 3 and 8, comparing 3 with 8 gives 5,
            /// which places 8 first.
            /// </summary>
            private int SortMethod(ConditionalTemplate a, ConditionalTemplate b)
            {
                return b.Priority - a.Priority;
            }

            public override void AddActiveModel(ConditionalTemplate model)
            {
                SortedActiveModels.Add(model as T);
                // The whole list is re-sorted on each add. List.Sort is not stable, so templates
                // of equal priority have no fixed order.
                SortedActiveModels.Sort(SortMethod);
            }
            
            public override void RemoveDeactivatedModel(ConditionalTemplate model)
            {
                SortedActiveModels.Remove(model as T);
            }

            public override ConditionalTemplate GetModelWithHighestPriority()
            {
                return (SortedActiveModels.Count > 0) ? SortedActiveModels[0] : null;
            }
        }
        
        /// <summary>
        /// Searched linearly by exact type. Holds at most one entry per type, because entries are
        /// only created after a lookup misses.
        /// </summary>
        private readonly List<SubscriptionInfo> _activeSubscriptions = new List<SubscriptionInfo>();
        /// <summary>
        /// Holds the last reported result per IxvotraId. A template that was never reported counts
        /// as not passed wherever this is read.
        /// </summary>
        private readonly Dictionary<string, bool> _modelPassed = new Dictionary<string, bool>();
        
        internal ConditionalTemplatesManager(UserData userData)
        {
            _userData = userData;
        }

        /// <summary>
        /// Creates the subscription for T if needed, which also back-fills its active list. With
        /// instantInvoke, only this callback is called, once for each registered template of T or a
        /// subclass, passing or not, with its last known result.
        /// </summary>
        internal void Subscribe<T>(OnConditionChangedDelegate<T> callback, bool instantInvoke = false) where T : ConditionalTemplate
        {
            var info = GetSubscriptionInfo<T>(true);
            info.Callback += callback;
            if (instantInvoke)
            {
                var requestedType = typeof(T);
                foreach (var modelList in _allModels)
                {
                    if (requestedType == modelList.Value.Type || modelList.Value.Type.IsSubclassOf(requestedType))
                    {
                        foreach (var model in modelList.Value.List)
                        {
                            callback?.Invoke(model as T, _modelPassed.TryGetValue(model.IxvotraId, out var passed) && passed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up without creating. Until someone subscribes to exactly T, this returns null even
        /// if matching templates have passed.
        /// </summary>
        internal T GetModelWithHighestPriority<T>() where T : ConditionalTemplate
        {
            var models = GetSortedByPriorityModels<T>();
            if(models.Count > 0)
                return models[0];
            return null;
        }
        
        /// <summary>
        /// Matches the exact type only: a base-type subscription is not found when a subclass is
        /// asked for, and null is returned.
        /// </summary>
        internal ConditionalTemplate GetModelWithHighestPriority(Type type)
        {
            var info = GetSubscriptionInfo(type);
            return info?.GetModelWithHighestPriority();
        }

        /// <summary>
        /// Returns the subscription's own list, not a copy, so later passes and failures change it
        /// in place. Without a subscription, a new empty list is returned.
        /// </summary>
        internal List<T> GetSortedByPriorityModels<T>() where T : ConditionalTemplate
        {
            var info = GetSubscriptionInfo<T>(false);
            if (info == null)
                return new List<T>();
            return info.SortedActiveModels;
        }

        /// <summary>
        /// The subscription and its active list stay in place even after the last callback is
        /// removed.
        /// </summary>
        internal void Unsubscribe<T>(OnConditionChangedDelegate<T> callback) where T : ConditionalTemplate
        {
            var info = GetSubscriptionInfo<T>(false);
            if (info != null)
            {
                info.Callback -= callback;
            }
        }

        /// <summary>
        /// Starting each template at Delayed means its first True or False evaluation differs from
        /// that state and is reported, so every template gets an initial result.
        /// </summary>
        internal void Init()
        {
            foreach (var modelList in _allModels)
            {
                foreach (var model in modelList.Value.List)
                {
                    _userData.ConditionsManager.Subscribe(model.Condition, model, this, Models.SmartObjects.Conditions.PassType.Delayed);
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes by template object only; _modelPassed and the subscriptions keep their last
        /// state.
        /// </summary>
        internal void Clear()
        {
            foreach (var modelList in _allModels)
            {
                foreach (var model in modelList.Value.List)
                {
                    _userData.ConditionsManager.Unsubscribe(model, this);
                }
            }
        }

        /// <summary>
        /// A new entry is added to the list before back-filling. Back-filling adds each passing
        /// template of T or a subclass and keeps the list sorted.
        /// </summary>
        private SubscriptionTypedInfo<T> GetSubscriptionInfo<T>(bool autoCreate) where T : ConditionalTemplate
        {
            var type = typeof(T);
            for (var i = 0; i < _activeSubscriptions.Count; i++)
            {
                var info = _activeSubscriptions[i];
                if (info.Type == type) 
                    return info as SubscriptionTypedInfo<T>;
            }

            if (autoCreate)
            {
                var info = new SubscriptionTypedInfo<T>();
                _activeSubscriptions.Add(info);

                foreach (var modelList in _allModels)
                {
                    if (type == modelList.Value.Type || modelList.Value.Type.IsSubclassOf(type))
                    {
                        foreach (var model in modelList.Value.List)
                        {
                            if (_modelPassed.TryGetValue(model.IxvotraId, out var passed) && passed)
                                info.AddActiveModel(model);
                        }
                    }
                }

                return info;
            }

            return null;
        }

        private SubscriptionInfo GetSubscriptionInfo(Type type)
        {
            for (var i = 0; i < _activeSubscriptions.Count; i++)
            {
                var info = _activeSubscriptions[i];
                if(info.Type == type)
                    return info;
            }

            return null;
        }

        /// <summary>
        /// ConditionsManager calls this only when a template's evaluated result changes. Any data
        /// that is not a ConditionalTemplate is dropped in StatusChanged.
        /// </summary>
        public void ConditionPassed(object data)
        {
            StatusChanged(data as ConditionalTemplate, true);
        }

        public void ConditionFailed(object data)
        {
            StatusChanged(data as ConditionalTemplate, false);
        }

        private void StatusChanged(ConditionalTemplate data, bool passed)
        {
            if (data == null)
                return;

            // Recorded before the loop so subscriptions created later inside callbacks see the new
            // state; the loop leaves those to that back-fill and updates only the ones there now.
            _modelPassed[data.IxvotraId] = passed;
            var count = _activeSubscriptions.Count;
            for (var i = 0; i < count; i++)
            {
                var info = _activeSubscriptions[i];
                // A subclass template updates every subscription for one of its base types as well
                // as its own; for example, a Derived template updates both the Derived and the
                // Base subscriptions.
                if (data.GetType() == info.Type || data.GetType().IsSubclassOf(info.Type))
                {
                    if(passed)
                        info.AddActiveModel(data);
                    else
                        info.RemoveDeactivatedModel(data);
                    info.Invoke(data, passed);
                }
            }
        }
    }
}
