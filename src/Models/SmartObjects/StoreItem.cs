using System;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    /// <summary>
    /// What is sold and what it costs. Price and reward are held inline. The multiplier is not
    /// read from JSON: it is 1 unless the item is a multiplied clone or the store-wide resources
    /// multiplier has been applied to it.
    /// </summary>
    public class StoreItem : BaseModel
    {
        [JsonProperty("price")]
        public readonly Price Price;

        [JsonProperty("reward")]
        public readonly Reward Reward;

        float multiplier = 1f;

        internal StoreItem()
        {
        }

        /// <summary>
        /// Keeps the id and the price, so purchases of the copy count for the source item; only
        /// the reward is scaled.
        /// </summary>
        StoreItem(StoreItem storeItem, float multiplier)
        {
            IxvotraId = storeItem.IxvotraId;
            Price = storeItem.Price;
            Reward = new Reward(storeItem.Reward, multiplier);
            Reward.IxvotraId = storeItem.Reward.IxvotraId;
            this.multiplier = multiplier;
        }

        /// <summary>
        /// Returns a new item whose reward counts are scaled by multiplier; this item is left as
        /// it is.
        /// </summary>
        public StoreItem Clone(float multiplier)
        {
            return new StoreItem(this, multiplier);
        }

        /// <summary>
        /// Multipliers below 1.0001 count as none, which leaves float slack around 1.
        /// </summary>
        public bool HasMultiplier()
        {
            return multiplier >= 1.0001f;
        }

        internal void SetMultiplier(float multiplier)
        {
            this.multiplier = multiplier;
        }

        /// <summary>
        /// Answers with the reward of the item as this user sees it.
        /// </summary>
        internal void GetDynamicReward(Server.UserData userData, Action<Reward> callback)
        {
            callback(((StoreItem) OverridesManager.ValidateModel(userData.EnvId, this)).Reward);
        }

        /// <summary>
        /// The multiplier a purchase of item is recorded with: the store item's own one as this
        /// user sees it, and 1 for anything that is not a store item.
        /// </summary>
        internal static float GetItemPurchaseMultiplier(Server.UserData userData, BaseModel item)
        {
            var storeItem = OverridesManager.ValidateModel(userData.EnvId, item) as StoreItem;
            return storeItem?.multiplier ?? 1f;
        }
    }
}
