/*
 * A pair of port ids read from JSON, with the same shape as LinkInfo, exposed read-only.
 */
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class PortsConnection
    {
        [JsonProperty] private string input;
        [JsonProperty] private string output;

        [JsonIgnore] public string Input => input;
        [JsonIgnore] public string Output => output;
    }
}
