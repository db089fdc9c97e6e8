/*
 * A response carrying a typed data object, which is serialized from a private field and read
 * through Data.
 */
using Newtonsoft.Json;

namespace Elrolix.Data
{    
    public class SmartObjectResponseData <T> : ResponseData where T : ParentBaseData
    {
        [JsonProperty] private T data;
        [JsonIgnore]
        public T Data => data;

        internal void SetData(T newData)
        {
            data = newData;
        }
    }
}
