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

        public void WriteToJson(JsonWriter writer, JsonSerializer serializer)
        {
            serializer.Serialize(writer, _dict);
        }

        public SmartDictK(Dictionary<string, TV> dict)
        {
            _dict = dict;
        }
    }
}
