/*
 * Defines the plain settings objects filled in before start-up. AppConfig adds connection, login,
 * platform, pre-init, user-data and launch-limit options to the callbacks, keys, environment and
 * update settings inherited from BaseAppConfig. These types only hold values and do no work of
 * their own.
 */
using System;
using Elrolix.SmartObjects;

namespace Elrolix
{
    public class NutakuConfig
    {
        public Action<Action<bool>> OnConfirmPurchase { get; set; }
    }

    public class UserDataOverride
    {
        /// <summary>
        /// Nullable, so leaving it null stays distinct from an explicit false.
        /// </summary>
        public bool? IsNewUser;
        public string InstallVersion;
    }

    public class AppConfig : BaseAppConfig
    {
        public bool OfflineMode { get; set; }

        /// <summary>
        /// Defaults to true unless the caller turns it off.
        /// </summary>
        public bool AutoLogin = true;
        /// <summary>
        /// Starts as Unknown until the caller sets a platform.
        /// </summary>
        public Constants.DevicePlatform DevicePlatform = Constants.DevicePlatform.Unknown;

        public PreInitType PreInit;

        public UserDataOverride UserDataOverride;
        
        public int LaunchTimeLimit;
    }

    public class InitProgress
    {
        public ElrolixInitStatus Status;
    }

    /// <summary>
    ///     Provides server configuration to the plugin.
    /// </summary>
    public abstract class BaseAppConfig
    {
        public Constants.Platform Platform { get; set; }

        /// <summary>
        ///     Called when content is up to date
        /// </summary>
        public Action<InitializedResponseData> OnReadyCallback { get; set; }

        /// <summary>
        ///     Called when new content is downloaded
        /// </summary>
        public Action<LoaderResponseData> OnContentUpdateCallback { get; set; }

        public Action<InitProgress> OnInitProgress { get; set; }
        public string ApiGameId { get; set; }
        public string PublicKey { get; set; }
        public Constants.Environment Environment { get; set; }

        public NutakuConfig NutakuConfig { get; set; }

        /// <summary>
        /// Field defaults (FullUpdate, 300, true) apply to every config unless the caller overrides
        /// them.
        /// </summary>
        public UpdateType UpdateType = Elrolix.UpdateType.FullUpdate;
        public int UpdatePeriod = 300; // 5 min
        public bool AutoManageItems = true;
        public string BranchName;
    }
}
