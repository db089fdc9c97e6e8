/*
 * Tracks which game events, offers and offer groups are active for one user, and starts or stops
 * events as their conditions change. A condition update reaches OnStatusUpdated, which calls
 * StartEvent. StartEvent defers by one frame the start of the event's offer, offer group or
 * script, and stores the returned instance id on the EventInfo. Stopping an event removes its
 * EventInfo, stops its script, deactivates the linked offer or group and then raises the
 * deactivation events. All state is held in the profile's SmartInfo lists, which are changed in
 * place. A timer expires ended offers, groups and Duration events, and Reset runs Clear, empties
 * the lists, then Init and FinishInitAfterVisualScripting.
 */
using System;
using System.Collections.Generic;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.Server;
using Elrolix.VisualScripting;
using UnityEngine.Scripting;

namespace Elrolix.SmartObjects
{
    class Manager : IScriptSmartManager
    {
        /// <summary>
        /// Period passed to ElrolixTimer for the expiry check of offers and duration events.
        /// </summary>
        private const int CHECK_OFFERS_PERIOD = 1;

        /// <summary>
        /// Read through _userData on each access, so it always follows the profile UserData
        /// currently holds.
        /// </summary>
        private IxvotraProfile _profile => _userData.Profile;
        private readonly UserData _userData;
        private readonly SmartPaymentsManager _paymentsManager;
        /// <summary>
        /// Built in the constructor with DeactivateOffer and DeactivateOfferGroup as callbacks.
        /// </summary>
        public SmartPaymentsManager PaymentsManager => _paymentsManager;

        /// <summary>
        /// Set by Init and cleared by Clear; the one-frame tasks queued in StartEvent check it and
        /// drop their work once the manager has been cleared.
        /// </summary>
        private bool _initialized = false;
        #region Events
        [Preserve] public event Action<UserData, EventInfo> NewEventActivatedEvent;
        [Preserve] public event Action<UserData, EventInfo> EventDeactivatedEvent;
        [Preserve] public event Action<UserData, OfferInfo> NewOfferActivatedEvent;
        /// <summary>
        /// The bool is wasPurchased; resets and expiry pass false, while DeactivateOffer passes
        /// whatever its caller gives.
        /// </summary>
        [Preserve] public event Action<UserData, OfferInfo, bool> OfferDeactivatedEvent;
        #endregion

        /// <summary>
        /// Must follow Init: CleanUpEndedOffersAndDurationEvents, run from here, reads
        /// gameEvent.GameEvent.FinishType, and Init has already dropped entries whose GameEvent is
        /// null.
        /// </summary>
        internal void FinishInitAfterVisualScripting()
        {
            SubscribeForEvents();
        }
        
        /// <summary>
        /// Clear runs first, so no timer tick or condition update arrives while the lists are
        /// emptied. Offers and groups are emptied before events, so CleanUpEvent later finds no
        /// linked offer and each offer raises its deactivation only once.
        /// </summary>
        public void Reset()
        {
            Clear();
            ResetOffers();
            ResetOfferGroups();
            ResetGameEvents();
            
            Init();
            FinishInitAfterVisualScripting();
        }

        private void ResetGameEvents()
        {
            var gameEvents = _profile.SmartInfo.GameEvents;
            // Walks backwards so RemoveAt(i) never shifts an entry that is still to be visited.
            for (int i = gameEvents.Count - 1; i >= 0; i--)
            {
                var gameEvent = gameEvents[i];
                gameEvents.RemoveAt(i);
                
                // The entry is already out of the list, so handlers of the deactivation event no
                // longer see it as active.
                CleanUpEvent(gameEvent);
            }            
        }

        private void ResetOffers()
        {
            var gameOffers = _profile.SmartInfo.GameOffers;
            // Events are raised only after the list is empty, so no handler sees a half-cleared
            // list.
            var removedOffers = new List<OfferInfo>();
            for (int i = gameOffers.Count - 1; i >= 0; i--)
            {
                var gameOffer = gameOffers[i];
                gameOffers.RemoveAt(i);

                removedOffers.Add(gameOffer);
            }

            // Reverses the reversed removal order: for [A, B, C] the first loop collects [C, B,
            // A], and this loop raises A, B, C, the list's own order.
            for (int i = removedOffers.Count - 1; i >= 0; i--)
            {
                var removedOffer = removedOffers[i];
                OfferDeactivatedEvent?.Invoke(_userData, removedOffer, false);
                InternalEvents.SmartObjects.InvokeOfferDeactivated(removedOffer, false);
            }
        }
        
        private void ResetOfferGroups()
        {
            var gameOfferGroups = _profile.SmartInfo.GameOfferGroups;
            var removedOfferGroups = new List<OfferGroupInfo>();
            for (int i = gameOfferGroups.Count - 1; i >= 0; i--)
            {
                var gameOfferGroup = gameOfferGroups[i];
                gameOfferGroups.RemoveAt(i);

                removedOfferGroups.Add(gameOfferGroup);
            }

            // Offer groups raise only the internal event; there is no public group event.
            for (int i = removedOfferGroups.Count - 1; i >= 0; i--)
            {
                InternalEvents.SmartObjects.InvokeOfferGroupDeactivated(removedOfferGroups[i], false);
            }
        }

        public Manager(UserData userData)
        {
            _userData = userData;
            // Gets the deactivate methods as callbacks, so this manager's lists and events stay in
            // step when the payments manager removes an offer or group.
            _paymentsManager = new SmartPaymentsManager(_userData, DeactivateOffer, DeactivateOfferGroup);
        }

        // Must be in constructor, but we call it manually for ElrolixSmartEventsHandlerComponent and ElrolixVisualScripting to subscribe for events 
        public void Init()
        {
            // Events are cleaned up through CleanUpEvent, so a linked offer is deactivated before
            // the offer pass below drops orphaned offers.
            CleanUpRemovedEvents();
            CleanUpRemovedOffers();
            
            // Set only after the cleanup, so one-frame tasks check against lists that hold only
            // valid entries.
            _initialized = true;
        }

        // Could happen, when events have been removed in the editor
        private void CleanUpRemovedEvents()
        {
            var gameEvents = _profile.SmartInfo.GameEvents;
            
            for (int i = gameEvents.Count - 1; i >= 0; i--)
            {
                var gameEvent = gameEvents[i];
                if(gameEvent.GameEvent != null)
                    continue;
                
                // Removed before CleanUpEvent, which still stops the script, deactivates any
                // linked offer or group and raises EventDeactivated.
                gameEvents.RemoveAt(i);
                CleanUpEvent(gameEvent);
            }
        }
        
        // Could happen, when offers have been removed in the editor
        private void CleanUpRemovedOffers()
        {
            var gameOffers = _profile.SmartInfo.GameOffers;
            for (int i = gameOffers.Count - 1; i >= 0; i--)
            {
                var gameOffer = gameOffers[i];
                if (gameOffer.GameOffer != null)
                    continue;
                
                // Dropped without any deactivation event, unlike expired offers.
                gameOffers.RemoveAt(i);
            }
            
            var gameOfferGroups = _profile.SmartInfo.GameOfferGroups;
            for (int i = gameOfferGroups.Count - 1; i >= 0; i--)
            {
                var gameOfferGroup = gameOfferGroups[i];
                if (gameOfferGroup.GameOfferGroup != null)
                    continue;
                
                gameOfferGroups.RemoveAt(i);
            }
        }
        
        /// <summary>
        /// Timer callback, also run once by SubscribeForEvents. Duration events run out here; other
        /// finish types end only through their conditions.
        /// </summary>
        private void CleanUpEndedOffersAndDurationEvents()
        {
            var gameEvents = _profile.SmartInfo.GameEvents;
            
            for (int i = gameEvents.Count - 1; i >= 0; i--)
            {
                var gameEvent = gameEvents[i];
                
                // A result of 0 or less ends the event; with 1 second left it stays until a later
                // tick.
                if (gameEvent.GameEvent.FinishType == EventFinishType.Duration
                    && gameEvent.GetSecondsLeftBeforeDeactivation(_userData) <= 0)
                {
                    // ForceStopEvent also deactivates the event's offer or group, so that offer is
                    // gone before CleanUpEndedOffers runs.
                    ForceStopEvent(gameEvent.GameEvent);
                }
            }
            
            CleanUpEndedOffers();
        }
        
        private void CleanUpEndedOffers()
        {
            var gameOffers = _profile.SmartInfo.GameOffers;
            var removedOffers = new List<OfferInfo>();
            for (int i = gameOffers.Count - 1; i >= 0; i--)
            {
                var gameOffer = gameOffers[i];

                // Same rule as for events: 0 or less seconds left means expired. Removed offers
                // raise their events afterwards, in list order.
                if (gameOffer.GetSecondsLeftBeforeDeactivation(_userData) <= 0)
                {
                    gameOffers.RemoveAt(i);
                    removedOffers.Add(gameOffer);
                }
            }

            for (int i = removedOffers.Count - 1; i >= 0; i--)
            {
                var removedOffer = removedOffers[i];
                OfferDeactivatedEvent?.Invoke(_userData, removedOffer, false);
                InternalEvents.SmartObjects.InvokeOfferDeactivated(removedOffer, false);
            }
            
            // Groups are checked after offers on every tick.
            CleanUpEndedOfferGroups();
        }
        
        private void CleanUpEndedOfferGroups()
        {
            var gameOfferGroups = _profile.SmartInfo.GameOfferGroups;
            var removedOfferGroups = new List<OfferGroupInfo>();
            for (int i = gameOfferGroups.Count - 1; i >= 0; i--)
            {
                var gameOfferGroup = gameOfferGroups[i];

                if (gameOfferGroup.GetSecondsLeftBeforeDeactivation(_userData) <= 0)
                {
                    gameOfferGroups.RemoveAt(i);
                    removedOfferGroups.Add(gameOfferGroup);
                }
            }

            for (int i = removedOfferGroups.Count - 1; i >= 0; i--)
            {
                InternalEvents.SmartObjects.InvokeOfferGroupDeactivated(removedOfferGroups[i], false);
            }
        }

        private void SubscribeForEvents()
        {
            // Events that ran out while offline are stopped before the condition subscription
            // below can count them as active.
            RemoveEventsThatEndedDuringOffline();
            // On a Reset the profile is already loaded: the events whose conditions pass now start
            // again. At load the conditions are still to be evaluated and report themselves.
            _userData.ConditionalTemplatesManager.Subscribe<GameEvent>(OnStatusUpdated, _userData.IsLoaded);
            // Dropped by Clear, so a Reset does not add a second timer subscription.
            ElrolixTimer.SubscribeForTimer(CHECK_OFFERS_PERIOD, CleanUpEndedOffersAndDurationEvents);
            
            // Clears what is already expired now instead of waiting one timer period.
            CleanUpEndedOffersAndDurationEvents();            
        }

        internal void Clear()
        {
            // Cleared first, so one-frame tasks still pending from StartEvent do nothing. The
            // SmartInfo lists are left as they are.
            _initialized = false;
            _userData.ConditionalTemplatesManager.Unsubscribe<GameEvent>(OnStatusUpdated);
            ElrolixTimer.UnsubscribeFromTimer(CHECK_OFFERS_PERIOD, CleanUpEndedOffersAndDurationEvents);
        }

        /// <summary>
        /// A passing condition starts the event only if it is not already active; a failing one
        /// stops it only for Conditions events, so other finish types outlive their condition.
        /// </summary>
        private void OnStatusUpdated(GameEvent gameEvent, bool passed)
        {
            var active = IsGameEventActive(gameEvent);
            if (passed)
            {
                if (!active)
                {
                    StartEvent(gameEvent);
                }
            }
            else
            {
                if (active)
                {
                    if (gameEvent.FinishType == EventFinishType.Conditions)
                    {
                        StopEvent(gameEvent);
                    }
                }
            }
        }
        
        private void RemoveEventsThatEndedDuringOffline()
        {
            // Calculate offline time
            var lastSession = _userData.Profile.IxvotraSystem.LastSession;
            // Seconds between the last session and now, as AddSeconds below uses the value in
            // seconds.
            var offlineTime = (int)IxvotraTime.GetServerTime() - lastSession;
            
            // Remove invalid events
            var gameEvents = _profile.SmartInfo.GameEvents;
            // Moves the admin date back by the offline time, to about the moment the last session
            // ended.
            var checkTime = IxvotraTime.GetAdminDate().AddSeconds(-offlineTime);
            for (int i = gameEvents.Count - 1; i >= 0; i--)
            {
                var gameEvent = gameEvents[i];
                // An event with less time left at that moment than the offline span ran out while
                // offline: with 3600 s offline and 600 s left, 600 < 3600 stops it. StopEvent does
                // not set the remembered condition result, unlike ForceStopEvent.
                if (gameEvent.GetSecondsLeftBeforeDeactivation(_userData, checkTime) < offlineTime)
                {
                    StopEvent(gameEvent);
                }
            }
        }

        public bool IsGameEventActive(GameEvent gameEvent)
        {
            // An event counts as active while any EventInfo in the profile refers to it.
            return GetGameEventInfo(gameEvent) != null;
        }
        
        public bool IsGameOfferActive(GameOffer gameOffer)
        {
            return GetGameOfferInfo(gameOffer) != null;
        }
        
        /// <summary>
        /// Linear search that returns the first EventInfo whose GameEvent equals the argument by
        /// ==, or null when none does.
        /// </summary>
        internal EventInfo GetGameEventInfo(GameEvent gameEvent)
        {
            foreach (var eventInfo in _profile.SmartInfo.GameEvents)
            {
                if (eventInfo.GameEvent == gameEvent)
                    return eventInfo;
            }
            
            return null;
        }
        
        internal OfferInfo GetGameOfferInfo(GameOffer gameOffer)
        {
            foreach (var offerInfo in _profile.SmartInfo.GameOffers)
            {
                if (offerInfo.GameOffer == gameOffer)
                    return offerInfo;
            }
            
            return null;
        }

        /// <summary>
        /// The EventInfo is added and the activation events are raised in this call. The offer,
        /// group or script starts a frame later, so this method has not yet set OfferInstanceId or
        /// ScriptInstance when handlers run.
        /// </summary>
        private void StartEvent(GameEvent gameEvent)
        {
            var session = _profile.GeneralInfo.Session;
            var newEvent = EventInfo.Instantiate(session);
            newEvent.GameEvent = gameEvent;
            _profile.SmartInfo.GameEvents.Add(newEvent);
            
            // An offer wins over an offer group, and a group over a script; each event starts at
            // most one of them.
            var gameOffer = gameEvent.GameOffer;
            if (gameOffer != null)
            {
                // Activation is deferred by one frame; the deferred work is dropped when the
                // manager was cleared or the event was stopped or reset in between.
                Tasks.WaitOneFrame(() =>
                {
                    if(!_initialized || !_profile.SmartInfo.GameEvents.Contains(newEvent))
                        return;
                    
                    // Starts with no discount, an empty node id and no attachments. The stored id
                    // lets CleanUpEvent deactivate the offer later.
                    newEvent.OfferInstanceId = ActivateOffer(gameOffer, 0, gameEvent.IxvotraId, "", null);
                });
            }
            else
            {
                var gameOfferGroup = gameEvent.GameOfferGroup;
                if (gameOfferGroup != null)
                {
                    Tasks.WaitOneFrame(() =>
                    {
                        if(!_initialized || !_profile.SmartInfo.GameEvents.Contains(newEvent))
                            return;
                        
                        // The group id goes into the same OfferInstanceId field; CleanUpEvent
                        // tells the two apart by trying offers first.
                        newEvent.OfferInstanceId = ActivateOfferGroup(gameOfferGroup, gameEvent.IxvotraId, null);
                    });
                }
                else if(gameEvent.Script != null)
                {
                    Tasks.WaitOneFrame(() =>
                    {
                        if(!_initialized || !_profile.SmartInfo.GameEvents.Contains(newEvent))
                            return;
                        
                        // The script gets the GameEvent under the key "GameEvent"; the returned
                        // instance is kept so CleanUpEvent can stop it.
                        newEvent.ScriptInstance = _userData.VsController.Run(gameEvent.Script, gameEvent.IxvotraId, null,
                            new Dictionary<string, object>{{"GameEvent", gameEvent}});
                    });
                }
            }
            
            NewEventActivatedEvent?.Invoke(_userData, newEvent);
            InternalEvents.SmartObjects.InvokeNewEventActivated(newEvent);
        }

        public bool HasGameOffer(string instanceId)
        {
            // Matches by instance id, not by GameOffer, so it tells apart several activations of
            // the same offer.
            var gameOffers = _profile.SmartInfo.GameOffers;
            for (var i = gameOffers.Count - 1; i >= 0; i--)
            {
                var offer = gameOffers[i];
                if (offer.InstanceId == instanceId)
                    return true;
            }

            return false;
        }
        
        public bool HasGameOfferGroup(string instanceId)
        {
            var gameOfferGroups = _profile.SmartInfo.GameOfferGroups;
            for (var i = gameOfferGroups.Count - 1; i >= 0; i--)
            {
                var offerGroup = gameOfferGroups[i];
                if (offerGroup.InstanceId == instanceId)
                    return true;
            }

            return false;
        }
        
        public string ActivateOffer(GameOffer gameOffer, float discount, string gameEventId, string nodeId, string[] attachments)
        {
            // The discount is passed by ref, so the product search may change it before it is
            // stored.
            var bestMatchProduct = gameOffer.GetTheBestFitProduct(ref discount);
            var session = _profile.GeneralInfo.Session;
            var newOffer = OfferInfo.Instantiate(session);
            newOffer.GameOffer = gameOffer;
            // With no fitting product, ProductId is null and the price falls back to 0.
            newOffer.ProductId = bestMatchProduct?.ProductId;
            // Rounds to the nearest whole number by adding 0.5 and truncating: 12.5 becomes 13 and
            // 12.4 becomes 12.
            newOffer.Discount = (int)(discount + 0.5f);
            newOffer.PriceElrolix = bestMatchProduct?.Price ?? 0.0f;
            newOffer.GameEvent = DataManager.GetModelByIxvotraId<GameEvent>(gameEventId);
            newOffer.NodeId = nodeId;
            // Status is Waiting when the offer is set to wait and Activated otherwise.
            newOffer.Status = gameOffer.Wait ? OfferStatus.Waiting : OfferStatus.Activated;
            newOffer.AttachmentsRaw = attachments;

            // The callback may run after this method returns. If the dynamic reward is null it
            // uses the store item's fixed reward; with no StoreItem no reward is set here.
            gameOffer.StoreItem?.GetDynamicReward(_userData, (reward) =>
            {
                if (reward != null)
                {
                    newOffer.Reward = reward;
                }
                else
                {
                    newOffer.Reward = gameOffer.StoreItem.Reward;
                }
            });
            
            // Added before the events are raised, so handlers already find the offer through
            // HasGameOffer or GetGameOfferInfo.
            _profile.SmartInfo.GameOffers.Add(newOffer);

            // A throwing handler does not undo the activation: the offer stays in the list and its
            // id is returned. The exception is logged and thrown again one frame later, outside
            // this call.
            try
            {
                NewOfferActivatedEvent?.Invoke(_userData, newOffer);
                InternalEvents.SmartObjects.InvokeNewOfferActivated(newOffer);
            }
            catch (Exception e)
            {
                Tasks.WaitOneFrame(() =>
                {
                    IxvotraLogger.Critical(e.Message + " : " + e.StackTrace);
                    throw e;
                });
            }
            
            return newOffer.InstanceId;
        }
        
        public string ActivateOfferGroup(GameOfferGroup gameOfferGroup, string gameEventId, string[] attachments)
        {
            var session = _profile.GeneralInfo.Session;
            var newOfferGroup = OfferGroupInfo.Instantiate(session);
            newOfferGroup.GameOfferGroup = gameOfferGroup;
            // Waiting when the group is set to wait, Activated otherwise, as for single offers.
            newOfferGroup.Status = gameOfferGroup.Wait ? OfferStatus.Waiting : OfferStatus.Activated;
            newOfferGroup.GameEvent = DataManager.GetModelByIxvotraId<GameEvent>(gameEventId);
            newOfferGroup.AttachmentsRaw = attachments;
            
            _profile.SmartInfo.GameOfferGroups.Add(newOfferGroup);

            try
            {
                InternalEvents.SmartObjects.InvokeNewOfferGroupActivated(newOfferGroup);
            }
            catch (Exception e)
            {
                Tasks.WaitOneFrame(() =>
                {
                    IxvotraLogger.Critical(e.Message + " : " + e.StackTrace);
                    throw e;
                });
            }
            
            return newOfferGroup.InstanceId;
        }

        /// <summary>
        /// Removes the first offer with this instance id and returns true; false when none matches,
        /// which lets CleanUpEvent try the group list next.
        /// </summary>
        public bool DeactivateOffer(string instanceId, bool wasPurchased)
        {
            var gameOffers = _profile.SmartInfo.GameOffers;
            for (var i = 0; i < gameOffers.Count; i++)
            {
                var offer = gameOffers[i];
                if (offer.InstanceId == instanceId)
                {
                    gameOffers.RemoveAt(i);
                    OfferDeactivatedEvent?.Invoke(_userData, offer, wasPurchased);
                    InternalEvents.SmartObjects.InvokeOfferDeactivated(offer, wasPurchased);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Same as DeactivateOffer for groups, but it raises only the internal event.
        /// </summary>
        public bool DeactivateOfferGroup(string instanceId, bool wasPurchased)
        {
            var offerGroups = _profile.SmartInfo.GameOfferGroups;
            for (var i = 0; i < offerGroups.Count; i++)
            {
                var offerGroup = offerGroups[i];
                if (offerGroup.InstanceId == instanceId)
                {
                    offerGroups.RemoveAt(i);
                    InternalEvents.SmartObjects.InvokeOfferGroupDeactivated(offerGroup, wasPurchased);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used by the timer when a Duration event runs out.
        /// </summary>
        public void ForceStopEvent(GameEvent gameEvent)
        {
            StopEvent(gameEvent);
            // After stopping, the remembered result is set to True so the event does not restart
            // at once while its condition still passes; it starts again only after the condition
            // has failed and then passes anew.
            _userData.ConditionsManager.ForceUpdateStatus(gameEvent.Condition, gameEvent, 
                    Models.SmartObjects.Conditions.PassType.True);
        }

        /// <summary>
        /// When no EventInfo is found, nothing is removed and only a critical log is written.
        /// </summary>
        private void StopEvent(GameEvent gameEvent)
        {
            var eventInfo = GetGameEventInfo(gameEvent);
            if (eventInfo != null)
            {
                StopEvent(eventInfo);
            }
            else
            {
                IxvotraLogger.Critical("EventInfo wasn't found: " + gameEvent?.IxvotraId);
            }
        }
        
        private void StopEvent(EventInfo eventInfo)
        {
            // Removed before cleanup, so deactivation handlers see the event as inactive.
            _profile.SmartInfo.GameEvents.Remove(eventInfo);
            CleanUpEvent(eventInfo);
        }

        private void CleanUpEvent(EventInfo eventInfo)
        {
            if (!string.IsNullOrEmpty(eventInfo.ScriptInstance))
            {
                _userData.VsController.StopScript(eventInfo.ScriptInstance);
            }

            // First remove
            if (!string.IsNullOrEmpty(eventInfo.OfferInstanceId))
            {
                // One id field holds either an offer or a group id; a miss in the offer list falls
                // back to groups, and a miss in both does nothing.
                if(!DeactivateOffer(eventInfo.OfferInstanceId, false))
                {
                    DeactivateOfferGroup(eventInfo.OfferInstanceId, false);
                }

            }
            
            // Then broadcast event
            EventDeactivatedEvent?.Invoke(_userData, eventInfo);
            // Raised after the linked offer or group is gone, so handlers see the final state.
            InternalEvents.SmartObjects.InvokeEventDeactivated(eventInfo);
        }

        public void SubscribeNewAnyPurchase(Action<UserData, PurchaseBase> callback)
        {
            // These pairs forward handlers straight to the payments manager's events; this class
            // raises none of them itself.
            _paymentsManager.NewAnyPurchaseEvent += callback;
        }        
        
        public void UnsubscribeNewAnyPurchase(Action<UserData, PurchaseBase> callback)
        {
            _paymentsManager.NewAnyPurchaseEvent -= callback;
        }
        
        public void SubscribeNewPurchase(Action<UserData, Data.SmartObjects.Purchase, PaymentInfo, PurchaseData> callback)
        {
            _paymentsManager.NewPurchaseEvent += callback;
        }        
        
        public void UnsubscribeNewPurchase(Action<UserData, Data.SmartObjects.Purchase, PaymentInfo, PurchaseData> callback)
        {
            _paymentsManager.NewPurchaseEvent -= callback;
        }
        
        public void SubscribeOfferPurchased(Action<UserData, OfferInfo, PaymentInfo, PurchaseData, bool> callback)
        {
            _paymentsManager.OfferPurchasedEvent += callback;
        }        
        
        public void UnsubscribeOfferPurchased(Action<UserData, OfferInfo, PaymentInfo, PurchaseData, bool> callback)
        {
            _paymentsManager.OfferPurchasedEvent -= callback;
        }
    }
}
