/*
 * Tracks ad revenue and watch counts and mirrors the scalar values into a storage cache. Revenue
 * goes through GetAdInfo to a per-type AdInfo record and always into the two running totals. On a
 * new day, today's total is cleared and each record is told that the day has changed. Period
 * queries either ask one record or add the three together. Each scalar setter writes its field
 * through UpdateValue and pushes a change to the cache under _path plus the property name, the key
 * AddAllParamsToCache registers.
 */
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;
using static Elrolix.LiveOps.Ads;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// Ad statistics: revenue totals, one AdInfo per ad type, the interstitial period the game
    /// keeps here and the ads watched towards store items priced in ads.
    /// </summary>
    internal class AdsInfo : BaseData
    {
        [JsonProperty] private float interstitialAdsPeriod;
        [JsonProperty] private double revenueToday;
        [JsonProperty] private double revenueTotal;

        [JsonProperty] private AdInfo rewarded;
        [JsonProperty] private AdInfo interstitial;
        [JsonProperty] private AdInfo custom;

        [JsonProperty]
        [JsonConverter(typeof(SmartDictConverter<string, int>))]
        private SmartDict<string, int> storeItemsAds;

        [JsonIgnore] public float InterstitialAdsPeriod
        {
            get => interstitialAdsPeriod;
            set
            {
                // _cache may be null, and then only the field changes.
                if (!UpdateValue(ref interstitialAdsPeriod, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(InterstitialAdsPeriod), interstitialAdsPeriod);
            }
        }

        [JsonIgnore] public double RevenueToday
        {
            get => revenueToday;
            set
            {
                if (!UpdateValue(ref revenueToday, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(RevenueToday), revenueToday);
            }
        }

        [JsonIgnore] public double RevenueTotal
        {
            get => revenueTotal;
            set
            {
                if (!UpdateValue(ref revenueTotal, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(RevenueTotal), revenueTotal);
            }
        }

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref rewarded);
            ValidateData(ref interstitial);
            ValidateData(ref custom);
            ValidateData(ref storeItemsAds);
        }

        /// <summary>
        /// Each key here must match the one its setter uses. Scalars get a setter that converts the
        /// raw cache value. The three AdInfo records get no setter, so the cache never assigns them
        /// back. storeItemsAds is not registered at all.
        /// </summary>
        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(InterstitialAdsPeriod), interstitialAdsPeriod, newValue => InterstitialAdsPeriod = Utils.ToFloat(newValue), cache);
            AddCachedItem(path + nameof(RevenueToday), revenueToday, newValue => RevenueToday = Utils.ToDouble(newValue), cache);
            AddCachedItem(path + nameof(RevenueTotal), revenueTotal, newValue => RevenueTotal = Utils.ToDouble(newValue), cache);
            AddCachedItem(path + "Rewarded", rewarded, null, cache);
            AddCachedItem(path + "Interstitial", interstitial, null, cache);
            AddCachedItem(path + "Custom", custom, null, cache);
        }

        /// <summary>
        /// AdType.None has no record of its own and counts only in the totals.
        /// </summary>
        private AdInfo GetAdInfo(AdType type)
        {
            switch (type)
            {
                case AdType.Rewarded:
                    return rewarded;
                case AdType.Interstitial:
                    return interstitial;
                case AdType.Custom:
                    return custom;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Example: TrackRevenue(Rewarded, 0.05) adds 0.05 to the rewarded record, to RevenueTotal
        /// and to RevenueToday, each total through its setter. With AdType.None only the two totals
        /// move.
        /// </summary>
        internal void TrackRevenue(AdType type, double revenue)
        {
            GetAdInfo(type)?.TrackRevenue(revenue);
            RevenueTotal += revenue;
            RevenueToday += revenue;
        }

        /// <summary>
        /// RevenueTotal carries over across days; only today's total is zeroed.
        /// </summary>
        internal void OnDayChanged()
        {
            rewarded.OnDayChanged();
            interstitial.OnDayChanged();
            custom.OnDayChanged();
            RevenueToday = 0;
        }

        public double GetRevenueInThePeriod(AdType type, int start, int end)
        {
            return GetAdInfo(type)?.GetTotalRevenueInThePeriod(start, end) ?? 0;
        }

        public int GetWatchedAdsInThePeriod(AdType type, int start, int end)
        {
            return GetAdInfo(type)?.GetTotalWatchedAdsInThePeriod(start, end) ?? 0;
        }

        /// <summary>
        /// Sums only the three records, so revenue tracked with AdType.None is counted in
        /// RevenueTotal but never in these period sums.
        /// </summary>
        public double GetTotalRevenueInThePeriod(int start, int end)
        {
            return rewarded.GetTotalRevenueInThePeriod(start, end)
                   + interstitial.GetTotalRevenueInThePeriod(start, end)
                   + custom.GetTotalRevenueInThePeriod(start, end);
        }

        public int GetTotalWatchedAdsInThePeriod(int start, int end)
        {
            return rewarded.GetTotalWatchedAdsInThePeriod(start, end)
                   + interstitial.GetTotalWatchedAdsInThePeriod(start, end)
                   + custom.GetTotalWatchedAdsInThePeriod(start, end);
        }

        /// <summary>
        /// Counts one more ad watched towards a store item whose price is a number of ads.
        /// </summary>
        public void AdWasWatchedForStoreItem(StoreItem storeItem)
        {
            // Goes through the SmartDict indexer or Add, so every count change marks the
            // dictionary dirty. Example: the first ad stores 1, and a later ad turns 2 into 3.
            var id = storeItem.IxvotraId;
            if (storeItemsAds.TryGetValue(id, out var count))
                storeItemsAds[id] = count + 1;
            else
                storeItemsAds.Add(id, 1);
        }

        /// <summary>
        /// A store item with no watched ads reads as 0.
        /// </summary>
        internal int GetWatchedAdsForStoreItem(StoreItem storeItem)
        {
            return storeItemsAds.TryGetValue(storeItem.IxvotraId, out var count) ? count : 0;
        }

        /// <summary>
        /// Starts the count over once the ads were spent on the store item.
        /// </summary>
        internal void ResetWatchedAdsForStoreItem(StoreItem storeItem)
        {
            // After this, GetWatchedAdsForStoreItem returns 0 until the next ad is watched.
            storeItemsAds.Remove(storeItem.IxvotraId);
        }
    }
}
