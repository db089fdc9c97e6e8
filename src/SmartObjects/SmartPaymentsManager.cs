using System;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Purchase = Elrolix.Data.SmartObjects.Purchase;

namespace Elrolix.SmartObjects
{
    /// <summary>
    /// Per-user purchase pipeline for offers, offer groups and store items. A price paid in a store
    /// goes through the Payments facade; any other price (soft, ads, free) is settled here at once.
    /// Every purchase is recorded in the profile's payments and reported through the events below
    /// and InternalEvents.SmartObjects.
    /// </summary>
    internal class SmartPaymentsManager
    {
        private const string NOT_ENOUGH_ITEMS = "Not enough items to pay the price";
        private const string NOT_ENOUGH_ADS = "Not enough ads watched to pay the price";
        private const string CANT_PURCHASE_AGAIN = "This item of the offer group can't be purchased now";
        private const string STORE_PRICE = "The price is paid in the store";

        /// <summary>
        /// Set from AppConfig.AutoManageItems. When true the inventory pays soft prices and takes
        /// the rewards; when false the game does both and purchases are only recorded.
        /// </summary>
        public static bool AutoManageItems;

        public event Action<UserData, PurchaseBase> NewAnyPurchaseEvent;
        public event Action<UserData, Purchase, PaymentInfo, PurchaseData> NewPurchaseEvent;
        public event Action<UserData, OfferInfo, PaymentInfo, PurchaseData, bool> OfferPurchasedEvent;

        private readonly UserData _userData;
        private readonly Func<string, bool, bool> _deactivateOffer;
        private readonly Func<string, bool, bool> _deactivateOfferGroup;

        public SmartPaymentsManager(UserData userData, Func<string, bool, bool> deactivateOffer,
            Func<string, bool, bool> deactivateOfferGroup)
        {
            _userData = userData;
            _deactivateOffer = deactivateOffer;
            _deactivateOfferGroup = deactivateOfferGroup;
        }

        #region Offers

        public void PurchaseOffer(OfferInfo offerInfo, Action<PurchaseProductResponseData> callback)
        {
            if (!IsStorePrice(offerInfo.GameOffer.StoreItem.Price))
            {
                Respond(PurchaseOfferSoft(offerInfo), callback);
                return;
            }

            Elrolix.Payments.PurchaseProduct(offerInfo, offerInfo.ProductId,
                response => OfferPaid(offerInfo, response, null, callback));
        }

        /// <summary>
        /// The game bought the offer in the store itself; the receipt is validated first.
        /// </summary>
        public void OfferWasPurchased(OfferInfo offerInfo, PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.ValidatePurchase(paymentInfo,
                response => OfferPaid(offerInfo, response, paymentInfo, callback));
        }

        /// <summary>
        /// The purchase was validated elsewhere; the backend records it without a store check.
        /// </summary>
        public void OfferWasPurchasedAndValidated(OfferInfo offerInfo, PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.BypassPurchase(paymentInfo, paymentPlatform,
                response => OfferPaid(offerInfo, response, paymentInfo, callback));
        }

        public bool OfferWasPurchasedSoft(OfferInfo offerInfo)
        {
            return PurchaseOfferSoft(offerInfo) == null;
        }

        /// <summary>
        /// Counts the purchase on the offer and reports it; the offer is deactivated once its limit
        /// is reached. A null paymentInfo marks a purchase that was not paid in a store.
        /// </summary>
        public void OfferWasPurchasedConfirmed(OfferInfo offerInfo, PaymentInfo paymentInfo, PurchaseData purchaseData, bool validated)
        {
            offerInfo.OfferWasPurchase();
            OfferPurchasedEvent?.Invoke(_userData, offerInfo, paymentInfo, purchaseData, validated);
            InternalEvents.SmartObjects.InvokeOfferPurchased(offerInfo, paymentInfo, purchaseData, validated);

            if (!offerInfo.CanPurchaseAgain)
                _deactivateOffer(offerInfo.InstanceId, true);
        }

        private string PurchaseOfferSoft(OfferInfo offerInfo)
        {
            var storeItem = offerInfo.GameOffer.StoreItem;
            var error = PayLocally(storeItem);
            if (error != null)
            {
                InternalEvents.SmartObjects.InvokeOfferFailedToPurchase(offerInfo, error);
                return error;
            }

            SaveSoftPurchase(offerInfo.GameOffer, storeItem.Price, offerInfo.AttachmentsRaw, offerInfo.Reward);
            OfferWasPurchasedConfirmed(offerInfo, null, null, true);
            return null;
        }

        private void OfferPaid(OfferInfo offerInfo, PurchaseProductResponseData response, PaymentInfo paymentInfo,
            Action<PurchaseProductResponseData> callback)
        {
            if (response.Success)
            {
                paymentInfo ??= CreatePaymentInfo(response);
                SavePurchase(offerInfo.GameOffer, response, paymentInfo, offerInfo.AttachmentsRaw, offerInfo.Reward);
                OfferWasPurchasedConfirmed(offerInfo, paymentInfo, response.Data, true);
            }
            else
                InternalEvents.SmartObjects.InvokeOfferFailedToPurchase(offerInfo, response.Error?.Message);

            callback?.Invoke(response);
        }

        #endregion

        #region Offer groups

        public void PurchaseOffer(OfferGroupInfo offerInfo, StoreItem storeItem, Action<PurchaseProductResponseData> callback)
        {
            if (!IsStorePrice(storeItem.Price))
            {
                Respond(PurchaseOfferSoft(offerInfo, storeItem), callback);
                return;
            }

            if (!offerInfo.CanPurchase(storeItem))
            {
                InternalEvents.SmartObjects.InvokeOfferGroupFailedToPurchase(offerInfo, storeItem, CANT_PURCHASE_AGAIN);
                Respond(CANT_PURCHASE_AGAIN, callback);
                return;
            }

            Elrolix.Payments.PurchaseProduct(offerInfo, storeItem, storeItem.Price.Product.ProductId,
                response => OfferPaid(offerInfo, storeItem, response, null, callback));
        }

        public void OfferWasPurchased(OfferGroupInfo offerInfo, StoreItem storeItem, PaymentInfo paymentInfo,
            Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.ValidatePurchase(paymentInfo,
                response => OfferPaid(offerInfo, storeItem, response, paymentInfo, callback));
        }

        public void OfferWasPurchasedAndValidated(OfferGroupInfo offerInfo, StoreItem storeItem, PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.BypassPurchase(paymentInfo, paymentPlatform,
                response => OfferPaid(offerInfo, storeItem, response, paymentInfo, callback));
        }

        public bool OfferWasPurchasedSoft(OfferGroupInfo offerInfo, StoreItem storeItem)
        {
            return PurchaseOfferSoft(offerInfo, storeItem) == null;
        }

        /// <summary>
        /// Marks the item as bought in the group and reports it; the group is deactivated once none
        /// of its items can be bought any more.
        /// </summary>
        public void OfferWasPurchasedConfirmed(OfferGroupInfo offerInfo, StoreItem storeItem, PaymentInfo paymentInfo,
            PurchaseData purchaseData, bool validated)
        {
            offerInfo.OfferWasPurchase(storeItem);
            InternalEvents.SmartObjects.InvokeOfferGroupPurchased(offerInfo, storeItem, paymentInfo, purchaseData, validated);

            if (!offerInfo.CanPurchaseAgain)
                _deactivateOfferGroup(offerInfo.InstanceId, true);
        }

        private string PurchaseOfferSoft(OfferGroupInfo offerInfo, StoreItem storeItem)
        {
            var error = offerInfo.CanPurchase(storeItem) ? PayLocally(storeItem) : CANT_PURCHASE_AGAIN;
            if (error != null)
            {
                InternalEvents.SmartObjects.InvokeOfferGroupFailedToPurchase(offerInfo, storeItem, error);
                return error;
            }

            SaveSoftPurchase(storeItem, storeItem.Price, offerInfo.AttachmentsRaw, storeItem.Reward);
            OfferWasPurchasedConfirmed(offerInfo, storeItem, null, null, true);
            return null;
        }

        private void OfferPaid(OfferGroupInfo offerInfo, StoreItem storeItem, PurchaseProductResponseData response,
            PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
        {
            if (response.Success)
            {
                paymentInfo ??= CreatePaymentInfo(response);
                SavePurchase(storeItem, response, paymentInfo, offerInfo.AttachmentsRaw, storeItem.Reward);
                OfferWasPurchasedConfirmed(offerInfo, storeItem, paymentInfo, response.Data, true);
            }
            else
                InternalEvents.SmartObjects.InvokeOfferGroupFailedToPurchase(offerInfo, storeItem, response.Error?.Message);

            callback?.Invoke(response);
        }

        #endregion

        #region Store items

        public void PurchaseStoreItem(StoreItem storeItem, Action<PurchaseProductResponseData> callback)
        {
            if (!IsStorePrice(storeItem.Price))
            {
                Respond(PurchaseStoreItemSoft(storeItem), callback);
                return;
            }

            Elrolix.Payments.PurchaseProduct(storeItem, storeItem.Price.Product.ProductId,
                response => StoreItemPaid(storeItem, response, null, callback));
        }

        public void ItemWasPurchased(StoreItem storeItem, PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.ValidatePurchase(paymentInfo,
                response => StoreItemPaid(storeItem, response, paymentInfo, callback));
        }

        public void ItemWasPurchasedAndValidated(StoreItem storeItem, PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
        {
            Elrolix.Payments.BypassPurchase(paymentInfo, paymentPlatform,
                response => StoreItemPaid(storeItem, response, paymentInfo, callback));
        }

        public bool ItemWasPurchasedSoft(StoreItem storeItem)
        {
            return PurchaseStoreItemSoft(storeItem) == null;
        }

        private string PurchaseStoreItemSoft(StoreItem storeItem)
        {
            var error = PayLocally(storeItem);
            if (error != null)
            {
                InternalEvents.SmartObjects.InvokeStoreItemFailedToPurchase(storeItem, error);
                return error;
            }

            SaveSoftPurchase(storeItem, storeItem.Price, null, storeItem.Reward);
            return null;
        }

        private void StoreItemPaid(StoreItem storeItem, PurchaseProductResponseData response, PaymentInfo paymentInfo,
            Action<PurchaseProductResponseData> callback)
        {
            if (response.Success)
                SavePurchaseStoreItem(storeItem, response, paymentInfo ?? CreatePaymentInfo(response), null, storeItem);
            else
                InternalEvents.SmartObjects.InvokeStoreItemFailedToPurchase(storeItem, response.Error?.Message);

            callback?.Invoke(response);
        }

        #endregion

        #region Recording

        /// <summary>
        /// The reward comes from rewardSource, which may be a multiplied copy of the store item.
        /// </summary>
        public void SavePurchaseStoreItem(StoreItem storeItem, PurchaseProductResponseData responseData,
            PaymentInfo paymentInfo, string[] attachments, StoreItem rewardSource)
        {
            SavePurchase(storeItem, responseData, paymentInfo, attachments, rewardSource.Reward);
        }

        /// <summary>
        /// Records a store-paid purchase of item (an offer's GameOffer or a store item) at the USD
        /// price the backend reports, hands out the reward and reports the purchase.
        /// </summary>
        public void SavePurchase(BaseModel item, PurchaseProductResponseData responseData, PaymentInfo paymentInfo,
            string[] attachments, Reward reward)
        {
            var profile = _userData.Profile;
            var purchase = Purchase.Instantiate(_userData, paymentInfo.ProductId, responseData.Data.PriceUSD, item,
                profile.GeneralInfo.Session, attachments);
            profile.Payments.AddPurchase(purchase);
            // From 0 the play-time timer counts the time since this purchase (UserData.RefreshDerivedTimes).
            profile.GeneralInfo.TimeSincePurchase = 0;

            if (AutoManageItems)
                _userData.InventoryManager.AddReward(reward);

            NewPurchaseEvent?.Invoke(_userData, purchase, paymentInfo, responseData.Data);
            NewAnyPurchaseEvent?.Invoke(_userData, purchase);
            InternalEvents.SmartObjects.InvokeNewPurchase(_userData, purchase, paymentInfo, responseData.Data);
        }

        private void SaveSoftPurchase(BaseModel item, Price price, string[] attachments, Reward reward)
        {
            var profile = _userData.Profile;
            var purchase = SoftPurchase.Instantiate(_userData, price?.IxvotraId, item, profile.GeneralInfo.Session, attachments);
            profile.Payments.AddSoftPurchase(purchase);

            if (AutoManageItems)
                _userData.InventoryManager.AddReward(reward);

            NewAnyPurchaseEvent?.Invoke(_userData, purchase);
            InternalEvents.SmartObjects.InvokeNewSoftPurchase(purchase);
        }

        #endregion

        /// <summary>
        /// A hard price with a product is paid in a store; every other price is settled locally.
        /// </summary>
        private static bool IsStorePrice(Price price)
        {
            return price != null && price.Type == PriceType.Hard && !price.IsFree();
        }

        /// <summary>
        /// Settles a price that is not paid in a store. Returns the reason it can't be paid, or null
        /// once it is paid: ads watched for the item are spent, and a soft price is taken from the
        /// inventory when the SDK manages items. A free price costs nothing; a store price is
        /// refused, so the soft calls never hand out what must be bought in the store.
        /// </summary>
        private string PayLocally(StoreItem storeItem)
        {
            var price = storeItem.Price;
            if (price == null)
                return null;

            switch (price.Type)
            {
                case PriceType.Hard:
                    if (!price.IsFree())
                        return STORE_PRICE;
                    break;

                case PriceType.Ads:
                    var adsInfo = _userData.Profile.AdsInfo;
                    if (adsInfo.GetWatchedAdsForStoreItem(storeItem) < price.Ads)
                        return NOT_ENOUGH_ADS;
                    adsInfo.ResetWatchedAdsForStoreItem(storeItem);
                    break;

                case PriceType.Soft:
                    if (!AutoManageItems)
                        break;
                    if (!_userData.InventoryManager.HaveEnoughItems(price))
                        return NOT_ENOUGH_ITEMS;
                    _userData.InventoryManager.RemoveItems(price);
                    break;
            }

            return null;
        }

        /// <summary>
        /// The payment as the store charged it, in the store's local currency when its metadata is
        /// known (as Payments.ContinuePurchase reports it).
        /// </summary>
        private static PaymentInfo CreatePaymentInfo(PurchaseProductResponseData response)
        {
            var product = response.Product;
            return new PaymentInfo
            {
                Currency = product.Meta?.IsoCurrencyCode ?? "raw",
                Price = product.Meta != null ? (float) product.Meta.LocalizedPrice : product.Price,
                ProductId = response.ProductId,
                Receipt = response.Receipt,
                OrderId = response.Data.OrderId
            };
        }

        private static void Respond(string error, Action<PurchaseProductResponseData> callback)
        {
            callback?.Invoke(error == null
                ? ResponseData.GetSuccessResponse<PurchaseProductResponseData>()
                : ResponseData.GetErrorResponse<PurchaseProductResponseData>(Errors.Unknown, error));
        }
    }
}
