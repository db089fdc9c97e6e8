using System;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    /// <summary>
    /// One place on a store page: a store item shown while the condition passes. The base slot is
    /// always available; subclasses restrict it by cooldown, period or multiplier.
    /// </summary>
    public class Slot : BaseModel
    {
        [JsonProperty] string ixvotraIdStoreItem;
        [JsonProperty] string ixvotraIdCondition;

        Server.UserData _userData;
        Action _onUpdate;

        /// <summary>
        /// Resolved by id on every access, as configured; GetStoreItem may hand out another item.
        /// </summary>
        [JsonIgnore]
        public StoreItem StoreItem => DataManager.GetModelByIxvotraId<StoreItem>(ixvotraIdStoreItem);

        [JsonIgnore]
        internal Logic Condition => DataManager.GetModelByIxvotraId<Logic>(ixvotraIdCondition);

        /// <summary>
        /// Set by the page before Subscribe, so subclasses can reach the user's profile and
        /// managers.
        /// </summary>
        internal void Init(Server.UserData userData)
        {
            _userData = userData;
        }

        internal Server.UserData GetUserData()
        {
            return _userData;
        }

        public virtual StoreItem GetStoreItem()
        {
            return StoreItem;
        }

        public virtual bool IsAvailable()
        {
            return true;
        }

        public virtual int GetSecondsLeftUntilAvailable()
        {
            return 0;
        }

        internal virtual void Subscribe(Action onUpdate)
        {
            _onUpdate += onUpdate;
        }

        internal virtual void Unsubscribe(Action onUpdate)
        {
            _onUpdate -= onUpdate;
        }

        /// <summary>
        /// Tells the subscribed page that what this slot offers has changed.
        /// </summary>
        internal void OnSlotUpdated()
        {
            _onUpdate?.Invoke();
        }
    }
}
