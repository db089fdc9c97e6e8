/*
 * Wraps a List so that every change unsubscribes removed elements, subscribes added ones and then
 * calls SetDirty, keeping element tracking and the dirty flag in step with the contents.
 * SmartList<T> stores and serializes its elements directly. SmartListK<T> keeps two parallel
 * lists: the models it hands out, and their IxvotraId strings, which are what it writes to JSON.
 * The matching converters read a JSON array back into a list of T or of id strings and pass it to
 * the constructor that sets up subscriptions; for SmartListK that constructor also looks each
 * model up through DataManager. SmartListBase exposes Count and untyped element access so cache
 * code can treat both kinds alike.
 */
using System;
using System.Collections.Generic;
using Elrolix.Models;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace Elrolix.Data
{
    /// <summary>
    /// Serializes a SmartList as a plain JSON array of its elements and rebuilds it through the
    /// List&lt;T&gt; constructor, so every loaded element gets subscribed.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SmartListConverter<T> : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ((SmartList<T>)value).WriteToJson(writer, serializer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null list, which the constructor turns into an empty one.
            return new SmartList<T>(serializer.Deserialize<List<T>>(reader));
        }

        public override bool CanConvert(System.Type objectType)
        {
            // Accepts every type without checking; it is picked per member through a JsonConverter
            // attribute, as on AdInfo's history field.
            return true;
        }
    }

    public abstract class SmartListBase : BaseData
    {
        /// <summary>
        /// Both list types override this zero with their real element count.
        /// </summary>
        public virtual int Count => 0;
        public abstract object GetElementAtIndex(int index);

        /// <summary>
        /// Runs the BaseData registration for the list's own path, then registers the list itself
        /// as one storage value together with the setter the owner supplies.
        /// </summary>
        internal void AddAllParamsToCache(string path, Action<object> setter, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            cache.InitStorageValue(path, this, setter);
        }
    }
    
    [System.Serializable]
    public class SmartList<T> : SmartListBase
    {
        /// <summary>
        /// Backing store; every mutating member below adjusts element subscriptions around the
        /// change and ends with SetDirty.
        /// </summary>
        private List<T> _list;

        public override object GetElementAtIndex(int index)
        {
            // Out-of-range indexes return null instead of throwing, unlike the indexer.
            if (index >= 0 && index < Count)
                return _list[index];

            return null;
        }

        public void Add(T item)
        {
            _list.Add(item);
            SubscribeForElement(item);
            SetDirty();
        }

        public bool Remove(T item)
        {
            // Default equality is used and only the first match is removed; for reference types
            // without an Equals override that means the same instance.
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < _list.Count; ++i)
            {
                if (!comparer.Equals(_list[i], item)) continue;
                RemoveAt(i);
                return true;
            }

            return false;
        }
        
        public void RemoveAt(int index)
        {
            // The element is unsubscribed while it can still be read at the index; an invalid
            // index throws here before anything changes.
            UnsubscribeFromElement(_list[index]);
            _list.RemoveAt(index);
            SetDirty();
        }

        public T this[int index]
        {
            get => _list[index];
            set
            {
                // The old element is unsubscribed before it is overwritten and the new one is
                // subscribed after, so nothing stays subscribed once it leaves the list.
                UnsubscribeFromElement(_list[index]);
                _list[index] = value;
                SubscribeForElement(value);
                SetDirty();
            }
        }

        public override int Count => _list.Count;
        public List<T>.Enumerator GetEnumerator() => _list.GetEnumerator();

        public int FindIndex(Predicate<T> match) => _list.FindIndex(match);
        
        public int FindIndex(int startIndex, Predicate<T> match) => _list.FindIndex(startIndex, match);

        public void RemoveRange(int index, int count)
        {
            // Every element in the range is unsubscribed while it can still be read, before the
            // range is removed.
            for(int i=index; i<index+count && i<_list.Count; ++i)
                UnsubscribeFromElement(_list[i]);
            
            _list.RemoveRange(index, count);
            SetDirty();
        }
        
        public void Clear()
        {
            foreach (var e in _list)
                UnsubscribeFromElement(e);
            
            _list.Clear();
            SetDirty();
        }

        public bool Contains(T element) => _list.Contains(element);
        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            // Only the raw elements are written, matching what SmartListConverter reads back.
            serializer.Serialize(writer, _list);
        }
        
        public SmartList()
        {
            _list = new List<T>();
        }

        /// <summary>
        /// Adopts the given list as backing storage without copying, so later changes made through
        /// the caller's reference skip subscriptions and SetDirty. Null gives an empty list.
        /// Elements are subscribed here, but no SetDirty call is made.
        /// </summary>
        public SmartList(List<T> list)
        {
            if (list == null)
            {
                _list = new List<T>();
                return;
            }

            _list = list;
            foreach (var el in _list)
                SubscribeForElement(el);
        }

        /// <summary>
        /// Returns a copy, so callers can change the result without touching the tracked list;
        /// ToArray below does the same.
        /// </summary>
        public List<T> ToList() => new List<T>(_list);
        
        public T[] ToArray()
        {
            T[] result = new T[_list.Count];
            for (var i = 0; i < _list.Count; i++)
                result[i] = _list[i];
            
            return result;
        }
    }
    
    /// <summary>
    /// Writes a SmartListK as an array of IxvotraId strings and reads such an array back through
    /// the string constructor, which looks each model up again.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SmartListConverterK<T> : JsonConverter where T: BaseModel
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ((SmartListK<T>)value).WriteToJson(writer, serializer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new SmartListK<T>(serializer.Deserialize<List<string>>(reader));
        }

        public override bool CanConvert(System.Type objectType)
        {
            return true;
        }
    }
    
    [System.Serializable]
    public class SmartListK<T> : SmartListBase where T: BaseModel
    {
        /// <summary>
        /// _finalList and _list are parallel: index i holds a model and its IxvotraId, and every
        /// mutation changes both at the same index. A null model is stored with a null id.
        /// </summary>
        private List<T> _finalList;
        private List<string> _list;
        
        public void Add(T item)
        {
            _finalList.Add(item);
            _list.Add(item?.IxvotraId);
            SubscribeForElement(item);
            SetDirty();
        }

        public bool Remove(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < _finalList.Count; ++i)
            {
                if (!comparer.Equals(_finalList[i], item)) continue;
                RemoveAt(i);
                return true;
            }

            return false;
        }
        
        public void RemoveAt(int index)
        {
            UnsubscribeFromElement(_finalList[index]);
            _list.RemoveAt(index);
            _finalList.RemoveAt(index);

            SetDirty();
        }

        public T this[int index]
        {
            get => _finalList[index];
            set
            {
                UnsubscribeFromElement(_finalList[index]);
                _finalList[index] = value;
                _list[index] = value?.IxvotraId;
                SubscribeForElement(value);
                SetDirty();
            }
        }

        /// <summary>
        /// Count comes from the id list, which matches the model list as long as both are changed
        /// together.
        /// </summary>
        public override int Count => _list.Count;
        public List<T>.Enumerator GetEnumerator() => _finalList.GetEnumerator();

        public int FindIndex(Predicate<T> match) => _finalList.FindIndex(match);

        public int FindIndex(int startIndex, Predicate<T> match) => _finalList.FindIndex(startIndex, match);

        public void RemoveRange(int index, int count)
        {
            for(int i=index; i<index+count && i<_finalList.Count; ++i)
                UnsubscribeFromElement(_finalList[i]);
            
            _list.RemoveRange(index, count);
            _finalList.RemoveRange(index, count);
            SetDirty();
        }

        public void Clear()
        {
            foreach (var e in _finalList)
                UnsubscribeFromElement(e);
            
            _list.Clear();
            _finalList.Clear();
            SetDirty();
        }
        
        public bool Contains(T element) => _finalList.Contains(element);

        public override object GetElementAtIndex(int index)
        {
            // Returns the IxvotraId string at the index, not the model that the indexer returns.
            if (index >= 0 && index < Count)
                return _list[index];

            return null;
        }

        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            // Only the ids are written; the models are looked up again on load.
            serializer.Serialize(writer, _list);
        }

        public SmartListK()
        {
            _finalList = new List<T>();
            _list = new List<string>();
        }

        public SmartListK(List<T> list)
        {
            if (list == null)
            {
                _finalList = new List<T>();
                _list = new List<string>();
                return;
            }

            // The given model list is adopted without copying, and the id list is built from it in
            // the same order.
            _finalList = list;
            _list = new List<string>();
            foreach (var el in _finalList)
            {
                _list.Add(el?.IxvotraId);
                SubscribeForElement(el);
            }
        }

        public SmartListK(List<string> list)
        {
            if (list == null)
            {
                _finalList = new List<T>();
                _list = new List<string>();
                return;
            }

            _list = list;
            _finalList = new List<T>();
            // Each id is resolved through GetModel, and the result is stored at the same index so
            // both lists stay parallel.
            foreach (var el in _list)
            {
                var model = GetModel(el);
                _finalList.Add(model);
                SubscribeForElement(model);
            }
        }

        public List<T> ToList() => new List<T>(_finalList);
        
        public T[] ToArray()
        {
            T[] result = new T[_finalList.Count];
            for (var i = 0; i < _finalList.Count; i++)
                result[i] = _finalList[i];
            
            return result;
        }
        
        private T GetModel(string ixvotraId)
        {
            return DataManager.GetModelByIxvotraId<T>(ixvotraId);
        }
    }
}
