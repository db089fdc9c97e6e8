/*
 * Front for platform payments and auth. A static factory picks a platform object from the app
 * config, and the instance methods forward payment operations to static delegates registered from
 * outside this class. When a delegate is missing, the fallback varies: nothing, an Unknown error
 * response, an empty list, false, or a direct request to the backend's payments endpoints.
 * Instantiate must run first, since GetInstance and Config read static fields it sets. Validate,
 * restore and bypass calls always go to the backend, and they copy the request's receipt onto the
 * response before calling back.
 */
#region

using System;
using System.Collections.Generic;
using Elrolix;
using Elrolix.API.Auth;
using Elrolix.API.Mail;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using UnityEngine;
#endregion

namespace Elrolix.API
{
    public class DefaultSocial
    {

        /// <summary>
        /// Assigned only by Instantiate, so GetInstance returns null until then.
        /// </summary>
        private static DefaultSocial _instance;
        /// <summary>
        /// Static, so every instance, including the subclasses built by the factory, reads the same
        /// config through Config.
        /// </summary>
        private static BaseAppConfig _config;
        
        /// <summary>
        /// Hooks registered from outside this class. The wrappers below check them for null before
        /// invoking, so an unset hook selects that wrapper's fallback.
        /// </summary>
        public static Action<Product, Action<PurchaseProductResponseData>> ActionPurchaseProduct;
        public static Action<Product> ActionPrePurchaseProduct;
        public static Action<Product, OfferInfo> ActionPrePurchaseOffer;
        public static Action<Product, OfferGroupInfo, StoreItem> ActionPrePurchaseOfferGroup;
        public static Action<Product, StoreItem> ActionPrePurchaseStoreItem;
        public static Action<Product[], Action<bool>> UpdateProductsInfo;
        public static Action<Action<List<SubscriptionInfo>>> GetSubscriptionsInfo;
        public static Action RestorePurchases;
        
        public static Action<IStoreConfig> ActionSetStoreConfig;
        /// <summary>
        /// Factory override used for the Erolabs and Nutaku platforms; if it is unset, those
        /// platforms get a plain DefaultSocial.
        /// </summary>
        public static Func<Constants.Platform, DefaultSocial> ActionCreateNetwork;
        
        public static Action<string, Action<CompletePurchaseResponseData>> ActionCompletePurchase;
        public static Action<Product, API.Payments.Purchase, Action<PurchaseProductResponseData, Elrolix.Payments.CompletedPurchaseType, OfferInfo, OfferGroupInfo, StoreItem>> ActionCompleteUnknownPurchase;

        public static Action<string, Action<PurchaseProductResponseData>> ActionClaimPurchase;
        
        
        /// <summary>
        /// Must precede GetInstance and any use of Config. A second call replaces both the config
        /// and the instance.
        /// </summary>
        public static void Instantiate(BaseAppConfig config)
        {
            _config = config;
            _instance = CreateSocialPlatform(config.Platform);
        }

        public static DefaultSocial GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Erolabs and all five Nutaku platforms go through ActionCreateNetwork, while iOS and
        /// Google Play are built directly and any other value gets the base class. For example,
        /// NutakuAndroid with no factory registered yields a DefaultSocial.
        /// </summary>
        private static DefaultSocial CreateSocialPlatform(Constants.Platform platform)
        {
            switch (platform)
            {
                case Constants.Platform.Erolabs:
                    return ActionCreateNetwork != null ? ActionCreateNetwork.Invoke(platform) : new DefaultSocial();
                case Constants.Platform.NutakuPCBrowser:
                case Constants.Platform.NutakuSPBrowser:
                case Constants.Platform.NutakuAndroid:
                case Constants.Platform.NutakuClientGames:
                case Constants.Platform.NutakuIOS:
                    return ActionCreateNetwork != null ? ActionCreateNetwork.Invoke(platform) : new DefaultSocial();
                case Constants.Platform.IosAppStore:
                    // The subclass constructors also store themselves as IOSInstance or
                    // AndroidInstance, so the factory's object and the static accessor match until
                    // another one is built.
                    return new IOSAppStore();
                case Constants.Platform.AndroidGooglePlay:
                    return new AndroidGooglePlay();
                default:
                    return new DefaultSocial();
            }
        }

        protected BaseAppConfig Config
        {
            get { return _config; }
        }
        
        public DefaultSocial() { }
        
        /// <summary>
        /// No-op when no store-config handler is registered.
        /// </summary>
        public void SetStoreConfig(IStoreConfig config)
        {
            ActionSetStoreConfig?.Invoke(config);
        }

        /// <summary>
        /// Without a registered handler, doneCallback gets an Unknown error response.
        /// </summary>
        internal void CompleteUnknownPurchase(Product product, API.Payments.Purchase data,
            Action<PurchaseProductResponseData, Elrolix.Payments.CompletedPurchaseType, OfferInfo, OfferGroupInfo, StoreItem>
                doneCallback)
        {
            // The fallback reports CompletedPurchaseType.None and a null offer, offer group and
            // store item alongside the error response.
            if(ActionCompleteUnknownPurchase != null)
                ActionCompleteUnknownPurchase.Invoke(product, data, doneCallback);
            else
                SendError<PurchaseProductResponseData>("completeUnknownPurchase", response => doneCallback.Invoke(response, Elrolix.Payments.CompletedPurchaseType.None, null, null, null));
        }

        /// <summary>
        /// The four PrePurchaseProduct overloads each feed a different hook, chosen by whether the
        /// caller has an offer, an offer group with a store item, or a store item alone. Any unset
        /// hook makes the call a no-op.
        /// </summary>
        internal void PrePurchaseProduct(Product product, OfferInfo offerInfo)
        {
            ActionPrePurchaseOffer?.Invoke(product, offerInfo);
        }

        internal void PrePurchaseProduct(Product product)
        {
            ActionPrePurchaseProduct?.Invoke(product);
        }

        internal void PrePurchaseProduct(Product product, OfferGroupInfo offerInfo, StoreItem storeItem)
        {
            ActionPrePurchaseOfferGroup?.Invoke(product, offerInfo, storeItem);
        }

        internal void PrePurchaseProduct(Product product, StoreItem storeItem)
        {
            ActionPrePurchaseStoreItem?.Invoke(product, storeItem);
        }

        public void PurchaseProduct(Product product, Action<PurchaseProductResponseData> doneCallback)
        {
            // The fallback goes through SendError, which logs a critical message and returns an
            // Errors.Unknown response.
            if (ActionPurchaseProduct != null)
                ActionPurchaseProduct.Invoke(product, doneCallback);
            else
                SendError("purchaseProduct", doneCallback);
        }

        public void GetSubscriptions(Action<List<SubscriptionInfo>> doneCallback)
        {
            if (GetSubscriptionsInfo != null)
                GetSubscriptionsInfo.Invoke(doneCallback);
            else
            {
                // Without a handler the caller still gets a callback, with an empty list, after a
                // critical log.
                IxvotraLogger.Critical("Payments were not added. Please import Elrolix.Payments plugin from Tools->Elrolix window", true);
                doneCallback.Invoke(new List<SubscriptionInfo>());
            }
        }

        /// <summary>
        /// OnAuth and GetToken let subclasses hand an auth result to ElrolixApi and read its
        /// current access token.
        /// </summary>
        protected void OnAuth(string res, Action<AuthResponseData> doneCallback, bool ignoreLock)
        {
            ElrolixApi.OnSuccessAuth(res, doneCallback, ignoreLock);
        }

        protected string GetToken()
        {
            return ElrolixApi.GetAccessToken();
        }

        public void UpdateProducts(Product[] product, Action<bool> doneCallback)
        {
            if (UpdateProductsInfo != null)
                UpdateProductsInfo.Invoke(product, doneCallback);
            else
            {
                // Calls back with false after only a warning, unlike the critical log on the
                // subscription path.
                IxvotraLogger.Warning("Payments were not added. Please import Elrolix.Payments plugin from Tools->Elrolix window if you need real product info from store (e.g. price, currency, etc)");
                doneCallback.Invoke(false);
            }
        }

        public void CompletePurchase(string orderId, Action<CompletePurchaseResponseData> doneCallback)
        {
            if (ActionCompletePurchase != null)
                ActionCompletePurchase.Invoke(orderId, doneCallback);
            else
            {
                // The fallback completes the order on the backend, sending the order ID as
                // un_order_id.
                var body = new Dictionary<string, object> {{"un_order_id", orderId}};
                ElrolixApi.CreateDefaultRequest("/v2/payments/all/complete", body, doneCallback);
            }
        }

        public void ClaimPurchase(string orderId, Action<PurchaseProductResponseData> doneCallback)
        {
            if (ActionClaimPurchase != null)
                ActionClaimPurchase.Invoke(orderId, doneCallback);
            else
            {
                // Same un_order_id body as CompletePurchase, but sent to the claim endpoint.
                var body = new Dictionary<string, object> {{"un_order_id", orderId}};
                ElrolixApi.CreateDefaultRequest("/v2/payments/all/claim", body, doneCallback);
            }
        }

        public void ValidatePurchase(Dictionary<string, object> data, Action<PurchaseProductResponseData> doneCallback)
        {
            ElrolixApi.CreateDefaultRequest("/v2.3/payments/all/validate", data,
                (PurchaseProductResponseData res) =>
                {
                    // The receipt comes from the request dictionary, not from the server reply. An
                    // absent key leaves Receipt unchanged, and a null value sets it to null.
                    if(data.TryGetValue("receipt", out var receipt))
                        res.Receipt = receipt?.ToString();
                    doneCallback(res);
                }
            );
        }
        
        public void RestorePurchase(Dictionary<string, object> data, Action<PurchaseProductResponseData> doneCallback)
        {
            // Same receipt copy as ValidatePurchase(Dictionary), but on the unity restore
            // endpoint.
            ElrolixApi.CreateDefaultRequest("/v2.3/payments/unity/restore", data,
                (PurchaseProductResponseData res) =>
                {
                    if(data.TryGetValue("receipt", out var receipt))
                        res.Receipt = receipt?.ToString();
                    doneCallback(res);
                }
            );
        }
        
        internal void BypassPurchase(PaymentInfo paymentInfo, Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> doneCallback)
        {
            // Meta repeats price and currency from paymentInfo and adds app, device and engine
            // details.
            var purchaseMeta = PurchaseMeta.GetPurchaseMeta(paymentInfo);
            // Unlike the PaymentInfo validate call, this body carries order_id and the payment
            // platform.
            var data = new Dictionary<string, object>
            {
                { "receipt", paymentInfo.Receipt },
                { "item_id", paymentInfo.ProductId },
                { "currency", paymentInfo.Currency },
                { "order_id", paymentInfo.OrderId },
                { "price", paymentInfo.Price },
                { "payment_platform", paymentPlatform },
                { "meta", purchaseMeta }
            };
            
            ElrolixApi.CreateDefaultRequest("/v2.3/payments/all/bypass", data,
                (PurchaseProductResponseData resp) =>
                {
                    // The key is always present here because data was built with it, so Receipt
                    // ends up equal to paymentInfo.Receipt.
                    if(data.TryGetValue("receipt", out var receipt))
                        resp.Receipt = receipt?.ToString();

                    // The new-purchase event fires only on success and before doneCallback;
                    // doneCallback itself may be null.
                    if (resp.Success)
                    {
                        InternalEvents.SmartObjects.InvokeNewPurchaseRaw(paymentInfo, resp.Data);
                    }
                    doneCallback?.Invoke(resp);
                }
            );
        }
        
        public void ValidatePurchase(PaymentInfo paymentInfo, Action<PurchaseProductResponseData> doneCallback)
        {
            // Validate
            var purchaseMeta = PurchaseMeta.GetPurchaseMeta(paymentInfo);
            // Posts to the unity validate endpoint rather than the all endpoint, and sends no
            // order_id or payment platform.
            var data = new Dictionary<string, object>
            {
                { "receipt", paymentInfo.Receipt },
                { "item_id", paymentInfo.ProductId },
                { "currency", paymentInfo.Currency },
                { "price", paymentInfo.Price },
                { "meta", purchaseMeta }
            };
            
            ElrolixApi.CreateDefaultRequest("/v2.3/payments/unity/validate", data,
                (PurchaseProductResponseData resp) =>
                {
                    if(data.TryGetValue("receipt", out var receipt))
                        resp.Receipt = receipt?.ToString();

                    // Same order as BypassPurchase: the event fires only on success, then the
                    // callback runs.
                    if (resp.Success)
                    {
                        InternalEvents.SmartObjects.InvokeNewPurchaseRaw(paymentInfo, resp.Data);
                    }
                    doneCallback?.Invoke(resp);
                }
            );
        }

        protected void GetPurchases(Constants.PurchaseStatusFilter status, Action<PurchasesResponseData> callback)
        {
            // A null callback skips the request entirely.
            if (callback == null)
                return;
            
            Elrolix.Payments.GetPurchases(status, pendingResponse =>
            {
                // A failure is rewrapped through ResponseData.GetErrorResponse, so the caller gets
                // a new error response built from the failed one.
                if (pendingResponse.Success)
                    callback(pendingResponse);
                else
                    callback(ResponseData.GetErrorResponse<PurchasesResponseData>(pendingResponse));
            });
        }

        private void SendError<T>(string methodName, Action<T> callback) where T : ResponseData, new()
        {
            // The message names the operation and is used for both the log and the response. For
            // example, purchaseProduct yields "purchaseProduct isn't implemented for this
            // platform".
            string errorMsg = $"{methodName} isn't implemented for this platform";
            IxvotraLogger.Critical(errorMsg, true);
            callback?.Invoke(ResponseData.GetErrorResponse<T>(Errors.Unknown, errorMsg));
        }

        /// <summary>
        /// Protected pass-throughs that let subclasses reach ElrolixApi's request helpers.
        /// </summary>
        protected void CreateDefaultRequest<T>(string url, Dictionary<string, object> body, Action<T> doneCallback) where T : ResponseData, new()
        {
            ElrolixApi.CreateDefaultRequest<T>(url, body, doneCallback);
        }

        /// <summary>
        /// Auth requests are always typed as AuthResponseData, and ignoreLock defaults to false and
        /// is forwarded unchanged.
        /// </summary>
        protected void CreateAuthRequest(string url, Dictionary<string, object> body, Action<AuthResponseData> doneCallback, bool ignoreLock = false)
        {
            ElrolixApi.CreateAuthRequest<AuthResponseData>(url, body, doneCallback, ignoreLock);
        }
        
    }
}
