/*
 * Pairs a template name with a path, both read once from JSON into readonly fields.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class TemplatePath:BaseModel
    {
        [JsonProperty("template")] public readonly string Template;
        [JsonProperty("path")]  public readonly string Path;
    }
}
