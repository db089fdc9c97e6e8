/*
 * Response wrapper whose JSON data array becomes Products; the setter lets callers replace the
 * array after parsing.
 */
#region

using Newtonsoft.Json;

#endregion

namespace Elrolix.API.Payments
{
    [System.Serializable]
    public class ProductsResponseData : ResponseData
    {
        [JsonProperty] 
        private Product[] data;

        [JsonIgnore]
        public Product[] Products
        {
            get => data;
            set => data = value;
        }
    }
}
