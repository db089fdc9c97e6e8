/*
 * Holds an A/B test's name and status from JSON. Every read of Variants hands the stored id array
 * to DataManager.GetModelsByIxvotraId again.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Analytics
{
    public class ABTest : BaseModel
    {
        [JsonProperty("name")] public readonly string Name;
        [JsonProperty("status")] public readonly AbTestStatus Status;
        [JsonProperty] private string[] ixvotraIdVariants;

        [JsonIgnore] public ABTestVariant[] Variants => DataManager.GetModelsByIxvotraId<ABTestVariant>(ixvotraIdVariants);
    }
}
