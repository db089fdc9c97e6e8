/*
 * Builds the meta object sent with purchase requests and models the purchase response.
 * PurchaseMeta starts from the app version, platform, bundle ID, engine version and a device ID.
 * It then takes price and currency either from a Product's store meta or from a PaymentInfo.
 * PurchaseProductResponseData carries the server's PurchaseData plus client-side fields that JSON
 * ignores.
 */
#region

using System.Collections.Generic;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

#endregion

namespace Elrolix.API.Payments
{
    public class PurchaseMeta
    {
        [JsonProperty("price")]
        public float Price;
        [JsonProperty("currency")]
        public string Currency;
        [JsonProperty("app_platform")]
        public string AppPlatform;
        [JsonProperty("bundle_id")]
        public string BundleId;
        [JsonProperty("version")]
        public string Version;
        [JsonProperty("engine")]
        public string Engine;
        /// <summary>
        /// Serialized as device_id even though the field is named UserId; it is filled from
        /// UnityUtils.GetUniqId.
        /// </summary>
        [JsonProperty("device_id")]
        public string UserId;
        /// <summary>
        /// Neither factory sets Keys, so it stays null unless a caller fills it.
        /// </summary>
        [JsonProperty("keys")]
        public Dictionary<string, string> Keys;

        private static PurchaseMeta GetBasicPurchaseMeta()
        {
            return new PurchaseMeta
            {
                Version = UnityEngine.Application.version,
                AppPlatform = UnityEngine.Application.platform.ToString(),
                Engine = UnityUtils.GetEngineVersion(),
                UserId = UnityUtils.GetUniqId(),
                BundleId = UnityEngine.Application.identifier
            };
        }

        public static PurchaseMeta GetPurchaseMeta(Product product)
        {
            var purchaseMeta = GetBasicPurchaseMeta();
            purchaseMeta.Currency = product.Meta.IsoCurrencyCode;
            // Throws if product.Meta is unset. The decimal store price is narrowed to float, so
            // 4.99m becomes the nearest float value.
            purchaseMeta.Price = (float) product.Meta.LocalizedPrice;

            return purchaseMeta;
        }

        public static PurchaseMeta GetPurchaseMeta(PaymentInfo paymentInfo)
        {
            var purchaseMeta = GetBasicPurchaseMeta();
            purchaseMeta.Currency = paymentInfo.Currency;
            purchaseMeta.Price = paymentInfo.Price;

            return purchaseMeta;
        }
    }

    [System.Serializable]
    public class PurchaseProductResponseData : ResponseData
    {
        /// <summary>
        /// JsonIgnore keeps product_id out of JSON, so callers set ProductId themselves.
        /// </summary>
        [JsonIgnore] private string product_id;
        [JsonProperty] private PurchaseData data;

        [JsonIgnore]
        public bool PurchasedOnClient = false;

        /// <summary>
        /// Filled from the request's receipt by DefaultSocial's validate, restore and bypass
        /// callbacks, not by the server.
        /// </summary>
        [JsonIgnore]
        public string Receipt;

        [JsonIgnore]
        public string ProductId
        {
            get => product_id;
            set => product_id = value;
        }

        [JsonIgnore]
        public Product Product { get; set; }

        [JsonIgnore]
        public PurchaseData Data
        {
            get => data;
            set => data = value;
        }

    }
}
