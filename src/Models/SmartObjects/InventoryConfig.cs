/*
 * Inventory settings read from JSON: a name, limits on slots and items, slot flags and an item
 * type. The readonly fields are set only during deserialization.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class InventoryConfig : BaseModel
    {
        [JsonProperty("name")]
        public readonly string Name;
        
        [JsonProperty("maxSlots")]
        public readonly int MaxSlots;

        [JsonProperty("maxItems")]
        public readonly int MaxItems;
        
        [JsonProperty("flags")]
        public readonly InventorySlotType Flags;
        
        [JsonProperty("type")]
        public readonly ItemType Type;
    }
}
