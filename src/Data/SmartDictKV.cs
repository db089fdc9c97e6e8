using System.Collections.Generic;
using Elrolix.Models;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    /// <summary>
    /// Dictionary smart-data with model keys and model values, kept and written as id to id, as
    /// SmartDictKVConverter reads it.
    /// </summary>
    [System.Serializable]
    public class SmartDictKV<TK, TV> : BaseData where TK : BaseModel where TV : BaseModel
    {
        private Dictionary<string, string> _dict;

        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, _dict);
        }

        public SmartDictKV(Dictionary<string, string> dict)
        {
            _dict = dict;
        }
    }
}
