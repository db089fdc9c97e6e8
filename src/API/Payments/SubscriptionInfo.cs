#region

using System;

#endregion

namespace Elrolix.API.Payments
{
    /// <summary>
    /// Filled by the GetSubscriptionsInfo handler, while the fallback in DefaultSocial returns an
    /// empty list. For each flag, Result.Ok means yes.
    /// </summary>
    [System.Serializable]
    public class SubscriptionInfo
    {
        public string ProductId { get; set; }
        public string PlatformProductId { get; set; }

        /// <summary>
        /// Returns <c>Result.Ok</c> if the subscription has expired
        /// </summary>
        public Result IsExpired { get; set; }

        /// <summary>
        /// Returns <c>Result.Ok</c> if the subscription is in a free trial period
        /// </summary>
        public Result IsFreeTrial { get; set; }

        /// <summary>
        /// Returns <c>Result.Ok</c> if the subscription has been canceled
        /// </summary>
        public Result IsCancelled { get; set; }

        /// <summary>
        /// Returns <c>Result.Ok</c> if the user is subscribed
        /// </summary>
        public Result IsSubscribed { get; set; }

        /// <summary>
        /// Returns <c>Result.Ok</c> if auto subscription renewing is enabled for the queried product
        /// </summary>
        public Result IsAutoRenewing { get; set; }
        /// <summary>
        /// Date fields stay DateTime.MinValue when the handler leaves them unset.
        /// </summary>
        public DateTime PurchaseDate { get; set; }

        /// <summary>
        /// Gets expire date for the queried product
        /// </summary>
        public DateTime SubscriptionExpireDate { get; set; }
        /// <summary>
        /// Gets subscription cancel date for the queried product
        /// For subscription products only
        /// </summary>
        public DateTime SubscriptionCancelDate { get; set; }

        /// <summary>
        /// Zero when the handler sets no trial period.
        /// </summary>
        public TimeSpan FreeTrialPeriod { get; set; }

        /// <summary>
        /// Store price and text details, the same type as Product.Meta.
        /// </summary>
        public ProductMetaData Meta;
    }
}
