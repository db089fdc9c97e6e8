// Stand-in for the app-store payments plugin: fills DefaultSocial's hooks; purchases fail unless a test's own call pays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elrolix.API;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;

namespace Elrolix.Stubs
{
    /// <summary>
    /// A store with no payment method: every purchase ends "not completed" unless the test called
    /// PayNextPurchase, whose receipt the next purchase then carries to the backend for validation
    /// (/v2.3/payments/all/validate), which in turn answers paid only for receipts the test marked paid there.
    /// </summary>
    public static class StorePlugin
    {
        /// <summary>The SDK's own Errors.Unknown (internal to it), as DefaultSocial reports a purchase with no store.</summary>
        private const int Unknown = -10;

        private static string _nextReceipt;
        private static readonly List<KeyValuePair<Product, string>> _bought = new List<KeyValuePair<Product, string>>();

        /// <summary>Called by the game before Controller.Init; the store starts with nothing paid or bought.</summary>
        public static void Install()
        {
            _nextReceipt = null;
            _bought.Clear();
            DefaultSocial.ActionPurchaseProduct = Purchase;
            DefaultSocial.UpdateProductsInfo = UpdateProducts;
            DefaultSocial.GetSubscriptionsInfo = callback => callback(new List<SubscriptionInfo>());
            DefaultSocial.RestorePurchases = Restore;
            DefaultSocial.ActionCompleteUnknownPurchase = CompleteUnknown;
        }

        /// <summary>Test hook: the next purchase is paid on the store and comes with this receipt.</summary>
        public static void PayNextPurchase(string receipt)
        {
            _nextReceipt = receipt;
        }

        private static void Purchase(Product product, Action<PurchaseProductResponseData> callback)
        {
            var receipt = _nextReceipt;
            _nextReceipt = null;
            if (receipt == null)
            {
                callback(ResponseData.GetErrorResponse<PurchaseProductResponseData>(Unknown, "purchase not completed"));
                return;
            }

            DefaultSocial.GetInstance().ValidatePurchase(Receipt(product, receipt), response =>
            {
                if (response.Success)
                    _bought.Add(new KeyValuePair<Product, string>(product, receipt));
                callback(response);
            });
        }

        /// <summary>
        /// A backend order the SDK did not start: claimed through the SDK's own backend call, then handed on with
        /// the active offer, else the active offer group's item, that sells its product (else as a bare product).
        /// </summary>
        private static void CompleteUnknown(Product product, API.Payments.Purchase purchase,
            Action<PurchaseProductResponseData, Payments.CompletedPurchaseType, OfferInfo, OfferGroupInfo, StoreItem> callback)
        {
            DefaultSocial.GetInstance().ClaimPurchase(purchase.OrderId, response =>
            {
                bool Sells(StoreItem item) => item.Price.Product?.ProductId == product.ProductId;
                var offer = LiveOps.GameOffers.GetActiveOffers().FirstOrDefault(o => o.ProductId == product.ProductId);
                var group = LiveOps.GameOffers.GetActiveOfferGroups().FirstOrDefault(g => g.GameOfferGroup.StoreItems.Any(Sells));
                if (offer != null)
                    callback(response, Payments.CompletedPurchaseType.Offer, offer, null, null);
                else if (group != null)
                    callback(response, Payments.CompletedPurchaseType.OfferGroup, null, group, group.GameOfferGroup.StoreItems.First(Sells));
                else
                    callback(response, Payments.CompletedPurchaseType.Product, null, null, null);
            });
        }

        /// <summary>The store's own listing is the product's catalogue data, priced in USD.</summary>
        private static void UpdateProducts(Product[] products, Action<bool> callback)
        {
            foreach (var product in products)
                product.Meta = new ProductMetaData
                {
                    LocalizedPriceString = product.Price.ToString("0.00", CultureInfo.InvariantCulture) + " USD",
                    LocalizedTitle = product.Name,
                    LocalizedDescription = product.Description,
                    IsoCurrencyCode = "USD",
                    LocalizedPrice = (decimal) product.Price
                };
            callback(true);
        }

        /// <summary>Hands every purchase this store completed back to the backend's restore, then to the game.</summary>
        private static void Restore()
        {
            foreach (var pair in _bought.ToArray())
                DefaultSocial.GetInstance().RestorePurchase(Receipt(pair.Key, pair.Value), response =>
                {
                    if (response.Success)
                        Payments.PurchasesWasRestored(pair.Key, response);
                });
        }

        private static Dictionary<string, object> Receipt(Product product, string receipt)
        {
            return new Dictionary<string, object>
            {
                {"receipt", receipt},
                {"item_id", product.ProductId},
                {"currency", "USD"},
                {"price", product.Price}
            };
        }
    }
}
