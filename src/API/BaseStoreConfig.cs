/*
 * Holds store settings as a list of analytics configs. Each config is a string key map that a
 * subclass seeds with one identifier under its service's key. The constructor keeps the caller's
 * list reference and GetAnalyticsConfig returns that same list.
 */
#region

using System.Collections.Generic;
using Elrolix.API;

#endregion

namespace Elrolix.API
{
    public class BaseStoreConfig : IStoreConfig
    {
        private List<BaseAnalyticsConfig> _analyticsConfig;

        /// <summary>
        /// Leaves the list null, so GetAnalyticsConfig returns null rather than an empty list.
        /// </summary>
        public BaseStoreConfig() { }

        public BaseStoreConfig(List<BaseAnalyticsConfig> analyticsConfig)
        {
            _analyticsConfig = analyticsConfig;
        }

        public List<BaseAnalyticsConfig> GetAnalyticsConfig()
        {
            return _analyticsConfig;
        }
    }

    public class AmplitudeConfig: BaseAnalyticsConfig
    {
        public AmplitudeConfig(string deviceId)
        {
            _keys.Add("device_id", deviceId);
        }
    }

    public class AppsflyerConfig: BaseAnalyticsConfig
    {
        public AppsflyerConfig(string appsflyerId)
        {
            _keys.Add("appsflyerId", appsflyerId);
        }
    }

    public class BaseAnalyticsConfig
    {
        /// <summary>
        /// Starts empty so subclass constructors can Add to it; the keys constructor swaps in the
        /// caller's map instead.
        /// </summary>
        protected Dictionary<string, string> _keys = new Dictionary<string, string>();
        public Dictionary<string, string> GetKeys()
        {
            return _keys;
        }

        protected BaseAnalyticsConfig() {}
        protected BaseAnalyticsConfig(Dictionary<string, string> keys)
        {
            this._keys = keys;
        }
    }
}
