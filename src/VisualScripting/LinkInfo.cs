/*
 * A link between two ports, read from JSON, that ScriptNode turns into its link lookup maps.
 */
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class LinkInfo
    {
        [JsonProperty] internal string input;
        [JsonProperty] internal string output;

        public string Input => input;
        public string Output => output;
    }
}
