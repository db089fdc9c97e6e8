using Elrolix.Models.SmartObjects.Components;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// Node of a UI scene tree read from JSON; components and children are private fields exposed
    /// read-only.
    /// </summary>
    public class Entity : BaseModel
    {
        [JsonProperty("name")] 
        public readonly string Name;
        
        [JsonIgnore]
        public Component[] Components => components;
        
        /// <summary>
        /// Each element goes through ComponentConverter so the concrete component type is chosen
        /// from its ixvotraType.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(ComponentConverter))]
        private Component[] components;

        [JsonIgnore]
        public Entity[] Children => children;

        [JsonProperty] private Entity[] children;
    }
    
    public class RootEntity : Entity
    {
    }
}
