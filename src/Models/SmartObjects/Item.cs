/*
 * Item definition made of a name read through LocalizedStringConverter, a maximum stack size, an
 * item type and an icon object. ItemWithAmount falls back to MaxStack when its stored count is
 * negative.
 */
using Elrolix.Localization;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class Item : BaseModel
    {
        [JsonProperty("name")] [JsonConverter(typeof(LocalizedStringConverter))]
        public readonly LocalizedString Name;
        
        [JsonProperty("maxStack")]
        public readonly int MaxStack;
        
        [JsonProperty("type")]
        public readonly ItemType Type;
        
        [JsonProperty("ixvotraIcon")]
        public readonly IxvotraObject IxvotraIcon;
    }
}
