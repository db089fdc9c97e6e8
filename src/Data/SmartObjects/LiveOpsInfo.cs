/*
 * Stores daily-bonus progress and mirrors it into the storage cache. The active bonus is kept only
 * as an id and resolved through DataManager on each read. The two counters use the same
 * UpdateValue-then-cache pattern as the other info classes.
 */
using Elrolix.Models.LiveOps;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// Daily-bonus progress: the active bonus, how many of its rewards were collected and the
    /// admin time of the last collection (0 after a reset).
    /// </summary>
    internal class LiveOpsInfo : BaseData
    {
        [JsonProperty] private string ixvotraIdActiveDailyBonus;
        [JsonProperty] private int dailyRewardCollectTime;
        [JsonProperty] private int dailyRewardCollected;

        [JsonIgnore] public DailyBonus ActiveDailyBonus
        {
            get => DataManager.GetModelByIxvotraId<DailyBonus>(ixvotraIdActiveDailyBonus);
            set
            {
                // Compares the currently resolved model with the new one, so setting the same
                // bonus does nothing. Assigning null clears the id. SetDirty is called by hand
                // because only the id field changes, not through UpdateValue.
                if (ActiveDailyBonus == value)
                    return;

                ixvotraIdActiveDailyBonus = value?.IxvotraId;
                SetDirty();
                // The cache holds models by their id, as AddCachedItem registers them.
                _cache?.UpdateStorageValue(_path + nameof(ActiveDailyBonus), ixvotraIdActiveDailyBonus);
            }
        }

        [JsonIgnore] public int DailyRewardCollectTime
        {
            get => dailyRewardCollectTime;
            set
            {
                if (!UpdateValue(ref dailyRewardCollectTime, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(DailyRewardCollectTime), dailyRewardCollectTime);
            }
        }

        [JsonIgnore] public int DailyRewardCollected
        {
            get => dailyRewardCollected;
            set
            {
                if (!UpdateValue(ref dailyRewardCollected, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(DailyRewardCollected), dailyRewardCollected);
            }
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            // The restoring setter uses an as-cast, so any value that is not a DailyBonus, null
            // included, clears the active bonus.
            AddCachedItem(path + nameof(ActiveDailyBonus), ActiveDailyBonus, newValue => ActiveDailyBonus = newValue as DailyBonus, cache);
            AddCachedItem(path + nameof(DailyRewardCollectTime), dailyRewardCollectTime, newValue => DailyRewardCollectTime = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(DailyRewardCollected), dailyRewardCollected, newValue => DailyRewardCollected = Utils.ToInt(newValue), cache);
        }
    }
}
