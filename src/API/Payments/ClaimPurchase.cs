/*
 * Data models for a claim-purchase response. ClaimPurchaseData holds the claim's guid, order ID
 * and item list, and ClaimPurchaseResponseData wraps it as the response's data field. The private
 * fields carry both Newtonsoft and Unity serialization attributes, while the public properties are
 * ignored by JSON so each value is written only once.
 */
namespace Elrolix.API.Payments
{
    [System.Serializable]
    public class ClaimPurchaseData
    {
        [Newtonsoft.Json.JsonProperty, UnityEngine.SerializeField]
        private string guid;

        [Newtonsoft.Json.JsonProperty, UnityEngine.SerializeField]
        private string orderId;

        [Newtonsoft.Json.JsonProperty, UnityEngine.SerializeField]
        private System.Collections.Generic.List<string> items;
        
        
        [Newtonsoft.Json.JsonIgnore] public string Guid
        {
            get => guid;
            set => guid = value;
        }
        [Newtonsoft.Json.JsonIgnore] public string OrderId { get => orderId;
            set => orderId = value;
        }
        /// <summary>
        /// Read-only property that is null when the JSON had no items.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public System.Collections.Generic.List<string> Items => items;
    }

    [System.Serializable]
    public class ClaimPurchaseResponseData : ResponseData
    {
        [Newtonsoft.Json.JsonProperty, UnityEngine.SerializeField]
        private ClaimPurchaseData data;
        
        [Newtonsoft.Json.JsonIgnore]
        public ClaimPurchaseData Data
        {
            get => data;
            set => data = value;
        }
    }
}
