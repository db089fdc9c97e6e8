/*
 * Deserialized A/B test variant carrying a name and an integer weight.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Analytics
{
    public class ABTestVariant : BaseModel
    {
        [JsonProperty("name")] public readonly string Name;
        [JsonProperty("weight")] public readonly int Weight;
    }
}
