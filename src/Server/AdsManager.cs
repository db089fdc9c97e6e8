using static Elrolix.LiveOps.Ads;

namespace Elrolix.Server
{
    /// <summary>
    /// Per-user ad revenue tracker: books each reported ad into the profile's ad statistics and
    /// then raises the revenue event, so its listeners read totals that already include it.
    /// </summary>
    internal class AdsManager
    {
        private readonly UserData _userData;

        public AdsManager(UserData userData)
        {
            _userData = userData;
        }

        public void TrackRevenue(AdType type, double revenue, string placement)
        {
            _userData.Profile.AdsInfo.TrackRevenue(type, revenue);
            InternalEvents.Ads.InvokeTrackRevenue(_userData, type, revenue, placement);
        }

        /// <summary>
        /// Holds no subscriptions; the statistics live in the profile.
        /// </summary>
        public void Clear()
        {
        }
    }
}
