/*
 * Models a complete-purchase response. CompletePurchaseData carries the guid, time, item IDs and
 * order ID, and CompletePurchaseResponseData exposes it as Data. JSON reads and writes the private
 * fields; the properties are ignored by it.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

#endregion

namespace Elrolix.API.Payments
{
    [System.Serializable]
    public class CompletePurchaseData
    {
	    [JsonProperty, SerializeField]
	    private string guid;

	    [JsonProperty, SerializeField]
	    private long time;

	    [JsonProperty, SerializeField]
	    private List<string> items;

	    /// <summary>
	    /// Lacks SerializeField, so Unity serialization skips orderId while Newtonsoft still reads
	    /// it.
	    /// </summary>
	    [JsonProperty]
	    private string orderId;

	    
        [JsonIgnore]
        public long Time
        {
            get => time;
            set => time = value;
        }

        [JsonIgnore]
        public string OrderId
        {
            get => orderId;
            set => orderId = value;
        }

        [JsonIgnore]
        public string Guid
        {
            get => guid;
            set => guid = value;
        }

        [JsonIgnore] public List<string> Items => items;
    }
    
	[System.Serializable]
    public class CompletePurchaseResponseData : ResponseData
    {        
        [JsonProperty, SerializeField]
        private CompletePurchaseData data;

        [JsonIgnore]
        public CompletePurchaseData Data
        {
            get => data;
            set => data = value;
        }
    }
}
