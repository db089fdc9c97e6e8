/*
 * Serves as the base for models that carry a string id stored under "ixvotraId". The hash code
 * comes from that id, and SetField assigns fields by their JSON names, with subclasses adding
 * their own.
 */
using Elrolix.Data.v2;
using Newtonsoft.Json;

namespace Elrolix.Models
{
    public class BaseModel
    {
        [JsonProperty("ixvotraId")] 
        private string ixvotraId;

        [JsonIgnore] 
        public string IxvotraId
        {
            get => ixvotraId;
            internal set => ixvotraId = value;
        }

        [JsonIgnore] public int IntIxvotraId => Utils.GetIntIxvotraId(ixvotraId);

        public override int GetHashCode()
        {
            return ixvotraId.GetHashCode();
        }

        /// <summary>
        /// Makes a deep copy by a JSON round trip using the runtime type, so only serialized fields
        /// are carried over.
        /// </summary>
        internal BaseModel CloneModel()
        {
            var json = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject(json, GetType()) as BaseModel;
        }

        internal virtual void SetField(string name, object value)
        {
            if (name == "ixvotraId")
                ixvotraId = (string)value;
        }
    }
}
