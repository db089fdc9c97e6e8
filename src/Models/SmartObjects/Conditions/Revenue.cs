/*
 * A condition on a player's in-app or ad revenue, or on their purchase or ad-watch counts, over
 * the last Days days ending at the current server time. GetCurrentValue picks the metric from
 * Type, and Utils.Compare tests it against Value. Subscribe hooks the purchase event for in-app
 * types or the ad revenue event for ad types. The handlers only pass the UserData on to the base
 * OnUpdate for re-evaluation. Unsubscribe has to see the same Type to remove the same handler.
 */
using System;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using static Elrolix.LiveOps.Ads;
using Elrolix.Server;
using Elrolix.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects.Conditions
{
    public class Revenue : Base
    {
        [JsonProperty("type")]
        public readonly RevenueConditionType Type;
        [JsonProperty("value")]
        public readonly decimal Value;
        [JsonProperty("comparison")]
        public readonly ComparisonType Comparison;
        [JsonProperty("days")]
        public readonly int Days;

        public override PassType CanPass(IUserConditionEnvironment environment)
        {
            if (!Utils.Compare(GetCurrentValue(environment), Value, Comparison))
                return PassType.False;

            return PassType.True;
        }

        decimal GetCurrentValue(IUserConditionEnvironment environment)
        {
            int now = (int)IxvotraTime.GetServerTime();
            // Window start in seconds. With Days 7 and now at 1,000,000, it is 395,200; Days 0
            // makes start equal to now.
            int start = now - Days * 86400;

            switch (Type)
            {
                case RevenueConditionType.InAppRevenue:
                    // Revenue figures are cast to decimal explicitly, while counts are returned
                    // without a cast.
                    return (decimal)environment.ConditionData.Profile.Payments.GetTotalSpendInThePeriod(start, now);

                case RevenueConditionType.InAppsCount:
                    return environment.ConditionData.Profile.Payments.GetTotalPurchasesCountInThePeriod(start, now);

                case RevenueConditionType.AdsAllRevenue:
                    return (decimal)environment.ConditionData.Profile.AdsInfo.GetTotalRevenueInThePeriod(start, now);

                case RevenueConditionType.AdsAllWatched:
                    return environment.ConditionData.Profile.AdsInfo.GetTotalWatchedAdsInThePeriod(start, now);

                case RevenueConditionType.AdsRewardedRevenue:
                    return (decimal)environment.ConditionData.Profile.AdsInfo.GetRevenueInThePeriod(AdType.Rewarded, start, now);

                case RevenueConditionType.AdsRewardedWatched:
                    return environment.ConditionData.Profile.AdsInfo.GetWatchedAdsInThePeriod(AdType.Rewarded, start, now);

                case RevenueConditionType.AdsInterstitialRevenue:
                    return (decimal)environment.ConditionData.Profile.AdsInfo.GetRevenueInThePeriod(AdType.Interstitial, start, now);

                case RevenueConditionType.AdsInterstitialWatched:
                    return environment.ConditionData.Profile.AdsInfo.GetWatchedAdsInThePeriod(AdType.Interstitial, start, now);

                case RevenueConditionType.AdsCustomRevenue:
                    return (decimal)environment.ConditionData.Profile.AdsInfo.GetRevenueInThePeriod(AdType.Custom, start, now);

                case RevenueConditionType.AdsCustomWatched:
                    return environment.ConditionData.Profile.AdsInfo.GetWatchedAdsInThePeriod(AdType.Custom, start, now);
            }

            // A Type with no case counts as 0.
            return 0;
        }

        public override void Subscribe(IUserConditionEnvironment environment)
        {
            base.Subscribe(environment);

            switch (Type)
            {
                case RevenueConditionType.InAppRevenue:
                case RevenueConditionType.InAppsCount:
                    // Each Subscribe call adds the handler again, and each Unsubscribe removes one
                    // copy, so the two calls must be paired.
                    InternalEvents.SmartObjects.NewPurchaseEvent += OnUpdate;
                    break;

                case RevenueConditionType.AdsAllRevenue:
                case RevenueConditionType.AdsAllWatched:
                case RevenueConditionType.AdsRewardedRevenue:
                case RevenueConditionType.AdsRewardedWatched:
                case RevenueConditionType.AdsInterstitialRevenue:
                case RevenueConditionType.AdsInterstitialWatched:
                case RevenueConditionType.AdsCustomRevenue:
                case RevenueConditionType.AdsCustomWatched:
                    InternalEvents.Ads.TrackRevenueEvent += OnUpdate;
                    break;
            }
        }

        /// <summary>
        /// Adapts the ad revenue event signature. Type, revenue and placement are dropped, so an ad
        /// of any type triggers re-evaluation, even for the per-type metrics.
        /// </summary>
        private void OnUpdate(UserData userdata, AdType type, double revenue, string placement)
        {
            OnUpdate(userdata);
        }

        /// <summary>
        /// Adapts the purchase event signature, keeping only the user.
        /// </summary>
        private void OnUpdate(UserData userdata, Data.SmartObjects.Purchase purchase, PaymentInfo paymentinfo, PurchaseData purchaseinfo)
        {
            OnUpdate(userdata);
        }

        public override void Unsubscribe(IUserConditionEnvironment environment)
        {
            base.Unsubscribe(environment);

            // This case list must mirror the one in Subscribe; a Type handled only there would
            // leave its handler attached.
            switch (Type)
            {
                case RevenueConditionType.InAppRevenue:
                case RevenueConditionType.InAppsCount:
                    InternalEvents.SmartObjects.NewPurchaseEvent -= OnUpdate;
                    break;

                case RevenueConditionType.AdsAllRevenue:
                case RevenueConditionType.AdsAllWatched:
                case RevenueConditionType.AdsRewardedRevenue:
                case RevenueConditionType.AdsRewardedWatched:
                case RevenueConditionType.AdsInterstitialRevenue:
                case RevenueConditionType.AdsInterstitialWatched:
                case RevenueConditionType.AdsCustomRevenue:
                case RevenueConditionType.AdsCustomWatched:
                    InternalEvents.Ads.TrackRevenueEvent -= OnUpdate;
                    break;
            }
        }
    }
}
