/*
 * Defines the shared base for conditions and its subscription plumbing. A parent registers a
 * callback per environment with Subscribe(callback, environment), which stores it under the
 * environment's EnvId and then runs the virtual Subscribe(environment) hook, where subclasses
 * attach to their event sources. On a change the subclass calls OnUpdate, which invokes the stored
 * callback for one environment or for all of them. The timing methods return seconds, with -1
 * meaning active now and Int32.MaxValue meaning never. TimeBase counts hook subscriptions so a
 * time source is attached only once, and Custom adds a forced broadcast.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public abstract class Base : BaseModel
    {
        /// <summary>
        /// One entry per EnvId, holding the parent callback and the environment it was registered
        /// with.
        /// </summary>
        private Dictionary<string, UpdateInfo> _onUpdate = new Dictionary<string, UpdateInfo>();
        
        public abstract PassType CanPass(IUserConditionEnvironment environment);

        /// <summary>
        /// Only conditions that override this can be checked against raw data; the default throws
        /// NotSupportedException.
        /// </summary>
        internal virtual bool CanPass(BaseData data)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Moves the registration to the new key only when the old key exists and the new one is
        /// free; otherwise nothing changes.
        /// </summary>
        internal virtual void UpdateUserId(string oldUserId, string newUserId)
        {
            if (_onUpdate.TryGetValue(oldUserId, out var updateInfo) && _onUpdate.ContainsKey(newUserId) == false)
            {
                _onUpdate.Add(newUserId, updateInfo);
                _onUpdate.Remove(oldUserId);
            }
        }
        
        private class UpdateInfo
        {
            public IUserConditionEnvironment Environment;
            public Action<IUserConditionEnvironment> Callback;
        }
        
        internal void Subscribe(Action<IUserConditionEnvironment> onUpdate, IUserConditionEnvironment environment)
        {
            // A second registration for the same EnvId is logged and ignored, so the hook never
            // runs twice for one environment.
            if (_onUpdate.ContainsKey(environment.EnvId))
            {
                IxvotraLogger.Critical(
                    $"[ConditionBase.Subscribe] You can't make double subscription for the sane condition! {environment.EnvId}");
                return;
            }

            // The entry is added before the hook runs, so an OnUpdate raised from inside the hook
            // already finds its callback.
            _onUpdate.Add(environment.EnvId, new UpdateInfo
            {
                Environment = environment,
                Callback = onUpdate
            });
            Subscribe(environment);
        }
        
        /// <summary>
        /// Removing an unknown EnvId is a no-op, and the subclass unsubscribe runs only for an
        /// environment that was removed, as Subscribe runs it only for one that was added.
        /// </summary>
        internal void Unsubscribe(Action<IUserConditionEnvironment> onUpdate, IUserConditionEnvironment environment)
        {
            if (_onUpdate.Remove(environment.EnvId))
                Unsubscribe(environment);
        }

        public virtual T GetFirstCondition<T>() where T : Base
        {
            if (this is T t)
                return t;

            return null;
        }

        internal int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment)
        {
            return GetSecondsLeftBeforeDeactivation(environment, IxvotraTime.GetAdminDate());
        }

        /// <summary>
        /// Default: -1 when not passing now, otherwise Int32.MaxValue, because nothing here ends
        /// it.
        /// </summary>
        internal virtual int GetSecondsLeftBeforeDeactivation(IUserConditionEnvironment environment, DateTime date)
        {
            var result = CanPass(environment);
            if (result != PassType.True)
                return -1;

            return Int32.MaxValue;
        }

        internal int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers)
        {
            return GetSecondsBeforeActivation(environment, ignoreTriggers, IxvotraTime.GetAdminDate());
        }

        /// <summary>
        /// Default: -1 when already passing. When not passing, it returns 0 if ignoreTriggers is
        /// set, else Int32.MaxValue.
        /// </summary>
        internal virtual int GetSecondsBeforeActivation(IUserConditionEnvironment environment, bool ignoreTriggers, DateTime date)
        {
            var result = CanPass(environment);
            if (result != PassType.True)
            {
                if (ignoreTriggers)
                    return 0;
                
                return Int32.MaxValue;
            }

            return -1;
        }

        public virtual void Subscribe(IUserConditionEnvironment environment)
        {
        }

        public virtual void Unsubscribe(IUserConditionEnvironment environment)
        {
        }

        /// <summary>
        /// A null environment broadcasts to every registration, and each callback gets its own
        /// stored environment. Otherwise only the callback under that EnvId runs.
        /// </summary>
        internal void OnUpdate(IUserConditionEnvironment environment)
        {
            if (environment == null)
            {
                foreach (var pair in _onUpdate)
                    pair.Value?.Callback?.Invoke(pair.Value.Environment);
            }
            else
            {
                if (!_onUpdate.TryGetValue(environment.EnvId, out var updateInfo))
                {
                    // Lists the registered keys as "a,b," in the log, so the missing EnvId can be
                    // compared with them.
                    var addInfo = "";
                    foreach (var pair in _onUpdate)
                        addInfo +=  pair.Key + ",";
                
                    IxvotraLogger.Critical(
                        $"[ConditionBase.OnUpdate] No update method found {environment.EnvId} count = {_onUpdate.Count} >> {addInfo} ; ixvotraId={IxvotraId}");
                    return;
                }
            
                updateInfo?.Callback?.Invoke(environment);
            }
        }
    }
    
    /// <summary>
    /// Counts hook subscriptions on this instance across environments. The shared time source is
    /// attached on the first subscription and detached on the last.
    /// </summary>
    public abstract class TimeBase : Base
    {
        private Int32 _subscriptionCount = 0;

        protected abstract void SubscribeForTime();
        protected abstract void UnsubscribeFromTime();
        
        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);
            _subscriptionCount++;

            // Going from 0 to 1 attaches the time source; later subscriptions only raise the
            // count.
            if (_subscriptionCount == 1)
                SubscribeForTime();
        }
        
        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);
            _subscriptionCount--;

            if (_subscriptionCount == 0)
                UnsubscribeFromTime();
        }
    }
    
    /// <summary>
    /// Subclasses must supply their own pass check and hooks, and can push changes with
    /// ForceUpdate.
    /// </summary>
    public abstract class Custom : Base
    {
        public abstract override PassType CanPass(IUserConditionEnvironment environment);
        public abstract override void Subscribe(IUserConditionEnvironment environment);
        public abstract override void Unsubscribe(IUserConditionEnvironment environment);

        public void ForceUpdate()
        {
            OnUpdate(null);
        }

    }
}
