/*
 * Wraps product catalog loading, subscription lookup and the purchase flow around a platform layer
 * reached through DefaultSocial.GetInstance(). Products come from the /v2.1/payments/products
 * request, or from Storage when that fails. They sit in one static cache for 60 seconds, indexed
 * both by base product id and by platform product id, and callers can be held until the platform
 * reports product metadata. Every purchase entry point first goes through PreparePurchases, which
 * loads products, resolves the id and signs in as guest when needed. Subscriptions have their own
 * 30-minute cache and take their product ids from the product cache.
 */
using System;
using System.Collections.Generic;
using Elrolix.API.Auth;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using UnityEngine;
using Newtonsoft.Json;
using Elrolix.API;

namespace Elrolix
{
    public class Payments
    {
        /// <summary>
        /// Tells CompletePurchase's callback which kind of item was bought; None goes with early
        /// failures, and Product triggers no extra bookkeeping there.
        /// </summary>
        public enum CompletedPurchaseType
        {
            None,
            Product,
            Offer,
            OfferGroup,
            StoreItem
        }
        
        /// <summary>
        /// Seconds. The check uses &lt;=, so a cache made 60 seconds ago is still served, but at 61
        /// seconds GetProducts sends a new request.
        /// </summary>
        private const int PAYMENTS_CACHE_DURATION = 60;
        /// <summary>
        /// 1800 seconds, or 30 minutes. The check uses &gt;, so an entry exactly 1800 seconds old
        /// is still reused.
        /// </summary>
        private const int SUBSCRIPTIONS_CACHE_DURATION = 60 * 30;

        /// <summary>
        /// Holds the creation time and a one-shot gate. Callbacks queued before MetaLoaded run when
        /// it is called, and callbacks added afterwards run at once.
        /// </summary>
        private class CachedInfo
        {
            public DateTime Time;
            private bool _isMetaLoaded = false;
            private Action _onMetaLoaded;

            public void WaitForMetaToLoad(Action callback)
            {
                if (_isMetaLoaded)
                    callback?.Invoke();
                else
                    _onMetaLoaded += callback;
            }

            /// <summary>
            /// Clearing the delegate after invoking it keeps queued callbacks from running twice;
            /// any later waiter sees _isMetaLoaded and runs immediately.
            /// </summary>
            public void MetaLoaded()
            {
                _isMetaLoaded = true;
                _onMetaLoaded?.Invoke();
                _onMetaLoaded = null;
            }
        }

        /// <summary>
        /// Both dictionaries hold the same Product objects as OriginalResponse.Products, so a
        /// change to one product shows through all three.
        /// </summary>
        private class CachedProducts : CachedInfo
        {
            public ProductsResponseData OriginalResponse;
            public Dictionary<string, Product> FormattedProducts;
            public Dictionary<string, Product> FormattedProductsByPlatform;
        }
        
        private class CachedSubscriptions : CachedInfo
        {
            public Dictionary<string, SubscriptionInfo> FormattedSubscriptions;
            public Dictionary<string, SubscriptionInfo> FormattedSubscriptionsByPlatform;
        }

        /// <summary>
        /// Replaced whole rather than updated, so closures that captured an older instance keep
        /// waiting on that instance's metadata gate.
        /// </summary>
        private static CachedProducts cachedProducts;
        private static CachedSubscriptions cachedSubscriptions;
        /// <summary>
        /// Assigned from outside; PurchasesWasRestored invokes it, or logs a critical message when
        /// nothing is assigned.
        /// </summary>
        public static Action<PurchaseProductResponseData> onProductWasRestored;

        /// <summary>
        /// Returns true when a fresh product cache exists and the callback has been handled: at
        /// once, or deferred until metadata loads when waitForMeta is true. False tells the caller
        /// to load or build the cache itself. The instance is captured in a local, so a later cache
        /// replacement does not change which response the callback receives.
        /// </summary>
        private static bool NeedToCheckCachedMeta(Action<ProductsResponseData> doneCallback, bool waitForMeta = true)
        {
            if (cachedProducts != null && (DateTime.UtcNow - cachedProducts.Time).TotalSeconds <= PAYMENTS_CACHE_DURATION)
            {
                var cached = cachedProducts;
                if (waitForMeta)
                    cached.WaitForMetaToLoad(() => { doneCallback?.Invoke(cached.OriginalResponse); });
                else
                    doneCallback?.Invoke(cachedProducts.OriginalResponse);
                
                return true;
            }

            return false;
        }
              
        /// <summary>
        /// Drops only the product cache; cachedSubscriptions keeps its own timer. The next
        /// GetProducts call, or a lookup that triggers one, fetches again.
        /// </summary>
        public static void InvalidateCache()
        {
            cachedProducts = null;
        }

        /// <summary>
        /// Seeds the product cache from Storage without a network request, with no callback and no
        /// wait for metadata; nothing is cached when Storage has no products.
        /// </summary>
        internal static void CacheInitialProducts()
        {
            var responseData = ResponseData.GetSuccessResponse<ProductsResponseData>();
            responseData.Products = Storage.GetCachedProducts();
            if (responseData.Products == null) 
                return;

            responseData.Success = true;
            CacheInitialProductsPrivate(responseData, null, false);
        }

        /// <summary>
        /// Checks freshness again first. If another response filled a fresh cache in the meantime,
        /// this response is dropped and the callback receives the cached one. Otherwise the cache
        /// is built, the callback is run or queued, and the platform is asked to update product
        /// metadata, whose completion releases the queued callbacks.
        /// </summary>
        private static void CacheInitialProductsPrivate(ProductsResponseData responseData, Action<ProductsResponseData> doneCallback,
            bool waitForMeta)
        {
            if (NeedToCheckCachedMeta(doneCallback, waitForMeta))
                return;

            // Ids in the response must be unique: both builders use Dictionary.Add, which throws
            // on a repeated key before the cache is assigned.
            cachedProducts = new CachedProducts
            {
                Time = DateTime.UtcNow,
                OriginalResponse = responseData,
                FormattedProducts = CreateFormattedProducts(responseData.Products),
                FormattedProductsByPlatform = CreateFormattedByPlatformProducts(responseData.Products)
            };

            var cached = cachedProducts;
            if (waitForMeta)
                cached.WaitForMetaToLoad(() =>
                {
                    doneCallback?.Invoke(cached.OriginalResponse);
                });
            else
            {
                doneCallback?.Invoke(cachedProducts.OriginalResponse);
            }

            // The success flag is ignored, so waiters are released even when metadata fails.
            DefaultSocial.GetInstance().UpdateProducts(responseData.Products, (success) =>
            {
                cached.MetaLoaded();
            });
        }

        /// <summary>
        /// Served from cache when fresh; otherwise fetched from the server. A failed request counts
        /// as success if Storage has cached products, so callers see Success false only when both
        /// sources come up empty. Calls made before the first response each send their own request;
        /// the first response builds the cache and the others then receive it through the freshness
        /// check.
        /// </summary>
        public static void GetProducts(Action<ProductsResponseData> doneCallback, bool waitForMeta = true)
        {
            if (NeedToCheckCachedMeta(doneCallback, waitForMeta))
                return;

            ElrolixApi.CreateDefaultGetRequest<ProductsResponseData>("/v2.1/payments/products",
                responseData =>
                {
                    if (!responseData.Success)
                    {
                        responseData.Products = Storage.GetCachedProducts();
                        if (responseData.Products != null)
                            responseData.Success = true;
                    }
                    
                    if (responseData.Success)
                        CacheInitialProductsPrivate(responseData, doneCallback, waitForMeta);
                    else
                        doneCallback?.Invoke(responseData);
                });
        }

        /// <summary>
        /// force, a missing cache or an entry older than 1800 seconds each trigger a platform
        /// request. Both branches hand the callback the dictionary keyed by base product id, not
        /// the one keyed by platform id.
        /// </summary>
        public static void GetSubscriptions(bool force, Action<Dictionary<string, SubscriptionInfo>> doneCallback)
        {
            if (force || cachedSubscriptions == null || (DateTime.UtcNow - cachedSubscriptions.Time).TotalSeconds > SUBSCRIPTIONS_CACHE_DURATION)
            {
                // Building the dictionaries looks up each subscription in the product cache, so
                // products should be loaded before this request returns.
                DefaultSocial.GetInstance().GetSubscriptions(subscriptionInfos =>
                {
                    cachedSubscriptions = new CachedSubscriptions
                    {
                        Time = DateTime.UtcNow,
                        FormattedSubscriptions = CreateFormattedSubscriptions(subscriptionInfos),
                        FormattedSubscriptionsByPlatform = CreateFormattedByPlatformSubscriptions(subscriptionInfos),
                    };
                    
                    doneCallback?.Invoke(cachedSubscriptions.FormattedSubscriptions);
                });
            }
            else
                doneCallback?.Invoke(cachedSubscriptions.FormattedSubscriptions);
        }
        /// <summary>
        /// The filter enum is sent as its integer value; a member with value 2 gives ?status=2. The
        /// result is not cached.
        /// </summary>
        public static void GetPurchases(Constants.PurchaseStatusFilter status, Action<PurchasesResponseData> doneCallback)
        {
            ElrolixApi.CreateDefaultGetRequest("/v2.1/payments/purchases?status=" + (int)status, doneCallback);
        }

        /// <summary>
        /// Waits for products, and for their metadata since waitForMeta defaults to true, then uses
        /// the synchronous overload to read the cache just filled. The callback gets null after a
        /// critical log when loading fails or the id is unknown.
        /// </summary>
        public static void GetProductByPlatformId(string productPlatformId, Action<Product> callback)
        {
            GetProducts(productsResponse =>
            {
                if (!productsResponse.Success)
                {
                    IxvotraLogger.Critical("Failed to load products " + productsResponse.Error.Message);
                    callback.Invoke(null);
                    return;
                }

                var productInfo = GetProductByPlatformId(productPlatformId);
                if (productInfo == null)
                {
                    IxvotraLogger.Critical("Failed to find product " + productPlatformId + " vs " + cachedProducts?.FormattedProductsByPlatform.Count);
                    callback.Invoke(null);
                    return;
                }
                
                callback.Invoke(productInfo);
            });
        }
        
        /// <summary>
        /// Same flow as the platform-id lookup, keyed by base product id instead.
        /// </summary>
        public static void GetProductById(string productId, Action<Product> callback)
        {
            GetProducts(productsResponse =>
            {
                if (!productsResponse.Success)
                {
                    IxvotraLogger.Critical("Failed to load products " + productsResponse.Error.Message);
                    callback.Invoke(null);
                    return;
                }

                var productInfo = GetProductById(productId);
                if (productInfo == null)
                {
                    IxvotraLogger.Critical("Failed to find product " + productId + " vs " + cachedProducts?.FormattedProducts.Count);
                    callback.Invoke(null);
                    return;
                }
                
                callback.Invoke(productInfo);
            });
        }

        /// <summary>
        /// Fills in the product fields on the platform's response before handing it to
        /// onProductWasRestored.
        /// </summary>
        public static void PurchasesWasRestored(Product product, PurchaseProductResponseData responseData)
        {
            responseData.ProductId = product.ProductId;
            responseData.Product = product;
            
            if (onProductWasRestored != null)
                onProductWasRestored.Invoke(responseData);
            else
                IxvotraLogger.Critical("onProductWasRestored wasn't implemented, but the purchase was attempted to be restored: " + product.ProductId);
        }
        
        /// <summary>
        /// Does nothing when no restore action is assigned to DefaultSocial.RestorePurchases.
        /// </summary>
        public static void RestorePurchases()
        {
            DefaultSocial.RestorePurchases?.Invoke();
        }

        public static void SetStoreConfig(IStoreConfig config)
        {
            DefaultSocial.GetInstance().SetStoreConfig(config);
        }

        /// <summary>
        /// Only the first item's id is resolved and recorded, even when data.Items holds more. A
        /// null order or an empty item list is answered at once with Errors.NoPurchaseItem and type
        /// None.
        /// </summary>
        public static void CompletePurchase(API.Payments.Purchase data, Action<PurchaseProductResponseData, CompletedPurchaseType, OfferInfo, OfferGroupInfo, StoreItem> doneCallback)
        {
            if (data == null || data.Items == null || data.Items.Count == 0)
            {
                var responseData2 = new PurchaseProductResponseData{Success = false, Error = new Error(){Message = "no item", Code = Errors.NoPurchaseItem} };
                doneCallback?.Invoke(responseData2, CompletedPurchaseType.None, null, null, null);
                return;
            }
            
            // The first lambda only reports preparation failures; on success the flow continues in
            // the second lambda with the resolved product.
            PreparePurchases(data.Items[0], responseData =>
            {
                if (!responseData.Success)
                {
                    var responseData2 = new PurchaseProductResponseData{Success = responseData.Success, Error = responseData.Error};
                    doneCallback?.Invoke(responseData2, CompletedPurchaseType.None, null, null, null);
                }
            }, productInfo =>
            {
                DefaultSocial.GetInstance().CompleteUnknownPurchase(productInfo, data, (responseData, type, offer, offerGroup, storeItem) =>
                {
                    if (responseData.Success)
                    {
                        // The price comes from the server's USD price and the receipt is a fresh
                        // Guid, so each completion records a distinct receipt string.
                        var paymentInfo = new PaymentInfo{Currency = "USD", Price = responseData.Data.PriceUSD, ProductId = data.Items[0], OrderId = data.OrderId, Receipt = Guid.NewGuid().ToString()};
                        // Offer and OfferGroup purchases are saved and confirmed, StoreItem
                        // purchases are only saved, and Product or None add nothing here. The
                        // calls are skipped while no user data is loaded.
                        switch (type)
                        {
                            case CompletedPurchaseType.Offer:
                                IxvotraProfileManager.UserData?.SmartManager.PaymentsManager.SavePurchase(offer.GameOffer, responseData, paymentInfo, null, offer.Reward);
                                IxvotraProfileManager.UserData?.SmartManager.PaymentsManager.OfferWasPurchasedConfirmed(offer, paymentInfo, responseData.Data, true);
                                break;
                            case CompletedPurchaseType.OfferGroup:
                                IxvotraProfileManager.UserData?.SmartManager.PaymentsManager.SavePurchase(storeItem, responseData, paymentInfo, null, storeItem.Reward);
                                IxvotraProfileManager.UserData?.SmartManager.PaymentsManager.OfferWasPurchasedConfirmed(offerGroup, storeItem, paymentInfo, responseData.Data, true);
                                break;
                            case CompletedPurchaseType.StoreItem:
                                IxvotraProfileManager.UserData?.SmartManager.PaymentsManager.SavePurchaseStoreItem(storeItem, responseData, paymentInfo, null, storeItem);
                                break;
                        }
                    }
                    
                    // Reached for failed responses too, passing on whatever type and items the
                    // platform returned.
                    doneCallback.Invoke(responseData, type, offer, offerGroup, storeItem);
                });
            });
        }

        /// <summary>
        /// First stage of every purchase: makes sure products are loaded, resolves productId by
        /// base id and makes sure a user is signed in. Failures go to doneCallback as a
        /// PurchaseProductResponseData and stop the flow, so onContinue only ever gets a non-null
        /// product.
        /// </summary>
        private static void PreparePurchases(string productId, Action<PurchaseProductResponseData> doneCallback,
            Action<Product> onContinue)
        {
            GetProducts(productsResponse =>
            {
                if (!productsResponse.Success)
                {
                    SendError(productsResponse, doneCallback, productId);
                    return;
                }

                var productInfo = GetProductById(productId);
                if (productInfo == null)
                {
                    SendNoSuchProductError(productId, doneCallback);
                    return;
                }
                
                // When no user is authorized, a guest sign-in runs first and onContinue follows
                // once it responds, without looking at that response.
                if(Auth.IsAuthorized())
                    onContinue?.Invoke(productInfo);
                else
                    Auth.AsGuest(resp => { onContinue?.Invoke(productInfo); });
            });
        }

        /// <summary>
        /// The three internal overloads and the public one differ only in what PrePurchaseProduct
        /// is told about the offer, offer group or store item; all of them then share
        /// ContinuePurchase.
        /// </summary>
        internal static void PurchaseProduct(OfferInfo offerInfo, string productId,
            Action<PurchaseProductResponseData> doneCallback)
        {
            PreparePurchases(productId, doneCallback, (productInfo) =>
            {
                DefaultSocial.GetInstance().PrePurchaseProduct(productInfo, offerInfo);
                ContinuePurchase(productId, doneCallback, productInfo);
            });
        }
        
        internal static void PurchaseProduct(OfferGroupInfo offerInfo, StoreItem storeItem, string productId, Action<PurchaseProductResponseData> doneCallback)
        {
            PreparePurchases(productId, doneCallback, (productInfo) =>
            {
                DefaultSocial.GetInstance().PrePurchaseProduct(productInfo, offerInfo, storeItem);
                ContinuePurchase(productId, doneCallback, productInfo);
            });
        }

        internal static void PurchaseProduct(StoreItem storeItem, string productId, Action<PurchaseProductResponseData> doneCallback)
        {
            PreparePurchases(productId, doneCallback, (productInfo) =>
            {
                DefaultSocial.GetInstance().PrePurchaseProduct(productInfo, storeItem);
                ContinuePurchase(productId, doneCallback, productInfo);
            });
        }

        /// <summary>
        /// Runs the platform purchase and stamps the base id and product onto the result. On
        /// success it raises the raw purchase event before the caller's callback runs.
        /// </summary>
        private static void ContinuePurchase(string productId, Action<PurchaseProductResponseData> doneCallback,
            Product productInfo)
        {
            DefaultSocial.GetInstance().PurchaseProduct(productInfo, purchaseData =>
            {
                purchaseData.ProductId = productId;
                purchaseData.Product = productInfo;

                // With metadata present, the localized price and ISO currency code are used;
                // otherwise the catalog Price is reported with currency raw.
                if (purchaseData.Success)
                    InternalEvents.SmartObjects.InvokeNewPurchaseRaw(new PaymentInfo
                    {
                        Currency = productInfo.Meta?.IsoCurrencyCode ?? "raw",
                        Price = productInfo.Meta != null? (float) productInfo.Meta.LocalizedPrice : productInfo.Price,
                        ProductId = productId,
                        
                    }, purchaseData.Data);
                
                doneCallback?.Invoke(purchaseData);
            });
        }

        public static void PurchaseProduct(string productId, Action<PurchaseProductResponseData> doneCallback)
        {
            PreparePurchases(productId, doneCallback, (productInfo) =>
            {
                DefaultSocial.GetInstance().PrePurchaseProduct(productInfo);
                ContinuePurchase(productId, doneCallback, productInfo);
            });
        }

        /// <summary>
        /// Signs in as guest first when needed, then passes the payment and platform on to the
        /// platform layer's BypassPurchase.
        /// </summary>
        internal static void BypassPurchase(PaymentInfo paymentInfo, Constants.Platform paymentPlatform,
            Action<PurchaseProductResponseData> doneCallback)
        {
            if (Auth.IsAuthorized())
                DefaultSocial.GetInstance().BypassPurchase(paymentInfo, paymentPlatform, doneCallback);
            else
                Auth.AsGuest(resp => { DefaultSocial.GetInstance().BypassPurchase(paymentInfo, paymentPlatform, doneCallback); });
        }

        public static void ValidatePurchase(PaymentInfo paymentInfo, Action<PurchaseProductResponseData> doneCallback)
        {
            if (Auth.IsAuthorized())
                ValidatePurchaseInternal(paymentInfo, doneCallback);
            else
                Auth.AsGuest(resp => { ValidatePurchaseInternal(paymentInfo, doneCallback); });
        }
        
        /// <summary>
        /// In the Unity editor the platform is not asked. A success response is built from the
        /// cached product, with PurchasedOnClient set and the server time as purchase time, and the
        /// raw purchase event is raised here. Outside the editor, the platform's ValidatePurchase
        /// answers.
        /// </summary>
        private static void ValidatePurchaseInternal(PaymentInfo paymentInfo, Action<PurchaseProductResponseData> doneCallback)
        {
            var api = DefaultSocial.GetInstance();

            if (Application.isEditor)
            {
                GetProductById(paymentInfo.ProductId, productInfo =>
                {
                    var responseData = ResponseData.GetSuccessResponse<PurchaseProductResponseData>();
                    responseData.Product = productInfo;
                    responseData.ProductId = productInfo.ProductId;
                    responseData.PurchasedOnClient = true;
                    // PriceElrolix takes the catalog price and PriceUSD the price from
                    // paymentInfo, so the two values can differ.
                    responseData.Data = new PurchaseData()
                    {
                        BaseProductId = paymentInfo.ProductId,
                        Id = productInfo.PlatformProductId,
                        PriceElrolix = productInfo.Price,
                        PriceUSD = paymentInfo.Price,
                        Time = (int) IxvotraTime.GetServerTime()
                    };
                    InternalEvents.SmartObjects.InvokeNewPurchaseRaw(paymentInfo, responseData.Data);
                    doneCallback?.Invoke(responseData);
                });
            }
            else
                api.ValidatePurchase(paymentInfo, doneCallback);
        }
        
        /// <summary>
        /// Copies the success flag and error from any response type into a purchase response, so
        /// purchase callbacks always receive one type.
        /// </summary>
        private static void SendError(ResponseData responseData, Action<PurchaseProductResponseData> doneCallback,
            string productId = null)
        {
            var purchaseProductResponse = new PurchaseProductResponseData
            {
                Success = responseData.Success,
                Error = responseData.Error,
                ProductId = productId
            };

            doneCallback?.Invoke(purchaseProductResponse);
        }
        
        private static void SendNoSuchProductError(string productId, Action<PurchaseProductResponseData> doneCallback)
        {
            var purchaseProductResponse = ResponseData.GetErrorResponse<PurchaseProductResponseData>(Errors.NoSuchProduct,
                "No such product with Id: " + productId);
            
            purchaseProductResponse.ProductId = productId;
            
            doneCallback?.Invoke(purchaseProductResponse);
        }

        /// <summary>
        /// Synchronous lookup. With no cache it starts a background GetProducts and returns null
        /// this time, so a later call can succeed. With a cache, even a stale one, it returns the
        /// matching product or null.
        /// </summary>
        public static Product GetProductById(string baseId)
        {
            if (cachedProducts == null)
            {
                GetProducts(null);
                return null;
            }
            
            return cachedProducts.FormattedProducts.TryGetValue(baseId, out var responseProduct) ? responseProduct : null;
        }
        
        /// <summary>
        /// Same behaviour as GetProductById, keyed by platform product id.
        /// </summary>
        public static Product GetProductByPlatformId(string baseId)
        {
            if (cachedProducts == null)
            {
                GetProducts(null);
                return null;
            }
            
            return cachedProducts.FormattedProductsByPlatform.TryGetValue(baseId, out var responseProduct) ? responseProduct : null;
        }

        private static Dictionary<string, Product> CreateFormattedProducts(Product[] products)
        {
            Dictionary<string, Product> productsDict = new Dictionary<string, Product>();
            foreach (var storageProduct in products)
            {
                productsDict.Add(storageProduct.ProductId, storageProduct);
            }

            return productsDict;
        }

        /// <summary>
        /// Finds each subscription's product by platform id in the product cache and writes that
        /// base ProductId onto the subscription object itself. The result is keyed by that base id.
        /// </summary>
        private static Dictionary<string, SubscriptionInfo> CreateFormattedSubscriptions(List<SubscriptionInfo> subscriptions)
        {
            Dictionary<string, SubscriptionInfo> productsDict = new Dictionary<string, SubscriptionInfo>();
            foreach (var subscriptionInfo in subscriptions)
            {
                var product = GetProductByPlatformId(subscriptionInfo.PlatformProductId);
                subscriptionInfo.ProductId = product.ProductId;
                productsDict.Add(subscriptionInfo.ProductId, subscriptionInfo);
            }

            return productsDict;
        }
        
        /// <summary>
        /// Same mapping keyed by platform id; both builders write the same ProductId, so running
        /// them one after the other gives the same objects.
        /// </summary>
        private static Dictionary<string, SubscriptionInfo> CreateFormattedByPlatformSubscriptions(List<SubscriptionInfo> subscriptions)
        {
            Dictionary<string, SubscriptionInfo> productsDict = new Dictionary<string, SubscriptionInfo>();
            foreach (var subscriptionInfo in subscriptions)
            {
                var product = GetProductByPlatformId(subscriptionInfo.PlatformProductId);
                subscriptionInfo.ProductId = product.ProductId;
                productsDict.Add(subscriptionInfo.PlatformProductId, subscriptionInfo);
            }

            return productsDict;
        }
        
        /// <summary>
        /// Platform ids must be unique, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private static Dictionary<string, Product> CreateFormattedByPlatformProducts(Product[] products)
        {
            Dictionary<string, Product> productsDict = new Dictionary<string, Product>();
            foreach (var storageProduct in products)
            {
                productsDict.Add(storageProduct.PlatformProductId, storageProduct);
            }

            return productsDict;
        }
    }
}
