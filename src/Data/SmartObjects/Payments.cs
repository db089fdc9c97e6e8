/*
 * Keeps a user's real-money and soft purchase lists and derives spend figures from them.
 * AddPurchase and AddSoftPurchase are the only writers of the lists. The scalar statistics change
 * through setters that also push the new value to the storage cache, under the path given to
 * AddAllParamsToCache, whenever UpdateValue reports a change. AddAllParamsToCache registers those
 * scalars with setters, so a value coming from the cache flows back through the same properties.
 * Lookups scan the lists directly, and UpdateComfortablePayment reads the first GameConfig model
 * to pick a subset of prices and reduce it to one figure.
 */
using System.Collections.Generic;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// The user's purchase history and spend statistics. Item lookups (WasItemPurchased, counts,
    /// last time) cover real-money and soft purchases alike; product and spend lookups cover
    /// real-money purchases only. Times are server seconds and periods include both ends.
    /// </summary>
    public class Payments : BaseData
    {
        /// <summary>
        /// Real-money purchases in the order AddPurchase appended them; the backward scans below
        /// treat the end of the list as the newest entry.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<Purchase>))]
        private SmartList<Purchase> purchases;

        /// <summary>
        /// Soft purchases feed only the item lookups and GetSoftPurchaseByItemId; the spend
        /// statistics and period totals never read them.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(SmartListConverter<SoftPurchase>))]
        private SmartList<SoftPurchase> softPurchases;

        // 1 is the neutral multiplier, as IxvotraProfileManager.GetResourcesMultiplier assumes.
        [JsonProperty] private float resourcesMultiplier = 1f;
        /// <summary>
        /// Taken from the purchase most recently passed to AddPurchase, not the largest time seen.
        /// </summary>
        [JsonProperty] private int lastPaymentTime;
        [JsonProperty] private double totalSpend;
        [JsonProperty] private double maxPayment;
        [JsonProperty] private double comfortablePayment;

        [JsonIgnore] public SmartList<Purchase> Purchases => purchases;

        [JsonIgnore] public float ResourcesMultiplier
        {
            get => resourcesMultiplier;
            set
            {
                // When UpdateValue reports no change the cache is left alone; the same guard
                // repeats in every setter below.
                if (!UpdateValue(ref resourcesMultiplier, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(ResourcesMultiplier), resourcesMultiplier);
            }
        }

        [JsonIgnore] public int LastPaymentTime
        {
            get => lastPaymentTime;
            private set
            {
                if (!UpdateValue(ref lastPaymentTime, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(LastPaymentTime), lastPaymentTime);
            }
        }

        [JsonIgnore] public double TotalSpend
        {
            get => totalSpend;
            private set
            {
                if (!UpdateValue(ref totalSpend, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(TotalSpend), totalSpend);
            }
        }

        [JsonIgnore] public double MaxPayment
        {
            get => maxPayment;
            private set
            {
                if (!UpdateValue(ref maxPayment, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(MaxPayment), maxPayment);
            }
        }

        [JsonIgnore] private double ComfortablePayment
        {
            get => comfortablePayment;
            set
            {
                if (!UpdateValue(ref comfortablePayment, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(ComfortablePayment), comfortablePayment);
            }
        }

        protected override void InitParams()
        {
            base.InitParams();
            ValidateData(ref purchases);
            ValidateData(ref softPurchases);
        }

        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(Purchases), purchases, null, cache);
            // Cache values arrive as object and are converted with Utils, then go through the same
            // setters as a local write; Purchases is registered without a setter.
            AddCachedItem(path + nameof(ResourcesMultiplier), resourcesMultiplier, newValue => ResourcesMultiplier = Utils.ToFloat(newValue), cache);
            AddCachedItem(path + nameof(LastPaymentTime), lastPaymentTime, newValue => LastPaymentTime = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(TotalSpend), totalSpend, newValue => TotalSpend = Utils.ToDouble(newValue), cache);
            AddCachedItem(path + nameof(MaxPayment), maxPayment, newValue => MaxPayment = Utils.ToDouble(newValue), cache);
            AddCachedItem(path + nameof(ComfortablePayment), comfortablePayment, newValue => ComfortablePayment = Utils.ToDouble(newValue), cache);
        }

        /// <summary>
        /// Records a real-money purchase and updates the last payment time and the spend totals.
        /// </summary>
        internal void AddPurchase(Purchase purchase)
        {
            purchases.Add(purchase);
            LastPaymentTime = purchase.Time;
            // Read through the getter and written through the private setter, so the new total
            // also reaches the cache.
            TotalSpend += purchase.PriceUSD;
            // MaxPayment starts at 0, so the first purchase with a positive price sets it; after
            // that it is only ever raised.
            if (purchase.PriceUSD > MaxPayment)
                MaxPayment = purchase.PriceUSD;
        }

        internal void AddSoftPurchase(SoftPurchase purchase)
        {
            softPurchases.Add(purchase);
        }

        public bool WasItemPurchased(string itemIxvotraId)
        {
            // Relies on purchase times being above 0; a purchase stamped at 0 or earlier would
            // read as never bought.
            return GetLastTimePurchase(itemIxvotraId) != 0;
        }

        public bool WasProductPurchased(string productId)
        {
            return GetPurchaseByProductId(productId) != null;
        }

        /// <summary>
        /// 0 when the item was never bought.
        /// </summary>
        public int GetLastTimePurchase(string itemIxvotraId)
        {
            // Takes the largest Time over both lists: a real purchase at 100 and a soft one at 250
            // for the same item give 250.
            var result = 0;
            foreach (var p in purchases)
                if (p.Item == itemIxvotraId && p.Time > result)
                    result = p.Time;
            foreach (var p in softPurchases)
                if (p.Item == itemIxvotraId && p.Time > result)
                    result = p.Time;
            return result;
        }

        public int GetPurchasesCountSinceTime(string itemIxvotraId, int sinceTime)
        {
            // sinceTime itself counts, so a purchase at exactly sinceTime is included, from either
            // list.
            var result = 0;
            foreach (var p in purchases)
                if (p.Item == itemIxvotraId && p.Time >= sinceTime)
                    result++;
            foreach (var p in softPurchases)
                if (p.Item == itemIxvotraId && p.Time >= sinceTime)
                    result++;
            return result;
        }

        /// <summary>
        /// The latest purchase of the item that carries every given attachment; null or empty
        /// attachments match any purchase of the item.
        /// </summary>
        public Purchase GetPurchaseByItemId(string itemIxvotraId, string[] attachments = null)
        {
            // Walks from the end, so the match added last wins even if an earlier entry carries a
            // later Time.
            for (var i = purchases.Count - 1; i >= 0; i--)
            {
                var p = purchases[i];
                if (p.Item == itemIxvotraId && HasAttachments(p, attachments))
                    return p;
            }
            return null;
        }

        public SoftPurchase GetSoftPurchaseByItemId(string itemIxvotraId, string[] attachments = null)
        {
            for (var i = softPurchases.Count - 1; i >= 0; i--)
            {
                var p = softPurchases[i];
                if (p.Item == itemIxvotraId && HasAttachments(p, attachments))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// The latest purchase of the product.
        /// </summary>
        public Purchase GetPurchaseByProductId(string productId)
        {
            for (var i = purchases.Count - 1; i >= 0; i--)
            {
                if (purchases[i].ProductId == productId)
                    return purchases[i];
            }
            return null;
        }

        public int GetTotalPurchasesCountInThePeriod(int start, int end)
        {
            var result = 0;
            foreach (var p in purchases)
                if (p.Time >= start && p.Time <= end)
                    result++;
            return result;
        }

        public double GetTotalSpendInThePeriod(int start, int end)
        {
            double result = 0;
            foreach (var p in purchases)
                if (p.Time >= start && p.Time <= end)
                    result += p.PriceUSD;
            return result;
        }

        /// <summary>
        /// Works out the comfortable payment from the purchases the game config's ComfortPay
        /// check selects (the last Value payments, those of the last Value days, or all), leaving
        /// out its excluded store items: the median or the mean of their USD prices, 0 without
        /// any. Without a game config the stored value is kept.
        /// </summary>
        public void UpdateComfortablePayment()
        {
            // An unknown template gives null models, as NodeFindModel expects.
            var models = DataManager.GetModelsByTemplate(DataManager.GetClassName<GameConfig>());
            var check = models != null && models.Length > 0 ? ((GameConfig) models[0]).ComfortPay : null;
            if (check == null)
                return;

            // Only the DuringLastSeveralDays type uses this; a Value of 7 gives the current server
            // time minus seven days in seconds.
            var since = (int) IxvotraTime.GetServerTime() - check.Value * IxvotraTime.SECONDS_IN_A_DAY;
            var prices = new List<double>();
            // Newest first, so SeveralLastPayments can stop after Value payments.
            for (var i = purchases.Count - 1; i >= 0; i--)
            {
                var p = purchases[i];
                // Excluded items are skipped before the count check, so they never use up one of
                // the Value slots.
                if (check.ShouldExcludePayment(p.Item))
                    continue;
                // With a Value of 3 and five eligible purchases, the three added last are taken; a
                // Value of 0 or less takes none and gives 0.
                if (check.Type == ComfortPayCalculationType.SeveralLastPayments && prices.Count >= check.Value)
                    break;
                // Older entries are skipped one by one instead of ending the loop, so the result
                // does not depend on the list being in time order.
                if (check.Type == ComfortPayCalculationType.DuringLastSeveralDays && p.Time < since)
                    continue;
                prices.Add(p.PriceUSD);
            }

            // An empty selection resets the stored value to 0 instead of keeping the old one.
            if (prices.Count == 0)
            {
                ComfortablePayment = 0;
                return;
            }

            if (check.Formula == ComfortPayFormula.Mediana)
            {
                prices.Sort();
                // For the sorted prices 1, 2, 3, 5 middle is 2 and the result is (2 + 3) / 2 =
                // 2.5; for 1, 2, 3 it is prices[1] = 2.
                var middle = prices.Count / 2;
                ComfortablePayment = prices.Count % 2 == 1 ? prices[middle] : (prices[middle - 1] + prices[middle]) / 2;
            }
            else
            {
                // Every formula other than Mediana falls to the mean: the prices 1, 2, 3, 5 give
                // 11 / 4 = 2.75.
                double sum = 0;
                foreach (var price in prices)
                    sum += price;
                ComfortablePayment = sum / prices.Count;
            }
        }

        /// <summary>
        /// A purchase without attachments matches only a request without any.
        /// </summary>
        private static bool HasAttachments(PurchaseBase purchase, string[] attachments)
        {
            if (attachments == null || attachments.Length == 0)
                return true;
            if (purchase.AttachmentsRaw == null)
                return false;

            // Every requested attachment must be present; extra attachments on the purchase do not
            // stop a match.
            foreach (var attachment in attachments)
                if (!purchase.HasAttachment(attachment))
                    return false;
            return true;
        }
    }
}
