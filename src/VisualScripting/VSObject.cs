/*
 * Base for script objects: an id and a name read from JSON and exposed read-only.
 */
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    public abstract class VSObject
    {
        [JsonProperty("id")] private string id;
        [JsonProperty("name")] private string name;

        [JsonIgnore] public string Id => id;
        [JsonIgnore] public string Name => name;
    }
}
