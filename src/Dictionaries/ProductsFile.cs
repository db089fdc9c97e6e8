/*
 * JSON wrapper around a products array, exposed read-only while only the private field is
 * serialized.
 */
using Newtonsoft.Json;
using Elrolix.API.Payments;

namespace Elrolix.Dictionaries
{
    public class ProductsFile
    {
        [JsonProperty]
        private Product[] products;

        [JsonIgnore]
        public Product[] Products => products;
    }
}
