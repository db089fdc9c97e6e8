/*
 * Static callback hub grouped by area: visual scripting, ads, store, daily bonus, smart objects
 * and auth. A producer calls an Invoke method, which hands its arguments unchanged to the handlers
 * attached to one member, or does nothing when none are attached. There is no instance state:
 * subscribers attach to static members, so they stay referenced and keep receiving calls until
 * removed. Members are either C# events, which outside code can only add to or remove from, hence
 * the Invoke helpers, or, for much of the smart-object group, plain delegate fields.
 */
using UnityEngine;
using System;
using Elrolix;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.LiveOps.Store;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Elrolix.VisualScripting;
using static Elrolix.LiveOps.Ads;
using Newtonsoft.Json.Linq;

namespace Elrolix
{
    /// <summary>
    /// Being internal, its nested public classes and members are still reachable only from inside
    /// this assembly.
    /// </summary>
    internal static class InternalEvents
    {
        /// <summary>
        /// Node callbacks pass the node, its port and a scriptId string; script callbacks pass the
        /// ScriptNode itself, with PortEnter on start and PortExit on finish.
        /// </summary>
        public static class VisualScripting
        {
            /// <summary>
            /// The event keyword lets code outside this class only += or -=, so raising must go
            /// through the Invoke methods below.
            /// </summary>
            public static event NodeStartDelegate NodeStartEvent;
            public static event NodeFinishDelegate NodeFinishEvent;
            public static event ScriptStartDelegate ScriptStartEvent;
            public static event ScriptFinishDelegate ScriptFinishEvent;
            public static event EnvironmentDelegate ScriptWillExitEvent;
            
            public delegate void NodeStartDelegate(BaseNode node, PortEnter portEnter, string scriptId);
            public delegate void NodeFinishDelegate(BaseNode node, PortExit portExit, string scriptId);
            public delegate void ScriptStartDelegate(ScriptNode script, PortEnter portEnter);
            public delegate void ScriptFinishDelegate(ScriptNode script, PortExit portExit);
            /// <summary>
            /// EnvironmentDelegate is used only by ScriptWillExitEvent and receives the
            /// ScriptExecutable rather than a node and port.
            /// </summary>
            public delegate void EnvironmentDelegate(ScriptExecutable scriptExecutable);
            
            
            /// <summary>
            /// ?.Invoke reads the delegate once and skips the call when it is null, so raising with
            /// zero subscribers is a no-op instead of a NullReferenceException.
            /// </summary>
            internal static void InvokeNodeStart(BaseNode node, PortEnter portEnter, string scriptId)
            {
                // Handlers run synchronously on the caller's thread in the order added; if handler
                // A throws, a handler B added after it never runs and the exception leaves this
                // method.
                NodeStartEvent?.Invoke(node, portEnter, scriptId);
            }
            
            internal static void InvokeNodeFinish(BaseNode node, PortExit portExit, string scriptId)
            {
                NodeFinishEvent?.Invoke(node, portExit, scriptId);
            }
            
            internal static void InvokeScriptStart(ScriptNode script, PortEnter portEnter)
            {
                ScriptStartEvent?.Invoke(script, portEnter);
            }
            
            internal static void InvokeScriptFinish(ScriptNode script, PortExit portExit)
            {
                ScriptFinishEvent?.Invoke(script, portExit);
            }
            
            internal static void InvokeScriptWillExit(ScriptExecutable scriptExecutable)
            {
                ScriptWillExitEvent?.Invoke(scriptExecutable);
            }
        }
        
        public static class Ads
        {
            public static event RevenueDelegate TrackRevenueEvent;
            
            public delegate void RevenueDelegate(UserData userData, AdType type, double revenue, string placement);
            
            /// <summary>
            /// Revenue is forwarded as a double with its placement string; no check on sign or null
            /// is made here.
            /// </summary>
            internal static void InvokeTrackRevenue(UserData userData, AdType type, double revenue, string placement)
            {
                TrackRevenueEvent?.Invoke(userData, type, revenue, placement);
            }
        }
        
        public static class Store
        {
            /// <summary>
            /// Two events with separate delegates: one passes only the store, the other also passes
            /// the Page involved.
            /// </summary>
            public static event StoreDelegate StoreUpdatedEvent;
            public static event StorePageDelegate StorePageUpdatedEvent;
            
            
            internal static void InvokeStoreUpdated(GameStoreBase store)
            {
                StoreUpdatedEvent?.Invoke(store);
            }
            
            internal static void InvokeStorePageUpdated(GameStoreBase store, Page page)
            {
                StorePageUpdatedEvent?.Invoke(store, page);
            }
            
            public delegate void StoreDelegate(GameStoreBase store);
            public delegate void StorePageDelegate(GameStoreBase store, Page page);
        }
        
        public static class DailyBonus
        {
            public static event DailyRewardDelegate DailyRewardAvailableEvent;
            
            
            /// <summary>
            /// Reward and dayNum are forwarded as given, with no range or null check, so handlers
            /// must accept whatever the producer sends.
            /// </summary>
            internal static void InvokeDailyRewardAvailable(Reward reward, int dayNum)
            {
                DailyRewardAvailableEvent?.Invoke(reward, dayNum);
            }
            
            public delegate void DailyRewardDelegate(Reward reward, int dayNum);
        }
        
        /// <summary>
        /// Unlike its siblings, this nested class is itself internal.
        /// </summary>
        internal static class SmartObjects
        {
            /// <summary>
            /// Only this member and the next three are declared as events.
            /// </summary>
            public static event PurchaseDelegate NewPurchaseEvent;
            
            public static event PurchaseRawDelegate NewRawPurchaseEvent;
            public static event SoftPurchaseDelegate NewSoftPurchaseEvent;
            public static event IxvotraProfileDelegate IxvotraProfileInitializedEvent;
            /// <summary>
            /// From here on the members are plain delegate fields: any code in the assembly can
            /// invoke them directly or assign with =, which replaces every handler already
            /// attached, so subscribers need += and -=.
            /// </summary>
            public static OfferDelegate NewOfferActivatedEvent;
            public static OfferGroupDelegate NewOfferGroupActivatedEvent;
            public static OfferDeactivatedDelegate OfferDeactivatedEvent;
            public static OfferGroupDeactivatedDelegate OfferGroupDeactivatedEvent;
            public static EventDelegate NewEventActivatedEvent;
            public static EventDelegate EventDeactivatedEvent;
            public static OfferPurchasedDelegate OfferPurchasedEvent;
            public static OfferGroupPurchasedDelegate OfferGroupPurchasedEvent;
            public static OfferFailedToPurchaseDelegate OfferFailedToPurchaseEvent;
            public static OfferGroupFailedToPurchaseDelegate OfferGroupFailedToPurchaseEvent;
            public static StoreItemFailedToPurchaseDelegate StoreItemFailedToPurchaseEvent;
            public static SegmentDelegate SegmentUpdatedEvent;
            /// <summary>
            /// A bare Action: handlers learn only that initialization happened, with no arguments.
            /// </summary>
            public static Action SmartObjectsInitializedEvent;
            
            /// <summary>
            /// Started and ended share AbTestDelegate, so one method can be attached to both when
            /// it only needs the AbTestInfo.
            /// </summary>
            public static AbTestDelegate AbTestStartedEvent;
            public static AbTestDelegate AbTestEndedEvent;
            public static StoreResourcesMultiplierDelegate StoreResourcesMultiplierChangedEvent;
            
            public delegate void PurchaseDelegate(UserData userData, Purchase purchase, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo);
            /// <summary>
            /// The raw variant carries just payment and purchase data, without the UserData and
            /// Purchase of the full one.
            /// </summary>
            public delegate void PurchaseRawDelegate(API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo);
            public delegate void SoftPurchaseDelegate(SoftPurchase purchase);
            public delegate void IxvotraProfileDelegate(IxvotraProfile profile);
            public delegate void OfferDelegate(OfferInfo offerInfo);
            public delegate void OfferGroupDelegate(OfferGroupInfo offerInfo);
            /// <summary>
            /// The wasPurchased flag lets one deactivation callback cover both outcomes, purchased
            /// or not.
            /// </summary>
            public delegate void OfferDeactivatedDelegate(OfferInfo offerInfo, bool wasPurchased);
            public delegate void OfferGroupDeactivatedDelegate(OfferGroupInfo offerInfo, bool wasPurchased);
            public delegate void EventDelegate(EventInfo eventInfo);
            /// <summary>
            /// validatedSuccess arrives as an argument, so handlers must branch on it themselves;
            /// the delegate alone does not tell a validated purchase from an unvalidated one.
            /// </summary>
            public delegate void OfferPurchasedDelegate(OfferInfo offerInfo, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseData, bool validatedSuccess);
            public delegate void OfferGroupPurchasedDelegate(OfferGroupInfo offerGroupInfo, StoreItem storeItem, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseData, bool validatedSuccess);
            public delegate void OfferFailedToPurchaseDelegate(OfferInfo offerInfo, string error);
            public delegate void OfferGroupFailedToPurchaseDelegate(OfferGroupInfo offerInfo, StoreItem storeItem, string error);
            public delegate void StoreItemFailedToPurchaseDelegate(StoreItem storeItem, string error);
            public delegate void SegmentDelegate(SegmentInfo segmentInfo);

            public delegate void AbTestDelegate(AbTestInfo abTestInfo);
            public delegate void StoreResourcesMultiplierDelegate(float multiplier);
            
            /// <summary>
            /// These first four helpers are public, yet the internal outer classes still confine
            /// callers to this assembly.
            /// </summary>
            public static void InvokeNewPurchase(UserData userData, Purchase purchase, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo)
            {
                NewPurchaseEvent?.Invoke(userData, purchase, paymentInfo, purchaseInfo);
            }
            
            public static void InvokeNewPurchaseRaw(API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo)
            {
                NewRawPurchaseEvent?.Invoke(paymentInfo, purchaseInfo);
            }
            
            public static void InvokeNewSoftPurchase(SoftPurchase purchase)
            {
                NewSoftPurchaseEvent?.Invoke(purchase);
            }
            
            public static void InvokeIxvotraProfileInitialized(IxvotraProfile profile)
            {
                IxvotraProfileInitializedEvent?.Invoke(profile);
            }
            
            /// <summary>
            /// The remaining helpers are internal; because the fields are not events, code in the
            /// assembly can also bypass them and invoke the field directly.
            /// </summary>
            internal static void InvokeNewOfferActivated(OfferInfo offerInfo)
            {
                NewOfferActivatedEvent?.Invoke(offerInfo);
            }
            
            internal static void InvokeNewOfferGroupActivated(OfferGroupInfo offerInfo)
            {
                NewOfferGroupActivatedEvent?.Invoke(offerInfo);
            }
            
            internal static void InvokeOfferDeactivated(OfferInfo offerInfo, bool wasPurchased)
            {
                OfferDeactivatedEvent?.Invoke(offerInfo, wasPurchased);
            }
            
            internal static void InvokeOfferGroupDeactivated(OfferGroupInfo offerInfo, bool wasPurchased)
            {
                OfferGroupDeactivatedEvent?.Invoke(offerInfo, wasPurchased);
            }
            
            internal static void InvokeNewEventActivated(EventInfo eventInfo)
            {
                NewEventActivatedEvent?.Invoke(eventInfo);
            }
            
            internal static void InvokeEventDeactivated(EventInfo eventInfo)
            {
                EventDeactivatedEvent?.Invoke(eventInfo);
            }
            
            internal static void InvokeOfferPurchased(OfferInfo offerInfo, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseData, bool validatedSuccess)
            {
                OfferPurchasedEvent?.Invoke(offerInfo, paymentInfo, purchaseData, validatedSuccess);
            }

            
            internal static void InvokeOfferGroupPurchased(OfferGroupInfo offerInfo, StoreItem storeItem, API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseData, bool validatedSuccess)
            {
                OfferGroupPurchasedEvent?.Invoke(offerInfo, storeItem, paymentInfo, purchaseData, validatedSuccess);
            }
            
            internal static void InvokeOfferFailedToPurchase(OfferInfo offerInfo, string error)
            {
                OfferFailedToPurchaseEvent?.Invoke(offerInfo, error);
            }
            
            internal static void InvokeOfferGroupFailedToPurchase(OfferGroupInfo offerInfo, StoreItem storeItem, string error)
            {
                OfferGroupFailedToPurchaseEvent?.Invoke(offerInfo, storeItem, error);
            }
            
            internal static void InvokeStoreItemFailedToPurchase(StoreItem storeItem, string error)
            {
                StoreItemFailedToPurchaseEvent?.Invoke(storeItem, error);
            }
            
            internal static void InvokeSegmentUpdated(SegmentInfo segmentInfo)
            {
                SegmentUpdatedEvent?.Invoke(segmentInfo);
            }

            /// <summary>
            /// Nothing is stored or replayed, so a handler attached after this call never learns
            /// that initialization already happened.
            /// </summary>
            internal static void InvokeSmartObjectsInitialized()
            {
                SmartObjectsInitializedEvent?.Invoke();
            }

            internal static void InvokeAbTestStarted(AbTestInfo abTestInfo)
            {
                AbTestStartedEvent?.Invoke(abTestInfo);
            }

            internal static void InvokeAbTestEnded(AbTestInfo abTestInfo)
            {
                AbTestEndedEvent?.Invoke(abTestInfo);
            }

            /// <summary>
            /// The float is forwarded as given; this method neither clamps it nor skips unchanged
            /// values.
            /// </summary>
            internal static void InvokeStoreResourcesMultiplierChanged(float multiplier)
            {
                StoreResourcesMultiplierChangedEvent?.Invoke(multiplier);
            }
        }
        
        /// <summary>
        /// The userId and AuthStatus pair matches the UserId and Status carried by the auth
        /// response types.
        /// </summary>
        public static class Auth
        {
            public static event UserAuthorizedDelegate UserAuthorizedEvent;

            public delegate void UserAuthorizedDelegate(string userId, Constants.AuthStatus status);
            /// <summary>
            /// Status is forwarded as given, so handlers receive the same call for every AuthStatus
            /// value and must branch on it.
            /// </summary>
            public static void InvokeUserAuthorized(string userId, Constants.AuthStatus status)
            {
                UserAuthorizedEvent?.Invoke(userId, status);
            }
        }
    }
}
