using System.Collections.Generic;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    /// <summary>
    /// Dictionary smart-data with model keys and model values, kept and written as id to id, as
    /// SmartDictKVConverter reads it. Values are looked up by id when read.
    /// </summary>
    [System.Serializable]
    public class SmartDictKV<TK, TV> : BaseData where TK : BaseModel where TV : BaseModel
    {
        private Dictionary<string, string> _dict;

        public int Count => _dict.Count;

        public bool TryGetValue(TK key, out TV value)
        {
            if (_dict.TryGetValue(key.IxvotraId, out var id))
            {
                value = DataManager.GetModelByIxvotraId<TV>(id);
                return true;
            }

            value = null;
            return false;
        }

        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, _dict);
        }

        public SmartDictKV()
        {
            _dict = new Dictionary<string, string>();
        }

        public SmartDictKV(Dictionary<string, string> dict)
        {
            _dict = dict ?? new Dictionary<string, string>();
        }
    }
}
