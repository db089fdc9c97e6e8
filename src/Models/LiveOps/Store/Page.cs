/*
 * Tracks which store slots on a page currently pass their conditions, and tells listeners when
 * that set changes. Init subscribes each slot's condition to the ConditionsManager, which reports
 * back through ConditionPassed and ConditionFailed. Init also hooks slot updates and the store
 * multiplier event. Clear undoes all of these. Clear has to run before Init is called again,
 * because += on the static multiplier event would otherwise add a second handler. Notifications go
 * through InvokeOnUpdateOnce, which merges every request made before the next frame into a single
 * update.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elrolix.Data.SmartObjects;
using Elrolix.Localization;
using Elrolix.Models.SmartObjects;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    public class Page : BaseModel, IConditionsListener
    {
        /// <summary>
        /// Slot ids from the data; the Content getter resolves them into content.
        /// </summary>
        [JsonProperty] string[] ixvotraIdContent;
        Slot[] content;

        [JsonProperty] string ixvotraIdCondition;

        [JsonIgnore]
        internal Slot[] Content
        {
            get
            {
                // Built once from the ids on first access, so later changes to ixvotraIdContent are
                // not picked up. A null id list gives an empty array.
                if (content == null)
                {
                    if (ixvotraIdContent == null)
                        return content = Array.Empty<Slot>();

                    content = new Slot[ixvotraIdContent.Length];
                    for (int i = 0; i < ixvotraIdContent.Length; ++i)
                        content[i] = DataManager.GetModelByIxvotraId<Slot>(ixvotraIdContent[i]);
                }
                return DataManager.ValidateListOfDocuments(content);
            }
            private set
            {
                content = value;
            }
        }

        [JsonIgnore]
        internal SmartObjects.Conditions.Logic Condition => DataManager.GetModelByIxvotraId<SmartObjects.Conditions.Logic>(ixvotraIdCondition);

        [JsonProperty("name"), JsonConverter(typeof(LocalizedStringConverter))] public readonly LocalizedString Name;

        /// <summary>
        /// Slots whose condition has passed. ConditionPassed adds to it and ConditionFailed removes
        /// from it. Once a store config is set, it is kept in Content order.
        /// </summary>
        List<Slot> activeSlots = new List<Slot>();
        public List<Slot> ActiveSlots => DataManager.ValidateListOfDocuments(activeSlots);

        /// <summary>
        /// Set by Init and cleared by Clear. While it is null, condition changes still edit
        /// activeSlots, but they neither sort the list nor send an update.
        /// </summary>
        GameStoreBase _storeConfig;

        public event Action<GameStoreBase, Page> OnStorePageUpdatedEvent;

        internal void Init(Server.UserData userData, GameStoreBase storeConfig)
        {
            foreach (var slot in Content)
            {
                if (slot != null)
                {
                    // The page is passed as the listener and the slot as the data object, which
                    // comes back to ConditionPassed and ConditionFailed.
                    userData.ConditionsManager.Subscribe(slot.Condition, slot, this,
                        SmartObjects.Conditions.PassType.False);
                    slot.Init(userData);
                    slot.Subscribe(OnUpdated);
                }
            }

            // This is assigned only after the loop above. Any ConditionPassed call made while the
            // slots subscribe therefore fills activeSlots without sorting it or queuing an update.
            _storeConfig = storeConfig;

            InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent += OnStoreResourcesMultiplierChanged;
        }

        /// <summary>
        /// Only a SmartConfig reacts. An update is queued if at least one active slot's store item
        /// can be multiplied; otherwise the change is ignored.
        /// </summary>
        private void OnStoreResourcesMultiplierChanged(float multiplier)
        {
            if (_storeConfig is SmartConfig)
            {
                var smartConfig = _storeConfig as SmartConfig;
                bool containsElements = false;

                foreach (var slot in activeSlots)
                {
                    if (smartConfig.CanMultiplyStoreItem(slot.StoreItem))
                    {
                        containsElements = true;
                        break;
                    }
                }

                if (containsElements)
                    OnUpdated();
            }
        }

        internal void Clear(ConditionsManager conditionsManager)
        {
            _storeConfig = null;

            foreach (var slot in Content)
            {
                if (slot != null)
                {
                    conditionsManager.Unsubscribe(slot, this);
                    slot.Unsubscribe(OnUpdated);
                }
            }
            activeSlots.Clear();
            // A notification still pending from before the teardown is dropped.
            Tasks.StopTaskRemotely(invokeTask);
            invokeTask = null;

            InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent -= OnStoreResourcesMultiplierChanged;
        }

        /// <summary>
        /// A slot already in the list is ignored. When a store config is present, the list is
        /// rebuilt in Content order and an update is queued.
        /// </summary>
        public void ConditionPassed(object data)
        {
            if (data is Slot slot && !activeSlots.Contains(slot))
            {
                activeSlots.Add(slot);
                if (_storeConfig != null)
                {
                    SortActiveSlots();
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// Walks Content and keeps the slots found in the old activeSlots, so the result follows
        /// page order, not the order in which conditions passed. For example, Content [A,B,C] with
        /// C passing and then A gives [A,C]. Active slots that are not in Content are dropped.
        /// </summary>
        void SortActiveSlots()
        {
            List<Slot> newActiveSlots = new List<Slot>();
            foreach (var slot in Content)
            {
                if (IsSlotActive(slot))
                    newActiveSlots.Add(slot);
            }

            activeSlots = newActiveSlots;
        }

        bool IsSlotActive(Slot slot)
        {
            return activeSlots.Contains(slot);
        }

        /// <summary>
        /// Removing a slot that is not active leaves the list unchanged. An update is still queued
        /// when a store config is set.
        /// </summary>
        public void ConditionFailed(object data)
        {
            if (data is Slot slot)
            {
                activeSlots.Remove(slot);
                if (_storeConfig != null)
                    OnUpdated();
            }
        }

        private void OnUpdated()
        {
            InvokeOnUpdateOnce();
        }

        /// <summary>
        /// Non-null while a one-frame notification is pending; further update requests return early
        /// until it fires.
        /// </summary>
        CancellationTokenSource invokeTask = null;

        void InvokeOnUpdateOnce()
        {
            if (invokeTask != null)
                return;

            // The callback clears invokeTask before raising the events, so an update requested
            // from inside a listener schedules a new frame. The callback reads _storeConfig when
            // it fires, not when it was scheduled.
            invokeTask = Tasks.WaitOneFrame(() =>
            {
                invokeTask = null;
                InternalEvents.Store.InvokeStorePageUpdated(_storeConfig, this);
                OnStorePageUpdatedEvent?.Invoke(_storeConfig, this);
            });
        }
    }
}
