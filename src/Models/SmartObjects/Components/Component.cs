/*
 * Base type carrying the ixvotraType string that ComponentConverter switches on.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Components
{
    public abstract class Component : BaseModel
    {
        [JsonProperty("ixvotraType")]
        public readonly string IxvotraType;
    }
}
