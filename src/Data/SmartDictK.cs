using System.Collections.Generic;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    /// <summary>
    /// Dictionary smart-data keyed by model. Keys are kept and written as model ids, so the JSON
    /// is a plain object of id to value, as SmartDictKConverter reads it.
    /// </summary>
    [System.Serializable]
    public class SmartDictK<TK, TV> : BaseData where TK : BaseModel
    {
        private Dictionary<string, TV> _dict;

        public int Count => _dict.Count;

        public bool TryGetValue(TK key, out TV value) => _dict.TryGetValue(key.IxvotraId, out value);

        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, _dict);
        }

        public SmartDictK()
        {
            _dict = new Dictionary<string, TV>();
        }

        public SmartDictK(Dictionary<string, TV> dict)
        {
            if (dict == null)
            {
                _dict = new Dictionary<string, TV>();
                return;
            }

            _dict = dict;
            foreach (var kv in _dict)
                SubscribeForElement(kv.Value);
        }
    }
}
