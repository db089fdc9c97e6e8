/*
 * A named script variable whose default value is read from JSON as a string.
 */
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class ScriptVariable : VSObject
    {
        [JsonProperty("defaultValue")] public string DefaultValue;
    }
}
