/*
 * Names a set of asset objects and links a preload condition and a keep-alive condition to them,
 * both stored as ids. Each property looks its id up through DataManager on every read, with no
 * caching.
 */
using Elrolix.Models.SmartObjects.Conditions;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class AssetsLifeTime:BaseModel
    {
        [JsonProperty] private string ixvotraIdPreloadCondition;
        [JsonProperty] private string ixvotraIdKeepAliveCondition;
        [JsonProperty("name")] public readonly string Name;
        [JsonProperty("content")] public readonly IxvotraObject[] Content;

        [JsonIgnore] public Logic PreloadCondition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdPreloadCondition);
        [JsonIgnore] public Logic KeepAliveCondition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdKeepAliveCondition);
    }
}
