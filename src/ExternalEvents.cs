/*
 * Acts as a static hub between the plugin and outside code. Top-level fields hold one listener per
 * interface, and each registration replaces the previous listener. Nested classes expose public
 * events together with Invoke methods that raise them. Every raiser uses a null-conditional call,
 * so raising an event with no subscribers does nothing.
 */
using System;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Interfaces;
using Elrolix.SmartObjects;

namespace Elrolix
{
    /// <summary>
    ///     <para>Contains a list of events the Elrolix</para>
    /// </summary>
    public static class ExternalEvents
    {
        /// <summary>
        /// Each slot holds a single listener; a later registration overwrites the earlier one, and
        /// the public getters return null until something registers.
        /// </summary>
        internal static ISmartObjectsEvents smartObjectsEventsListener;
        internal static IStoreEvents storeEventsListener;
        internal static ILiveOpsEvents liveOpsListener;

        public static ISmartObjectsEvents SmartObjectsEventsListener => smartObjectsEventsListener;
        public static IStoreEvents StoreEventsListener => storeEventsListener;
        public static ILiveOpsEvents LiveOpsListener => liveOpsListener;
        
        public static void RegisterSmartObjectsListener(ISmartObjectsEvents listener)
        {
            smartObjectsEventsListener = listener;
        }
        
        /// <summary>
        /// Overload resolution picks by the argument's static type: an IStoreEvents argument lands
        /// in the store listener slot, while the overload below fills the live-ops slot.
        /// </summary>
        public static void RegisterLiveOpsListener(IStoreEvents listener)
        {
            storeEventsListener = listener;
        }

        public static void RegisterLiveOpsListener(ILiveOpsEvents listener)
        {
            liveOpsListener = listener;
        }

        
        
        
        /// <summary>
        /// These raisers are internal, so only this assembly can fire them, whereas the Auth and
        /// Purchases raisers below are public.
        /// </summary>
        public static class VisualScripting
        {
            /// <summary>
            /// Subscribers receive the instance id, the script id and the name of the exit port the
            /// script left through.
            /// </summary>
            public delegate void ScriptWasCompletedDelegate(string instanceId, string scriptId, string portExitName);
            public static event Action OnInitializedEvent;
            public static event ScriptWasCompletedDelegate ScriptWasCompletedEvent;

            #region External Events

            internal static void InvokeOnInitialized()
            {
                OnInitializedEvent?.Invoke();
            }

            internal static void InvokeScriptWasCompleted(string instanceId, string scriptId, string portExitName)
            {
                ScriptWasCompletedEvent?.Invoke(instanceId, scriptId, portExitName);
            }

            #endregion
        }

        public static class Auth
        {
            public delegate void UserAuthorizedDelegate(string userId);
            public static event UserAuthorizedDelegate UserAuthorizedEvent;
            #region External Events

            /// <summary>
            /// Public, so code outside the assembly can raise the authorization event and reach
            /// every subscriber.
            /// </summary>
            public static void InvokeUserAuthorized(string userId)
            {
                UserAuthorizedEvent?.Invoke(userId);
            }

            #endregion
        }
        
        public static class Purchases
        {
            /// <summary>
            /// Carries three objects together, so a subscriber gets the purchase, its payment info
            /// and its purchase data in one call.
            /// </summary>
            public delegate void PurchaseDelegate(
                Data.SmartObjects.Purchase purchase,
                PaymentInfo paymentInfo,
                PurchaseData purchaseInfo);

            public static event PurchaseDelegate NewPurchaseEvent;

            public delegate void SoftPurchaseDelegate(SoftPurchase purchase);

            public static event SoftPurchaseDelegate NewSoftPurchaseEvent;

            #region External Events

            /// <summary>
            /// Forwards the three arguments unchanged to every subscriber in one call.
            /// </summary>
            public static void InvokeNewPurchase(Data.SmartObjects.Purchase purchase, PaymentInfo paymentInfo, PurchaseData purchaseInfo)
            {
                NewPurchaseEvent?.Invoke(purchase, paymentInfo, purchaseInfo);
            }

            /// <summary>
            /// Raises the soft-purchase event, which is separate from NewPurchaseEvent, so
            /// subscribers to one do not see the other.
            /// </summary>
            public static void InvokeNewSoftPurchase(SoftPurchase purchase)
            {
                NewSoftPurchaseEvent?.Invoke(purchase);
            }

            #endregion
        }
    }
}
