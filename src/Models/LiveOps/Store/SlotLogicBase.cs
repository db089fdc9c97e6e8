/*
 * Base for pluggable slot behaviour. Init stores the owning slot and its store item, and user data
 * is reached through that slot. The virtual hooks default to no item change, no subscriptions,
 * always available and zero wait.
 */
using Elrolix.Server;

namespace Elrolix.Models.LiveOps.Store
{
    public abstract class SlotLogicBase : BaseModel
    {
        protected Slot parentSlot;
        SmartObjects.StoreItem _storeItem = null;

        public virtual void Init(Slot slot, SmartObjects.StoreItem storeItem)
        {
            parentSlot = slot;
            _storeItem = storeItem;
        }

        internal UserData GetUserData()
        {
            return parentSlot?.GetUserData();
        }

        protected string GetStoreItemId()
        {
            return _storeItem?.IxvotraId;
        }

        /// <summary>
        /// Subclasses may replace the item the caller refers to; the base leaves it as given.
        /// </summary>
        public virtual void CheckStoreItemForOverload(ref SmartObjects.StoreItem storeItem)
        {
        }

        public virtual void Subscribe()
        {
        }

        public virtual void Unsubscribe()
        {
        }

        public virtual bool IsAvailable()
        {
            return true;
        }

        public virtual int GetSecondsLeftUntilAvailable()
        {
            return 0;
        }
    }
}
