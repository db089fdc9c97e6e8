/*
 * Carries one discount value, read from JSON under the discount key.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class SegmentDiscount :BaseModel
    {
        [JsonProperty("discount")]
        public readonly float Discount;
    }
}
