/*
 * Keeps a dictionary whose changes always go through BaseData's subscription and dirty marking,
 * and converts such dictionaries to and from JSON. SmartDictWithTypesConverter writes each entry
 * of a SmartDict<string, object> with its runtime type name, so ReadJson can rebuild values as
 * their own types rather than as plain JSON tokens. The K and KV converters leave writing to the
 * collection's own WriteToJson and read back into a string-keyed dictionary that they pass to the
 * collection's constructor. Every SmartDict mutation unsubscribes any replaced value, subscribes
 * the new one and then calls SetDirty.
 */
using System.Collections.Generic;
using Elrolix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;

namespace Elrolix.Data
{
    [Preserve(AllMembers = true)]
    public class SmartDictWithTypesConverter : JsonConverter
    {
        private JsonSerializerSettings settings = new()
        {
            TypeNameHandling = TypeNameHandling.All
        };
        
        /// <summary>
        /// Output shape: {"$values": {"score": {"$type": "Game.Score, Game", "$value": {...}}}}. A
        /// null entry is written with type System.Object and a null "$value", so its key survives a
        /// round trip.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var values = (value as SmartDict<string, object>)?._dict;

            writer.WriteStartObject();

            writer.WritePropertyName("$values");
            JObject valuesObj = new JObject();
            foreach (var val in values)
            {
                JObject obj = new JObject();
                // Keeps the type name and assembly name but drops the version, culture and key
                // token, so Type.GetType in ReadJson looks the assembly up by its simple name.
                obj["$type"] = RemoveAssemblyDetails((val.Value?.GetType() ?? typeof(object)).AssemblyQualifiedName);
                // JToken.FromObject uses a default serializer rather than the one passed in, so
                // converters registered on that serializer don't apply to the value.
                obj["$value"] = val.Value == null ? null : JToken.FromObject(val.Value);
                
                valuesObj[val.Key] = obj;
            }
            serializer.Serialize(writer, valuesObj);
            
            writer.WriteEndObject();
        }

        /// <summary>
        /// Only entries that carry "$type" are kept, and the others are dropped. Objects and arrays
        /// are deserialized from their JSON text into the named type. Scalars go through ToObject,
        /// which falls back to object when the name can't be resolved.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var values = new Dictionary<string, object>();
            var mainToken = JObject.Load(reader);
            var valuesToken = mainToken["$values"].ToObject<JObject>();
            foreach (var token in valuesToken)
            {
                var key = token.Key;
                var value = token.Value;

                if (value["$type"] != null)
                {
                    string typeName = value["$type"].ToString();
                    JToken typedValue = value["$value"];
                    switch (typedValue.Type)
                    {
                        case JTokenType.Array:
                        case JTokenType.Object:
                            var deserializedObject = JsonConvert.DeserializeObject(typedValue.ToString(), System.Type.GetType(typeName));
                            values[key] = deserializedObject;
                            break;
                        default:
                            values[key] = typedValue.ToObject(System.Type.GetType(typeName) ?? typeof(object));
                            break;
                    }
                    
                }
            }
            return new SmartDict<string, object>(values);
        }

        public override bool CanConvert(System.Type objectType)
        {
            return true;
        }
        
        /// <summary>
        /// Walks the name once. After each '[' or ']', the first comma is kept, a second comma
        /// starts skipping, and the next bracket ends the skipping. Example: "List`1[[Ns.A, AsmA,
        /// Version=x]], Core, Version=y" becomes "List`1[[Ns.A, AsmA]], Core". Null or empty input
        /// returns null.
        /// </summary>
        private static string RemoveAssemblyDetails(string fullyQualifiedTypeName)
        {
            if (string.IsNullOrEmpty(fullyQualifiedTypeName)) return null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool skipAssemblyDetails = false;
            bool skipPublicKeyToken = false;
            for (int i = 0; i < fullyQualifiedTypeName.Length; i++)
            {
                char c = fullyQualifiedTypeName[i];
                if (c == '[')
                {
                    skipAssemblyDetails = false;
                    skipPublicKeyToken = false;
                    sb.Append(c);
                }
                else if (c == ']')
                {
                    skipAssemblyDetails = false;
                    skipPublicKeyToken = false;
                    sb.Append(c);
                }
                else if (c == ',')
                {
                    if (!skipAssemblyDetails)
                    {
                        skipAssemblyDetails = true;
                        sb.Append(c);
                    }
                    else
                        skipPublicKeyToken = true;
                }
                else if (!skipPublicKeyToken)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Wraps a Dictionary so that writes subscribe or unsubscribe the values concerned and mark the
    /// object dirty; reads pass straight through.
    /// </summary>
    [System.Serializable]
    public class SmartDict<TK, TV> : BaseData
    {
        /// <summary>
        /// Internal so the converter can read the entries directly; changing it in place skips
        /// subscription and dirty marking.
        /// </summary>
        internal Dictionary<TK, TV> _dict;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key before anything is subscribed or marked dirty,
        /// so a failed Add leaves the state unchanged.
        /// </summary>
        public void Add(TK key, TV value)
        {
            _dict.Add(key, value);
            SubscribeForElement(value);
            SetDirty();
        }
        
        /// <summary>
        /// Adds or replaces an entry. When the same value is set again, it is unsubscribed and then
        /// subscribed anew, and the object is still marked dirty.
        /// </summary>
        public void Set(TK key, TV value)
        {
            if (_dict.TryGetValue(key, out var oldValue))
                UnsubscribeFromElement(oldValue);
            _dict[key] = value;
            SubscribeForElement(value);
            SetDirty();
        }
        
        /// <summary>
        /// Returns Dictionary.Remove's result, which is false for an absent key; SetDirty runs in
        /// both cases.
        /// </summary>
        public bool Remove(TK key)
        {
            if (_dict.ContainsKey(key))
                UnsubscribeFromElement(_dict[key]);
            
            SetDirty();
            return _dict.Remove(key);
        }

        public TV this[TK key]
        {
            get => _dict[key];
            set => Set(key, value);
        }

        public int Count => _dict.Count;
        public Dictionary<TK, TV>.Enumerator GetEnumerator() => _dict.GetEnumerator();

        /// <summary>
        /// Unsubscribes every value before emptying, since after Clear those values can no longer
        /// be reached.
        /// </summary>
        public void Clear()
        {
            foreach (var kv in _dict)
                UnsubscribeFromElement(kv.Value);
            
            _dict.Clear();
            SetDirty();
        }

        public bool ContainsKey(TK key) => _dict.ContainsKey(key);
        public bool ContainsValue(TV value) => _dict.ContainsValue(value);
        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, _dict);
        }
        
        public SmartDict()
        {
            _dict = new Dictionary<TK, TV>();
        }

        /// <summary>
        /// Uses the given dictionary itself, not a copy, so changes made later through the caller's
        /// reference bypass subscription. Existing values are subscribed without SetDirty. A null
        /// argument gives an empty dictionary.
        /// </summary>
        public SmartDict(Dictionary<TK, TV> dict)
        {
            if (dict == null)
            {
                _dict = new Dictionary<TK, TV>();
                return;
            }

            _dict = dict;
            foreach (var kv in _dict)
                SubscribeForElement(kv.Value);
        }

        public bool TryGetValue(TK key, out TV value) =>  _dict.TryGetValue(key, out value);
    }
        
    [Preserve(AllMembers = true)]
    public class SmartDictKConverter<TK, TV> : JsonConverter where TK: BaseModel
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ((SmartDictK<TK, TV>)value).WriteToJson(writer, serializer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new SmartDictK<TK, TV>(serializer.Deserialize<Dictionary<string, TV>>(reader));
        }

        public override bool CanConvert(System.Type objectType)
        {
            return true;
        }
    }
    
    [Preserve(AllMembers = true)]
    public class SmartDictKVConverter<TK, TV> : JsonConverter where TK: BaseModel where TV: BaseModel
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ((SmartDictKV<TK, TV>)value).WriteToJson(writer, serializer);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new SmartDictKV<TK, TV>(serializer.Deserialize<Dictionary<string, string>>(reader));
        }

        public override bool CanConvert(System.Type objectType)
        {
            return true;
        }
    }
}
