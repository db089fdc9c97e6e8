/*
 * Keeps ad revenue statistics: lifetime totals, per-day totals, and a capped history of single ad
 * views with their server time. Each public property writes its field and pushes the new value to
 * the storage cache under _path plus the property name. AddAllParamsToCache registers those same
 * keys with setters that convert incoming values and assign them back through the properties.
 * TrackRevenue records one view and updates all four counters, OnDayChanged clears the daily ones,
 * and the period queries sum over the retained history.
 */
using Elrolix.Data;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    internal class AdInfo : BaseData
    {
        /// <summary>
        /// History cap, so the period queries only ever see the newest 200 views.
        /// </summary>
        private const int MAX_SAVED_ADS_COUNT = 200;

        [JsonProperty] private double revenue;
        [JsonProperty] private int count;

        [JsonProperty] private double revenueToday;
        [JsonProperty] private int countToday;

        /// <summary>
        /// Serialized as a plain array through SmartListConverter, with each entry using the short
        /// keys r and t.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<WatchedAdInfo>))]
        private SmartList<WatchedAdInfo> history;

        [JsonIgnore] public double Revenue
        {
            get => revenue;
            set
            {
                // The cache is updated only when UpdateValue returns true; with a null _cache only
                // the field changes.
                if (!UpdateValue(ref revenue, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Revenue), revenue);
            }
        }
        
        [JsonIgnore] public int Count
        {
            get => count;
            set
            {
                if (!UpdateValue(ref count, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Count), count);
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

        [JsonIgnore] public int CountToday
        {
            get => countToday;
            set
            {
                if (!UpdateValue(ref countToday, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(CountToday), countToday);
            }
        }


        protected override void InitParams()
        {
            base.InitParams();
            // history is passed to ValidateData after the base initialization has run.
            ValidateData(ref history);
        }

        internal void TrackRevenue(double revenue)
        {
            history.Add(new WatchedAdInfo()
            {
                Revenue = revenue,
                Time = (int)IxvotraTime.GetServerTime()
            });
            
            // Adding the 201st entry removes the oldest one through RemoveRange(0, 1), which keeps
            // the 200 newest in the order they were added.
            if (history.Count > MAX_SAVED_ADS_COUNT)
                history.RemoveRange(0, history.Count - MAX_SAVED_ADS_COUNT);

            // Totals are updated through the properties so each change also reaches the cache.
            Revenue += revenue;
            RevenueToday += revenue;
            Count++;
            CountToday++;
        }

        /// <summary>
        /// Only the daily counters are reset; lifetime totals and history are kept.
        /// </summary>
        internal void OnDayChanged()
        {
            CountToday = 0;
            RevenueToday = 0;
        }

        /// <summary>
        /// Instances made here run Init at once; a bare new AdInfo() does not.
        /// </summary>
        public static AdInfo Instantiate()
        {
            var result = new AdInfo();
            result.Init();
            return result;
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
			// Each setter converts the raw cached value with Utils and assigns it through the
			// property, so the same cache update path runs.
			AddCachedItem(path + nameof(Revenue), revenue, (newValue) => { Revenue = Utils.ToDouble(newValue); }, cache);
            AddCachedItem(path + nameof(Count), count, (newValue) => { Count = Utils.ToInt(newValue); }, cache);
            AddCachedItem(path + nameof(RevenueToday), revenueToday, (newValue) => { RevenueToday = Utils.ToDouble(newValue); }, cache);
            AddCachedItem(path + nameof(CountToday), countToday, (newValue) => { CountToday = Utils.ToInt(newValue); }, cache);
        }

        public double GetTotalRevenueInThePeriod(int startTime, int finishTime)
        {
            double result = 0;
            foreach (var h in history)
            {
                // Both bounds are inclusive: for a range of 100 to 200, entries at 100 and at 200
                // count and one at 201 does not.
                if (h.Time < startTime || h.Time > finishTime)
                    continue;

                result += h.Revenue;
            }
            
            return result;
        }
  
        public int GetTotalWatchedAdsInThePeriod(int startTime, int finishTime)
        {
            var result = 0;
            foreach (var h in history)
            {
                if (h.Time < startTime || h.Time > finishTime)
                    continue;

                result ++;
            }
            
            return result;
        }
        
        /// <summary>
        /// Private entry type; its one-letter JSON keys keep each stored history record short.
        /// </summary>
        private class WatchedAdInfo
        {
            [JsonProperty("r")] public double Revenue;
            [JsonProperty("t")] public  int Time;
        }
    }
}
