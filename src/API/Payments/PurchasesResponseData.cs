/*
 * Response wrapper whose JSON data array becomes Purchases; the setter lets callers replace the
 * array after parsing.
 */
#region

using Newtonsoft.Json;

#endregion

namespace Elrolix.API.Payments
{
    [System.Serializable]
    public class PurchasesResponseData : ResponseData
    {
        [JsonProperty] private Purchase[] data;

        [JsonIgnore]
        public Purchase[] Purchases
        {
            get => data;
            set => data = value;
        }
    }
}
