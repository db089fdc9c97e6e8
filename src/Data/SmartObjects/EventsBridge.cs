/*
 * Forwards events raised inside the SDK to whichever external listener objects are currently
 * registered on ExternalEvents. Init subscribes one static handler to each internal event, and
 * Clear unsubscribes the same set. A shared init flag makes repeated Init or Clear calls no-ops.
 * Most handlers pass their arguments through to the listener method of the same name and do
 * nothing when that listener is null. The A/B test handlers first repackage their data into a
 * TestData object.
 */
using Elrolix.Models.LiveOps.ABTests;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Store;

namespace Elrolix.Data.SmartObjects
{
    public static class EventsBridge
    {
        /// <summary>
        /// True between a successful Init and the next Clear; both methods check it before touching
        /// any subscription.
        /// </summary>
        static bool init;

        /// <summary>
        /// Without the guard, a second call would add each handler again, and C# events would then
        /// call it twice per raise, so listeners would see duplicate notifications.
        /// </summary>
        public static void Init()
        {
            if (init)
                return;

            // Set before subscribing, so that any later Init call returns at once while handlers
            // stay attached.
            init = true;
            
            InternalEvents.SmartObjects.NewOfferActivatedEvent += OnNewOfferActivated;
            InternalEvents.SmartObjects.OfferDeactivatedEvent += OnOfferDeactivated;
            InternalEvents.SmartObjects.NewOfferGroupActivatedEvent += OnNewOfferGroupActivated;
            InternalEvents.SmartObjects.OfferGroupDeactivatedEvent += OnOfferGroupDeactivated;
            InternalEvents.SmartObjects.NewEventActivatedEvent += OnNewEventActivated;
            InternalEvents.SmartObjects.EventDeactivatedEvent += OnEventDeactivated;
            InternalEvents.SmartObjects.OfferPurchasedEvent += OnOfferPurchased;
            InternalEvents.SmartObjects.OfferGroupPurchasedEvent += OnOfferGroupPurchased;
            InternalEvents.SmartObjects.OfferFailedToPurchaseEvent += OnOfferFailedToPurchase;
            InternalEvents.SmartObjects.StoreItemFailedToPurchaseEvent += OnStoreItemFailedToPurchase;
            InternalEvents.SmartObjects.SegmentUpdatedEvent += OnSegmentUpdated;
            InternalEvents.SmartObjects.SmartObjectsInitializedEvent += OnSmartObjectsInitialized;
            InternalEvents.SmartObjects.AbTestStartedEvent += OnAbTestStarted;
            InternalEvents.SmartObjects.AbTestEndedEvent += OnAbTestEnded;
            InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent += OnStoreResourcesMultiplierChanged;
            InternalEvents.SmartObjects.IxvotraProfileInitializedEvent += OnIxvotraProfileInitialized;
            InternalEvents.Store.StoreUpdatedEvent += OnStoreUpdated;
            InternalEvents.Store.StorePageUpdatedEvent += OnStorePageUpdated;
            InternalEvents.SmartObjects.NewPurchaseEvent += OnNewPurchase;
            InternalEvents.SmartObjects.NewSoftPurchaseEvent += OnNewSoftPurchase;
            
            // Daily bonus events come from a different internal group and are routed to
            // liveOpsListener rather than smartObjectsEventsListener.
            InternalEvents.DailyBonus.DailyRewardAvailableEvent += OnDailyRewardAvailable;
        }

        /// <summary>
        /// The userdata argument is dropped; only the purchase, payment and purchase data reach
        /// ExternalEvents.Purchases.
        /// </summary>
        static void OnNewPurchase(Elrolix.Server.UserData userdata, Purchase purchase, Elrolix.API.Payments.PaymentInfo paymentInfo, Elrolix.API.Payments.PurchaseData purchaseInfo)
        {
            ExternalEvents.Purchases.InvokeNewPurchase(purchase, paymentInfo, purchaseInfo);
        }

        static void OnNewSoftPurchase(SoftPurchase purchase)
        {
            ExternalEvents.Purchases.InvokeNewSoftPurchase(purchase);
        }

        
        /// <summary>
        /// An explicit null check is needed here instead of ?., because building the method-group
        /// delegate from a null listener would throw a NullReferenceException before
        /// InvokeAbTestMethod runs.
        /// </summary>
        private static void OnAbTestStarted(AbTestInfo abTestInfo)
        {
            if (ExternalEvents.smartObjectsEventsListener != null)
                InvokeAbTestMethod(abTestInfo, ExternalEvents.smartObjectsEventsListener.OnAbTestStarted);
        }

        private static void OnAbTestEnded(AbTestInfo abTestInfo)
        {
            if (ExternalEvents.smartObjectsEventsListener != null)
                InvokeAbTestMethod(abTestInfo, ExternalEvents.smartObjectsEventsListener.OnAbTestEnded);
        }

        /// <summary>
        /// Copies Test, Variant and Finished from the internal AbTestInfo into a new TestData for
        /// the external method. For example, an ended test arrives with Finished true, and the
        /// listener receives a TestData with Finished true and the same test and variant.
        /// </summary>
        static void InvokeAbTestMethod(AbTestInfo abTestInfo, System.Action<LiveOps.ABTests.TestData> method)
        {
            LiveOps.ABTests.TestData data = new LiveOps.ABTests.TestData
            {
                AbTest = abTestInfo.Test,
                Variant = abTestInfo.Variant,
                Finished = abTestInfo.Finished
            };

            method?.Invoke(data);
        }

        /// <summary>
        /// Mirrors Init handler for handler; if a pair is added to one list, it must be added to
        /// the other or it stays attached after Clear. Calling Clear before Init returns at once,
        /// and after Clear a new Init subscribes everything again.
        /// </summary>
        public static void Clear()
        {
            if (!init)
                return;

            // Cleared first, so a later Init is allowed to resubscribe.
            init = false;
            
            InternalEvents.SmartObjects.NewOfferActivatedEvent -= OnNewOfferActivated;
            InternalEvents.SmartObjects.OfferDeactivatedEvent -= OnOfferDeactivated;
            InternalEvents.SmartObjects.NewOfferGroupActivatedEvent -= OnNewOfferGroupActivated;
            InternalEvents.SmartObjects.OfferGroupDeactivatedEvent -= OnOfferGroupDeactivated;
            InternalEvents.SmartObjects.NewEventActivatedEvent -= OnNewEventActivated;
            InternalEvents.SmartObjects.EventDeactivatedEvent -= OnEventDeactivated;
            InternalEvents.SmartObjects.OfferPurchasedEvent -= OnOfferPurchased;
            InternalEvents.SmartObjects.OfferGroupPurchasedEvent -= OnOfferGroupPurchased;
            InternalEvents.SmartObjects.OfferFailedToPurchaseEvent -= OnOfferFailedToPurchase;
            InternalEvents.SmartObjects.StoreItemFailedToPurchaseEvent -= OnStoreItemFailedToPurchase;
            InternalEvents.SmartObjects.SegmentUpdatedEvent -= OnSegmentUpdated;
            InternalEvents.SmartObjects.SmartObjectsInitializedEvent -= OnSmartObjectsInitialized;
            InternalEvents.SmartObjects.AbTestStartedEvent -= OnAbTestStarted;
            InternalEvents.SmartObjects.AbTestEndedEvent -= OnAbTestEnded;
            InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent -= OnStoreResourcesMultiplierChanged;
            InternalEvents.SmartObjects.IxvotraProfileInitializedEvent -= OnIxvotraProfileInitialized;
            InternalEvents.Store.StoreUpdatedEvent -= OnStoreUpdated;
            InternalEvents.Store.StorePageUpdatedEvent -= OnStorePageUpdated;
            InternalEvents.SmartObjects.NewPurchaseEvent -= OnNewPurchase;
            InternalEvents.SmartObjects.NewSoftPurchaseEvent -= OnNewSoftPurchase;
            
            InternalEvents.DailyBonus.DailyRewardAvailableEvent -= OnDailyRewardAvailable;
        }

        /// <summary>
        /// Only the fact that the profile is ready reaches the listener, whose method takes no
        /// arguments.
        /// </summary>
        static void OnIxvotraProfileInitialized(IxvotraProfile profile)
        {
            ExternalEvents.smartObjectsEventsListener?.OnUserProfilesLoaded();
        }
        
        
        /// <summary>
        /// Reward and day number are passed through unchanged; if no live-ops listener is set, the
        /// notification is lost.
        /// </summary>
        static void OnDailyRewardAvailable(Models.SmartObjects.Reward reward, int dayNumber)
        {
            ExternalEvents.liveOpsListener?.OnDailyRewardAvailable(reward, dayNumber);
        }

        /// <summary>
        /// The listener field is read at each raise, so assigning a different listener takes effect
        /// on the next event without calling Init again.
        /// </summary>
        static void OnNewOfferActivated(OfferInfo offerInfo)
        {
            ExternalEvents.smartObjectsEventsListener?.OnNewOfferActivated(offerInfo);
        }
        
        /// <summary>
        /// wasPurchased is passed through, so the listener can tell a purchase-driven deactivation
        /// from any other.
        /// </summary>
        static void OnOfferDeactivated(OfferInfo offerInfo, bool wasPurchased)
        {
            ExternalEvents.smartObjectsEventsListener?.OnOfferDeactivated(offerInfo, wasPurchased);
        }
        
        static void OnNewOfferGroupActivated(OfferGroupInfo offerInfo)
        {
            ExternalEvents.smartObjectsEventsListener?.OnNewOfferGroupActivated(offerInfo);
        }
        
        static void OnOfferGroupDeactivated(OfferGroupInfo offerInfo, bool wasPurchased)
        {
            ExternalEvents.smartObjectsEventsListener?.OnOfferGroupDeactivated(offerInfo, wasPurchased);
        }
        
        static void OnNewEventActivated(EventInfo eventInfo)
        {
            ExternalEvents.smartObjectsEventsListener?.OnNewEventActivated(eventInfo);
        }
        
        static void OnEventDeactivated(EventInfo eventInfo)
        {
            ExternalEvents.smartObjectsEventsListener?.OnEventDeactivated(eventInfo);
        }
        
        /// <summary>
        /// Only offerInfo is forwarded, so the listener is called the same way whatever the value
        /// of validatedSuccess, and it gets no payment or purchase data.
        /// </summary>
        static void OnOfferPurchased(OfferInfo offerInfo, Elrolix.API.Payments.PaymentInfo paymentInfo, Elrolix.API.Payments.PurchaseData purchaseData, bool validatedSuccess)
        {
            ExternalEvents.smartObjectsEventsListener?.OnOfferPurchased(offerInfo);
        }
        
        /// <summary>
        /// The group and the chosen store item are forwarded; payment data and validatedSuccess are
        /// not.
        /// </summary>
        static void OnOfferGroupPurchased(OfferGroupInfo offerInfo, Models.SmartObjects.StoreItem storeItem, Elrolix.API.Payments.PaymentInfo paymentInfo, Elrolix.API.Payments.PurchaseData purchaseData, bool validatedSuccess)
        {
            ExternalEvents.smartObjectsEventsListener?.OnOfferGroupPurchased(offerInfo, storeItem);
        }
        
        /// <summary>
        /// The error string from the internal event is handed on as is.
        /// </summary>
        static void OnOfferFailedToPurchase(OfferInfo offerInfo, string error)
        {
            ExternalEvents.smartObjectsEventsListener?.OnOfferFailedToPurchase(offerInfo, error);
        }
        
        /// <summary>
        /// Same pattern as the offer failure, but carries the store item that failed.
        /// </summary>
        static void OnStoreItemFailedToPurchase(Models.SmartObjects.StoreItem storeItem, string error)
        {
            ExternalEvents.smartObjectsEventsListener?.OnStoreItemFailedToPurchase(storeItem, error);
        }
        
        static void OnSegmentUpdated(SegmentInfo segmentInfo)
        {
            ExternalEvents.smartObjectsEventsListener?.OnSegmentUpdated(segmentInfo);
        }
        
        static void OnSmartObjectsInitialized()
        {
            ExternalEvents.smartObjectsEventsListener?.OnSmartObjectsInitialized();
        }
        
        /// <summary>
        /// Store events go to storeEventsListener, a listener separate from the smart objects one;
        /// if it is null, the change is dropped.
        /// </summary>
        static void OnStoreResourcesMultiplierChanged(float multiplier)
        {
            ExternalEvents.storeEventsListener?.OnStoreResourcesMultiplierChanged(multiplier);
        }
        
        static void OnStoreUpdated(Models.SmartObjects.GameStoreBase store)
        {
            ExternalEvents.storeEventsListener?.OnStoreUpdated(store);
        }
        
        /// <summary>
        /// Carries both the store and the updated page, so the listener can refresh a single page
        /// rather than the whole store.
        /// </summary>
        static void OnStorePageUpdated(Models.SmartObjects.GameStoreBase store, Models.LiveOps.Store.Page page)
        {
            ExternalEvents.storeEventsListener?.OnStorePageUpdated(store, page);
        }
    }
}
