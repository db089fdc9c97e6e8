/*
 * Holds one user's loaded profile and the managers built from it, and is the environment those
 * managers, condition checks and scripts receive. Init creates a fresh condition data holder, lets
 * Storage preload smart objects, then loads the profile asynchronously. On success InitProfile
 * refreshes profile fields, subscribes to profile, language and timer events, creates and
 * initialises the managers in a fixed order and applies any day change; only then does the ready
 * callback run and IsLoaded turn true. SetProfile and Clear undo and redo those subscriptions, and
 * the saved tokens let this user's session be put back on the API.
 */
#nullable enable
using System.Collections.Generic;
using Elrolix.API;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models;
using Elrolix.Models.LiveOps.Store;
using Elrolix.Models.SmartObjects.Analytics;
using Elrolix.SmartObjects;
using Elrolix.SmartObjects.Analytics;
using Elrolix.VisualScripting;

namespace Elrolix.Server
{
    /// <summary>
    /// Equality and hashing use only the user id, so two instances for the same user compare equal.
    /// </summary>
    internal class UserData : IUserConditionEnvironment, IUserScriptEnvironment
    {
        /// <summary>
        /// Period passed to ElrolixTimer; each tick adds 1 to PlayTime, so the two must stay in
        /// step.
        /// </summary>
        private const int PLAY_TIME_TIMER_PERIOD = 1;

        /// <summary>
        /// Reads through userInfo, so ChangeUserId shows here and in EnvId and GetHashCode at once.
        /// </summary>
        public string UserId => userInfo.UserId;

        /// <summary>
        /// These return null until the profile has loaded and InitManagers has created the
        /// managers.
        /// </summary>
        public IxvotraProfile Profile => conditionData.Profile;
        public ConditionsManager ConditionsManager => _conditionsManager;
        public AbTestsManager AbTestsManager => conditionData.AbTestsManager;
        public SegmentsManager SegmentsManager => conditionData.SegmentsManager;
        public global::Elrolix.SmartObjects.Manager SmartManager => conditionData.SmartManager;
        public global::Elrolix.VisualScripting.IScriptSmartManager SmartManagerScript => conditionData.SmartManager;
        public AdsManager AdsManager => _adsManager;
        public VisualScripting.Controller VsController => _vsController;
        public OverridesManager OverridesManager => _overridesManager;
        public StoreManager StoreManager => _storeManager;
        public DailyBonusManager DailyBonusManager => _dailyBonusManager;
        public InventoryManager InventoryManager => conditionData.InventoryManager;
        public UserConditionData ConditionData => conditionData; // IEnv
        public ConditionalTemplatesManager ConditionalTemplatesManager => _conditionalTemplatesManager;
        public SingletonsManager SingletonsManager => _singletonsManager;
        public string AppVersion => userInfo.AppVersion;
        public string EngineVersion => userInfo.EngineVersion;
        public int PlatformId => userInfo.PlatformId;
        public int ElrolixPlatform => userInfo.ElrolixPlatform;
        public global::Elrolix.Models.Core.Language Language => userInfo.Language;
        public string DeviceId => userInfo.DeviceId;
        public bool IsLoaded => isLoaded;
        
        /// <summary>
        /// Identity and client details from the creator; ChangeUserId is the only code here that
        /// changes a field afterwards.
        /// </summary>
        internal class UserInfo
        {
            public string CustomId;
            public string UserId;
            public string DeviceId;
            public string AppVersion;
            public string EngineVersion;
            public int PlatformId;
            public int ElrolixPlatform;
            public global::Elrolix.Models.Core.Language Language;
        }

        private readonly UserInfo userInfo;
        
        private AdsManager _adsManager;
        private OverridesManager _overridesManager;
        private VisualScripting.Controller _vsController;
        private StoreManager _storeManager;
        private ConditionsManager _conditionsManager;
        private ConditionalTemplatesManager _conditionalTemplatesManager;
        private SingletonsManager _singletonsManager;
        private DailyBonusManager _dailyBonusManager;
        private AssetsManager _assetsManager;

        /// <summary>
        /// Replaced by each Init; Clear and SetProfile keep the same instance and only change its
        /// contents.
        /// </summary>
        private UserConditionData conditionData;
        /// <summary>
        /// Set only after a successful load, once the ready callback has returned; nothing here
        /// resets it.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Copies of the API tokens, filled only by SaveTokens, so this user's session can be
        /// restored later.
        /// </summary>
        private string authToken;
        private string authRefreshToken;

        public UserData(UserInfo userInfo)
        {
            this.userInfo = userInfo;
        }

        public void Init(System.Action<IxvotraProfile, string?>? readyCallback, bool skipServerLoading)
        {
            // Created before the load starts, so the async callback has a holder to write the
            // profile into.
            conditionData = new UserConditionData();

            if (Storage.OnPreloadAllSmartObjects != null)
            {
                // The hook is optional; when it is unset the profile load goes ahead without
                // preloading.
                Storage.OnPreloadAllSmartObjects(UserId, skipServerLoading);
            }
            // The load may finish later; callers learn the outcome only through readyCallback.
            LoadSystemProfile(readyCallback, skipServerLoading);
        }

        public string AccessToken => this.authToken;
        
        public void SaveTokens()
        {
            this.authToken = ElrolixApi.GetAccessToken();
            this.authRefreshToken = ElrolixApi.GetRefreshToken();
        }
        
        public void ApplyTokensAndUser()
        {
            // Pushes the saved tokens and the current id back to the API, e.g. when switching back
            // to this user.
            ElrolixApi.SetAccessTokenAndUserId(this.authToken, this.UserId, this.authRefreshToken);
        }

        internal void ChangeUserId(string userId)
        {
            // Storage and conditions get both the old and the new id before userInfo changes,
            // because UserId still returns the old id until the assignment.
            SmartStorage.ChangeUserId(UserId, userId);
            _conditionsManager.UpdateUserId(UserId, userId);
            this.userInfo.UserId = userId;
            // Reads the tokens back from ElrolixApi after the user change, so ApplyTokensAndUser
            // later restores them alongside the new id.
            SaveTokens();
        }

        private void LoadSystemProfile(System.Action<IxvotraProfile, string?>? readyCallback, bool skipServerLoading)
        {
            // skipServerLoading is passed on unchanged to the storage load.
            SmartStorage.LoadSmartObject<IxvotraProfile>(UserId, response =>
                {
                    if (response.Success)
                    {
                        // The profile is set and fully initialised before readyCallback runs, so
                        // the callback can already use the managers.
                        conditionData.Profile = response.Data;
                        InitProfile();
                        readyCallback?.Invoke(conditionData.Profile, null);
                        isLoaded = true;
                    }
                    else
                    {
                        // On failure the profile stays unset, IsLoaded stays false and the
                        // callback gets null with the error message.
                        readyCallback?.Invoke(null, response.Error.Message);
                    }
                }, skipServerLoading
            );
        }


        public void SetProfile(IxvotraProfile profile)
        {
            // The earlier profile's handlers and managers are cleared first, so InitProfile
            // subscribes them once for the new one.
            Clear();
            conditionData.Profile = profile;
            InitProfile();
            // The store manager updated here is the one InitProfile has just created.
            _storeManager.Update();
        }

        private void InitProfile()
        {
            // Copies the profile id into GeneralInfo before anything else reads the profile.
            SynchProfileId(false);
            // While content is updating, the session info and payment refresh are skipped.
            if (!Storage.IsUpdatingContent)
            {
                Profile.GeneralInfo.UpdateInfo(Profile.IxvotraSystem.LastSession);
                Profile.Payments.UpdateComfortablePayment();
            }

            RefreshDerivedTimes();

            // Later changes to the system part of the profile copy the id again.
            Profile.IxvotraSystem.SubscribeForChanges(SynchProfileId);
            global::Elrolix.Localization.Manager.SubscribeOnLocalizationChanged(OnLocalizationChanged);

            InternalEvents.SmartObjects.InvokeIxvotraProfileInitialized(Profile);

            UpdateTimers();
            InitManagers();
            // Runs last, with the managers in place, so a new admin day is applied with them
            // present.
            OnDayChanged();
        }

        private void SynchProfileId(bool canWait)
        {
            Profile.GeneralInfo.ProfileId = Profile.IxvotraSystem.ProfileId;
        }

        private void UpdateTimers()
        {
            ElrolixTimer.SubscribeForDayChanged(OnDayChanged);
            ElrolixTimer.SubscribeForTimer(PLAY_TIME_TIMER_PERIOD, UpdateTimeParametersInProfile);
        }

        private void ClearTimers()
        {
            ElrolixTimer.UnsubscribeFromDayChanged(OnDayChanged);
            ElrolixTimer.UnsubscribeFromTimer(PLAY_TIME_TIMER_PERIOD, UpdateTimeParametersInProfile);
        }

        private void UpdateTimeParametersInProfile()
        {
            // Adds one on each tick and refreshes the derived times on the same tick.
            this.conditionData.Profile.GeneralInfo.PlayTime += 1;
            RefreshDerivedTimes();
        }

        private void RefreshDerivedTimes()
        {
            var gi = conditionData.Profile.GeneralInfo;

            // A profile with no first login time yet gets no derived times at all.
            if (gi.FirstLoginTime <= 0)
                return;

            var payments = conditionData.Profile.Payments;

            // -1 marks a user with no purchases.
            if (payments.Purchases.Count == 0)
            {
                // A user never made a payment
                gi.TimeSincePurchase = -1;
            }
            else if (gi.TimeSincePurchase >= -0.001f && payments.LastPaymentTime > 0)
            {
                // A user has been paid at least once
                gi.TimeSincePurchase = (int) IxvotraTime.GetServerTime() - payments.LastPaymentTime;
            }

            // Refreshed on every call once a first login time exists, whatever the purchase state.
            gi.TimeSinceInstall = gi.GetTimeSinceInstallNow();
        }
        
        private void OnLocalizationChanged(string code)
        {
            // Writes only when the profile and GeneralInfo exist and the code differs, so the
            // language actually applied, including an "en" fallback, is what the profile keeps.
            if (Profile is {GeneralInfo: { }} && Profile.GeneralInfo.GameLocalization != code)
            {
                Profile.GeneralInfo.GameLocalization = code;
            }
        }

        private void InitManagers()
        {
            var profile = conditionData.Profile;
            // Same -1 marker as RefreshDerivedTimes, set before any manager reads the profile.
            if (profile.Payments.Purchases.Count == 0)
            {
                profile.GeneralInfo.TimeSincePurchase = -1;
            }

            // Every manager is constructed first and initialised in a second pass, so when one
            // Init runs, all the other manager properties already return an instance.
            _conditionalTemplatesManager = new ConditionalTemplatesManager(this);
            _singletonsManager = new SingletonsManager(this);
            
            _conditionsManager = new ConditionsManager(this);
            conditionData.AbTestsManager = new AbTestsManager(this);
            conditionData.SegmentsManager = new SegmentsManager(this);
            _vsController = new VisualScripting.Controller(this);
            // The inventory manager is created after the segments manager and before the smart
            // manager, with currencies registered before items.
            CreateInventory();
            conditionData.SmartManager = new global::Elrolix.SmartObjects.Manager(this);
            _adsManager = new AdsManager(this);
            _overridesManager = new OverridesManager(this);
            _dailyBonusManager = new DailyBonusManager(this);
            _storeManager = StoreManager.Create(this);
            _assetsManager = new AssetsManager(this);

            conditionData.AbTestsManager.Init();
            conditionData.SegmentsManager.Init();
            conditionData.SmartManager.Init();
            _overridesManager.Init();
            _vsController.Init();
            // The smart manager's setup is split around the script controller's Init; moving
            // either call changes what is ready when the other runs.
            conditionData.SmartManager.FinishInitAfterVisualScripting();
            _storeManager.Init();
            _dailyBonusManager.Init();
            _singletonsManager.Init();
            _conditionalTemplatesManager.Init();
            _assetsManager.Init();
        }

        private void CreateInventory()
        {
            conditionData.InventoryManager = new InventoryManager(this);
            conditionData.InventoryManager.RegisterInventory(Profile.Inventories.Currencies);
            conditionData.InventoryManager.RegisterInventory(Profile.Inventories.Items);
        }

        private void OnDayChanged()
        {
            // Returns early when no profile is set.
            if (conditionData.Profile == null)
                return;

            var newDay = IxvotraTime.GetAdminDay();
            // Only a later admin day is applied; an equal or earlier one, e.g. 5 when CurrentDay
            // is 5, does nothing.
            if (newDay <= conditionData.Profile.GeneralInfo.CurrentDay)
                return;

            conditionData.Profile.OnDayChanged(newDay);
        }

        public void Clear()
        {
            // Undoes the subscriptions made by InitProfile. The managers are cleared in a
            // different order from the one they were set up in.
            global::Elrolix.Localization.Manager.UnsubscribeOnLocalizationChanged(OnLocalizationChanged);
            ClearTimers();
            _conditionsManager?.Clear();
            // The profile's change handler is removed only when a profile is set; ?. also skips
            // managers that have not been created yet.
            conditionData.Profile?.IxvotraSystem.UnsubscribeFromChanges(SynchProfileId);
            conditionData.AbTestsManager?.Clear();
            conditionData.SegmentsManager?.Clear();
            conditionData.SmartManager?.Clear();
            _conditionalTemplatesManager?.Clear();
            _singletonsManager?.Clear();
            _adsManager?.Clear();
            _storeManager?.Clear();
            _overridesManager?.Clear();
            _dailyBonusManager?.Clear();
            _vsController?.Clear();
            conditionData.InventoryManager?.Clear();
            _assetsManager?.Clear();
        }
        
        /// <summary>
        /// The environment id is the user id, which Equals compares.
        /// </summary>
        public string EnvId => this.UserId;

        public override int GetHashCode()
        {
            // Agrees with Equals, which also compares by user id; changing the id changes the
            // hash.
            return UserId.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            // Any object that is not a UserData, null included, gives false.
            return Equals(obj as UserData);
        }

        public bool Equals(UserData? obj)
        {
            return obj != null && obj.EnvId == EnvId;
        }

        // AB Test
        public ABTestVariant GetTestVariant(ABTest test)
        {
            return AbTestsManager.GetTestVariant(test);
        }

        // Segments
        public bool IsInSegment(global::Elrolix.Models.SmartObjects.SegmentOption segment)
        {
            return SegmentsManager.IsInSegment(segment);
        }
        
        // Scripting
        public string RelaunchScript(ScriptNode script, ScriptState scriptState,
            OnExitDelegate? onExit, OnExitDelegatePublic? onExitPublic)
        {
            // Relaunches with the launcher id, instance id and inputs saved in the given state.
            return VsController.RelaunchScript(script, scriptState.LauncherId, onExit, onExitPublic, scriptState.InstanceId, scriptState.input._dict);
        }

        public void RunScript(ScriptNode scriptNode, OnExitDelegatePublic? onExit, Dictionary<string, object?> inputs)
        {
            // Starts a new run of the node with the given inputs; RelaunchScript, unlike this,
            // reuses a saved state.
            VsController.Run(scriptNode, null, onExit, inputs);
        }
        
        /// <summary>
        /// Both forward to the overrides manager, which exists only after the profile has loaded.
        /// </summary>
        public void ActivateMultiplier(float multiplier) => OverridesManager.ActivateMultiplier(multiplier);
        public void ResetMultiplier() => OverridesManager.ResetMultiplier();
    }
}
