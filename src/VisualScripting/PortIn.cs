/*
 * An input port that also carries a value read from JSON.
 */
using Newtonsoft.Json;

namespace Elrolix.VisualScripting
{
    internal class PortIn : Port
    {
        [JsonProperty]
        internal object value;

        [JsonIgnore] public object Value => value;
    }
}
