/*
 * Server-side purchase records. Purchase holds the identifiers, sandbox flag, item IDs and status
 * used in purchase lists. PurchaseData adds the backend's own ID, a base product ID, two prices
 * and a time. All values come from JSON into private fields; the properties are JSON-ignored, and
 * only some of them are settable.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

#endregion

namespace Elrolix.API.Payments
{
	[System.Serializable]
	public class Purchase
	{
		[JsonProperty] private string guid;   // ID покупки
		[JsonProperty] private string orderId;   // ID покупки
		/// <summary>
		/// A missing sandbox field leaves IsSandBox false.
		/// </summary>
		[JsonProperty("sandbox"), DefaultValue(false)]
		private bool sandbox;
		[JsonProperty] private List<string> items;
		[JsonProperty] private Constants.PurchaseStatusFilter status;

		/// <summary>
		/// Guid, IsSandBox and Status have no setters, so only deserialization fills them.
		/// </summary>
		[JsonIgnore]
		public string Guid => guid;

		[JsonIgnore]
		public bool IsSandBox => sandbox;

		[JsonIgnore]
		public List<string> Items
		{
			get => items;
			set => items = value;
		}

		[JsonIgnore]
		public Constants.PurchaseStatusFilter Status => status;

		[JsonIgnore]
		public string OrderId
		{
			get => orderId;
			set => orderId = value;
		}
	}

	[System.Serializable]
	public class PurchaseData : Purchase
	{
		[JsonProperty] private string id;  // Номер покупки в Elrolix
		[JsonProperty] private string baseProductId;
		/// <summary>
		/// priceUSD and priceElrolix are separate values, and nothing here converts between them.
		/// </summary>
		[JsonProperty] private float priceUSD;
		[JsonProperty] private float priceElrolix;
		[JsonProperty] private long time;

		[JsonIgnore]
		public string Id
		{
			get => id;
			set => id = value;
		}

		[JsonIgnore]
		public float PriceElrolix
		{
			get => priceElrolix;
			set => priceElrolix = value;
		}

		[JsonIgnore]
		public float PriceUSD
		{
			get => priceUSD;
			set => priceUSD = value;
		}

		[JsonIgnore]
		public long Time
		{
			get => time;
			set => time = value;
		}

		[JsonIgnore]
		public string BaseProductId
		{
			get => baseProductId;
			set => baseProductId = value;
		}
	}
}
