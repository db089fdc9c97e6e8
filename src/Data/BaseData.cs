/*
 * Serializable data objects report changes upward and register their fields into a path-keyed
 * storage cache. A parent subscribes its own SetDirty to each child, so a SetDirty call on a child
 * runs the parent's SetDirty in turn, carrying the same canWait flag up the chain. Init runs
 * InitParams and then InitCache, both after Json deserialization through the OnDeserialized hook
 * and for fresh instances built by Instantiate. AddAllParamsToCache records a path prefix and a
 * cache, and AddCachedItem routes each value by its runtime type to a list, nested data, a model
 * id or a plain cached value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    public class BaseData
    {
        /// <summary>
        /// Multicast delegate that receives the canWait flag on every change; it holds whatever
        /// callbacks SubscribeForChanges has added.
        /// </summary>
        private Action<bool> onDataChanged;

        public virtual void SubscribeForChanges(Action<bool> callback)
        {
            onDataChanged += callback;
        }

        public virtual void UnsubscribeFromChanges(Action<bool> callback)
        {
            onDataChanged -= callback;
        }

        /// <summary>
        /// With no subscribers nothing happens; otherwise every subscriber gets the same canWait
        /// value unchanged.
        /// </summary>
        protected void SetDirty(bool canWait = false)
        {
            onDataChanged?.Invoke(canWait);
        }

        [OnDeserialized]
        protected void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            Init();
        }

        /// <summary>
        /// InitParams runs first so that nested data fields are no longer null (see ValidateData)
        /// by the time InitCache registers them.
        /// </summary>
        public void Init()
        {
            InitParams();
            InitCache();
        }

        protected virtual void InitParams()
        {
        }

        /// <summary>
        /// When JSON defaults are registered for T's full type name, the object comes from them,
        /// and Json.NET's OnDeserialized hook then runs Init. Otherwise new T() gets the same hook
        /// called by hand, so Init runs on both paths.
        /// </summary>
        protected static T Instantiate<T>() where T : BaseData, new()
        {
            var defaults = SmartStorage.GetSmartObjectDefaults(typeof(T));
            if (string.IsNullOrEmpty(defaults) == false)
            {
                return JsonConvert.DeserializeObject<T>(defaults);
            }
            
            var data = new T();
            data.OnDeserializedMethod(default);
            return data;
        }

        /// <summary>
        /// A value that is not a BaseData, including null, is skipped by the `as` cast.
        /// </summary>
        protected void SubscribeForElement<T>(T element)
        {
            (element as BaseData)?.SubscribeForChanges(SetDirty);
        }

        protected void UnsubscribeFromElement<T>(T element)
        {
            (element as BaseData)?.UnsubscribeFromChanges(SetDirty);
        }

        /// <summary>
        /// Returns false and changes nothing when the default comparer finds the values equal.
        /// Otherwise it moves this object's SetDirty subscription from the old value to the new
        /// one, so the replaced child stops marking this object dirty. Example: replacing child A
        /// with child B unsubscribes A, subscribes B, stores B, fires SetDirty(canWait) and returns
        /// true.
        /// </summary>
        protected bool UpdateValue<T>(ref T element, T newValue, bool canWait = false)
        {
            if (EqualityComparer<T>.Default.Equals(element, newValue))
            {
                return false;
            }
            
            UnsubscribeFromElement(element);
            SubscribeForElement(newValue);
            element = newValue;
            SetDirty(canWait);
            return true;
        }

        protected IInternalStorageCache _cache;
        protected string _path;

        protected virtual void InitCache()
        {
        }

        /// <summary>
        /// Internal bridge so code in ParentBaseData can reach the protected virtual on another
        /// instance, such as a newly assigned nested value.
        /// </summary>
        internal void AddAllParamsToCachePrivate(string path, IInternalStorageCache cache) => AddAllParamsToCache(path, cache);
        
        protected virtual void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            _path = path;
            _cache = cache;
        }

        /// <summary>
        /// Nested BaseData fields get dotted paths such as "IxvotraSystem.Version". A BaseModel is
        /// cached by its IxvotraId, not by the object itself.
        /// </summary>
        protected static void AddCachedItem(string path, object param, Action<object> setter, IInternalStorageCache cache)
        {
            // Cases are tested in order, so a value matching more than one type takes the first
            // branch. Nested data gets path + "." and no setter entry of its own; a model is
            // stored by its IxvotraId; everything else is stored as the value itself.
            switch (param)
            {
                case SmartListBase cachedList:
                    cachedList.AddAllParamsToCache(path, setter, cache);
                    break;
                case BaseData cachedData:
                    cachedData.AddAllParamsToCache(path + ".", cache);
                    break;
                case BaseModel cachedData2:
                    cache.InitStorageValue(path, cachedData2.IxvotraId, setter);
                    break;
                default:
                    cache.InitStorageValue(path, param, setter);
                    break;
            }
        }
        
        /// <summary>
        /// A null field is filled from Instantiate&lt;T&gt;. The data, new or existing, then gets
        /// this object's SetDirty as a change subscriber.
        /// </summary>
        public void ValidateData<T>(ref T data) where T : BaseData, new()
        {
            if (data == null)
                data = Instantiate<T>();
            data.SubscribeForChanges(SetDirty);
        }
    }
}
