/*
 * A root data object that is also its own storage cache. Every field registered under a dotted
 * path keeps its current value and a setter, and callbacks subscribed to that exact path run
 * whenever the value is initialized or updated. It owns the IxvotraSystem record, whose Version
 * and ForceUse flag decide between the local and cloud copies, and it raises events that callers
 * trigger around cloud and local saves. InitCache registers the tree from an empty path with this
 * object as the cache, so paths look like "IxvotraSystem" and "IxvotraSystem.Version".
 */
using System;
using System.Collections.Generic;
using Elrolix.Dictionaries;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    public class ParentBaseData : BaseData, IInternalStorageCache, IExternalStorageCache
    {
        public event Action OnBeforeCloudSave;
        public event Action OnAfterCloudSave;
        public event Action OnBeforeLocalSave;
        public event Action OnAfterLocalSave;

        /// <summary>
        /// Holds the Version and ForceUse flag used to choose between the local and cloud copies.
        /// It is stored under "ixvotraSystem".
        /// </summary>
        [JsonProperty(PropertyName = "ixvotraSystem")] private IxvotraSystemData ixvotraSystem;
        [JsonIgnore] internal IxvotraSystemData IxvotraSystem => ixvotraSystem;
        
        /// <summary>
        /// JsonIgnore keeps these counters out of saved data; this class only declares them and
        /// never sets them.
        /// </summary>
        [JsonIgnore]
        public int LastSuccessCloudSave;
        [JsonIgnore]
        public int LastFailedCloudSave;
            
        /// <summary>
        /// Version 0 marks a profile that has never been saved with a version; PrepareNewProfile
        /// moves it to 1.
        /// </summary>
        internal bool IsNewProfile()
        {
            return ixvotraSystem.Version == 0;
        }

        internal bool IsForceUseProfile()
        {
            return ixvotraSystem.ForceUse;
        }
        
        /// <summary>
        /// Acts only when ForceUse is set: it clears the flag and raises Version to otherVersion if
        /// that is higher. Example: Version 3 with ForceUse, MarkAsUsed(5) gives Version 5 and
        /// ForceUse false; MarkAsUsed(2) leaves Version 3. Without ForceUse nothing changes, even
        /// for a larger otherVersion.
        /// </summary>
        internal void MarkAsUsed(int otherVersion = -1)
        {
            if (IsForceUseProfile() == false) return;
            
            ixvotraSystem.ForceUse = false;
            if (otherVersion > ixvotraSystem.Version)
                ixvotraSystem.Version = otherVersion;
        }
        
        public void PrepareNewProfile()
        {
            ixvotraSystem.Version = 1;
        }
        
        public void CloudSaveStarted()
        {
            OnBeforeCloudSave?.Invoke();
        }
        
        public void CloudSaveFinished()
        {
            OnAfterCloudSave?.Invoke();
        }
        
        public void LocalSaveStarted()
        {
            OnBeforeLocalSave?.Invoke();
        }
        
        public void LocalSaveFinished()
        {
            OnAfterLocalSave?.Invoke();
        }

        /// <summary>
        /// ValidateData guarantees that ixvotraSystem is non-null and forwards its changes to this
        /// object's SetDirty; InitCache reads IxvotraSystem afterwards.
        /// </summary>
        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref ixvotraSystem);
        }

        protected override void InitCache()
        {
            base.InitCache();
            // The empty prefix makes top-level paths bare names, and passing this makes the object
            // act as its own cache.
            AddAllParamsToCache(string.Empty, this);
        }

        private class SubscriberInfo
        {
            public OnFieldChangedDelegate Callback;
        }
        
        /// <summary>
        /// One entry per path, created on first subscribe and kept even after its last callback
        /// unsubscribes.
        /// </summary>
        private readonly Dictionary<string, SubscriberInfo> _activeSubscription = new Dictionary<string, SubscriberInfo>();

        public delegate void OnFieldChangedDelegate(ParentBaseData parentBaseData, object newValue);

        /// <summary>
        /// Callbacks for a path combine into one multicast delegate; the same callback added twice
        /// runs twice.
        /// </summary>
        public void SubscribeForFieldUpdate(string path, OnFieldChangedDelegate callback)
        {
            if (!_activeSubscription.TryGetValue(path, out var subscriberInfo))
            {
                subscriberInfo = new SubscriberInfo();
                _activeSubscription.Add(path, subscriberInfo);
            }

            subscriberInfo.Callback += callback;
        }

        public void UnsubscribeFromFieldUpdate(string path, OnFieldChangedDelegate callback)
        {
            if (_activeSubscription.TryGetValue(path, out var subscriberInfo))
            {
                subscriberInfo.Callback -= callback;
            }
        }

        /// <summary>
        /// Matches only the exact path, so a change reported for "A.B" does not notify subscribers
        /// of "A".
        /// </summary>
        private void OnFieldChanged(string path, object newValue)
        {
            if (_activeSubscription.TryGetValue(path, out var subscriberInfo))
            {
                subscriberInfo.Callback?.Invoke(this, newValue);
            }
        }
        
        private class CachedField
        {
            public object Value;
            public Action<object> Setter;
        }
        
        /// <summary>
        /// Maps each registered path to its last known value and the setter captured when it was
        /// registered.
        /// </summary>
        private readonly Dictionary<string, CachedField> _cachedValues = new Dictionary<string, CachedField>();

        /// <summary>
        /// Any earlier entry for the path is replaced, value and setter alike, and subscribers then
        /// receive the initial value.
        /// </summary>
        public void InitStorageValue(string fieldPath, object value, Action<object> setter)
        {
            var fieldInfo = new CachedField
            {
                Value = value,
                Setter = setter
            };

            if (_cachedValues.ContainsKey(fieldPath))
                _cachedValues[fieldPath] = fieldInfo;
            else
                _cachedValues.Add(fieldPath, fieldInfo);
            
            OnFieldChanged(fieldPath, value);
        }
        
        public void UpdateStorageValue(string fieldPath, object value)
        {
            // The value is stored only for a path that is already registered, but subscribers are
            // notified either way.
            if (_cachedValues.ContainsKey(fieldPath))
                _cachedValues[fieldPath].Value = value;
            (value as BaseData)?.AddAllParamsToCachePrivate(fieldPath + ".", _cache);
            OnFieldChanged(fieldPath, value);
        }

        public void SetStorageValue(string fieldPath, object value)
        {
            if (_cachedValues.TryGetValue(fieldPath, out var fieldInfo))
            {
                // Writes through the setter from registration. An entry registered with a null
                // setter, as IxvotraSystem is, has no delegate to invoke here.
                fieldInfo.Setter.Invoke(value);
            }
            else
            {
                IxvotraLogger.Critical("Field wasn't found for SET " + fieldPath, true);
            }
        }

        public object GetStorageValue(string fieldPath)
        {
            if (_cachedValues.TryGetValue(fieldPath, out var fieldInfo))
            {
                return fieldInfo.Value;
            }

            // An unknown path is logged as critical and yields null.
            IxvotraLogger.Critical($"No Value {fieldPath} found in {GetType()}. You probably forgot to generate the Code.", true);
            return null;
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            // The base call stores _path and _cache first; UpdateStorageValue relies on _cache
            // when it re-registers nested data.
            base.AddAllParamsToCache(path, cache);
            // IxvotraSystem is registered with a null setter, and its fields go under
            // "IxvotraSystem.".
            AddCachedItem(path + "IxvotraSystem", IxvotraSystem, null, cache);
        }
    }
}
