/*
 * Keeps one UserData, and with it the current player's profile, for the whole app. It loads that
 * data, authorizes the player with growing retry delays, and settles conflicts when the authorized
 * user id differs from the loaded profile's id. Init caches products and then authorizes; each
 * auth result goes through PlayerTriedToAuth or OnUserAuthorized, and startup always ends in
 * InvokeInitCallback and FinalInitComplete, which run the stored callback once, raise
 * SmartObjectsInitialized and unlock API responses. PreInitLocalUsers can load a profile before
 * Init, and the _wasPreloaded flag then changes several of these paths. The remaining members
 * forward conditions, A/B tests, offers, purchases and scripts to the current UserData, and paid
 * in-app purchases need both authorization and loaded user data.
 */
using System;
using System.Collections.Generic;
using Elrolix.API;
using Elrolix.API.Payments;
using Elrolix.Analytics;
using Elrolix.Data;
using static Elrolix.LiveOps.ABTests;
using static Elrolix.LiveOps.Ads;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.Server;
using Elrolix.SmartObjects;
using Elrolix.VisualScripting;
using UnityEngine;

namespace Elrolix.Data.SmartObjects
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Preserve(AllMembers = true)]
    internal static class IxvotraProfileManager
    {
        /// <summary>
        /// Holds both user ids of a pending conflict. When Inverse is set, SolveConflict swaps the
        /// meaning of Local and Cloud.
        /// </summary>
        private class ConflictData
        {
            public string CurrentUserId;
            public string NewUserId;
            public bool  Inverse;
        }

        /// <summary>
        /// OnPause compares this with the seconds spent paused on resume, and equality counts as a
        /// new session.
        /// </summary>
        private const int NEW_SESSION_MIN_TIME = 600; // 10 * 60 - time since play pause
        
        /// <summary>
        /// Retry backoff for failed authorization: Init sets the delay to 1, each failure doubles
        /// it, and it is capped at MAX_REAUTH_DELAY, so the waits are 2, 4, 8, 16, 32, then 60
        /// seconds from then on.
        /// </summary>
        private const float REAUTH_DELAY_MULTIPLY = 2f;
        private const float MAX_REAUTH_DELAY = 60f;
        private static float _reauthDelay = 3;
        /// <summary>
        /// Set by Init so a second Init call is rejected; PreInit clears it to allow another Init.
        /// </summary>
        private static bool _init = false;
        /// <summary>
        /// Set by PreInitLocalUsers and cleared by Init; when true, LoadProfileDataWithAuth loads
        /// without the server.
        /// </summary>
        private static bool _skipServerLoading = false;
        /// <summary>
        /// Tracks the latest auth outcome; while it is false, InvokeInitCallback skips the
        /// cloud-save check.
        /// </summary>
        private static bool _authorized = false;
        private static bool _timersSubscribed = false;
        private static bool _firstLaunch = false;
        /// <summary>
        /// Copied from dontCheckToken in Init. UnlockAndInit raises SmartObjectsInitialized once
        /// for it when no cloud update happened, then clears it.
        /// </summary>
        private static bool _needToCallInit = false;
        private static UserData _userData;

        /// <summary>
        /// Null until LoadProfileData has created a UserData, and again after CleanUp.
        /// </summary>
        internal static IxvotraProfile Profile => _userData?.Profile;
        
        internal static UserData UserData => _userData;

        /// <summary>
        /// Non-null while a conflict is pending. OnUserAuthorized ignores new auth results until
        /// SolveConflict clears it.
        /// </summary>
        private static ConflictData _conflictData = null;
        
        /// <summary>
        /// Stored by Init; FinalInitComplete nulls it before invoking, so it runs at most once per
        /// Init.
        /// </summary>
        private static System.Action _initCallback = null;
        /// <summary>
        /// True after PreInitLocalUsers until an auth result is handled. While set, cloud-save
        /// checks are skipped and a matching auth result finishes init through InvokeInitCallback
        /// instead of UnlockAndInit.
        /// </summary>
        private static bool _wasPreloaded;
        /// <summary>
        /// Supplies the store platform for UserInfo and for the editor platform override in
        /// LoadProfileData.
        /// </summary>
        private static BaseAppConfig _baseAppConfig;

        /// <summary>
        /// Reopens the Init guard. If a profile was preloaded, it is cleared and loaded again, and
        /// _skipServerLoading keeps whatever the last PreInitLocalUsers or Init set.
        /// </summary>
        internal static void PreInit()
        {
            _init = false;
            if (_wasPreloaded)
            {
                CleanUp();
                LoadProfileData();
            }
        }

        internal static void Init(
            BaseAppConfig baseAppConfig,
            bool dontCheckToken,
            System.Action callback)
        {
            // The config is stored before the guard, so a rejected second Init still replaces it.
            _baseAppConfig = baseAppConfig;
            
            if (_init)
            {
                IxvotraLogger.Warning("You are trying to init profile twice, don't do that");
                return;
            }

            _skipServerLoading = false;
            _init = true;
            _needToCallInit = dontCheckToken;
            // Restarts the backoff so the first retry after this Init waits 2 seconds.
            _reauthDelay = 1;

            _initCallback = callback;
            
            // Read once here; every retry of Authorize reuses this value.
            var externalLogin = Auth.IsExternalLogin;

            void AuthorizeAfterCachingProducts()
            {
                Authorize(
                    dontCheckToken,
                    PlayerTriedToAuth,
                    externalLogin);
            }

            // InitProducts invokes its callback synchronously, so authorization starts only after
            // CacheInitialProducts returns, and before SignUpForEvents runs.
            InitProducts(AuthorizeAfterCachingProducts);
            SignUpForEvents();
        }

        /// <summary>
        /// Runs the callback right after caching, on the same call stack.
        /// </summary>
        private static void InitProducts(Action oneTimeCallback)
        {
            Elrolix.Payments.CacheInitialProducts();
            oneTimeCallback?.Invoke();
        }

        /// <summary>
        /// Loads the current auth user's profile, or LOCAL_USER's, without the server so the game
        /// can use it before Init. The load completes through InvokeInitCallback; because
        /// _wasPreloaded is set, that skips the cloud check, and with no stored callback it only
        /// raises the event and unlocks.
        /// </summary>
        internal static void PreInitLocalUsers(BaseAppConfig baseAppConfig)
        {
            _baseAppConfig = baseAppConfig;
            
            _skipServerLoading = true;
            _wasPreloaded = true;
            
            SignUpForEvents();
            
            LoadProfileData();
        }
        
        /// <summary>
        /// Decides what an auth result means for the loaded profile. A matching id or a Linked
        /// status means no conflict; otherwise a conflict is recorded and settled locally for
        /// Created, handed to the external listener if one exists, or settled as Cloud.
        /// </summary>
        private static void OnUserAuthorized(string userid, Constants.AuthStatus status, bool inverse = false)
        {
            // Responses are locked before any early return. The paths through UnlockAndInit,
            // InvokeInitCallback or SolveConflict unlock them later.
            ElrolixApi.LockResponses();

            if (_conflictData != null)
            {
                IxvotraLogger.Warning("[OnUserAuthorized]Another conflict in progress: " + userid + " conflict = " + _conflictData.CurrentUserId + " : " + _conflictData.NewUserId);
                return;
            }

            // With no profile loaded, the profile is loaded for the current auth id. Its
            // completion runs the init callback, so no conflict check is needed.
            if (_userData == null)
            {
                LoadProfileData();
                return;
            }
            
            if (string.IsNullOrEmpty(userid))
            {
                Debug.LogError("Something went wrong");
                return;
            }

            // For example, loaded id "abc" with auth id "abc", or any id with status Linked,
            // continues init. Loaded LOCAL_USER with a new server id falls through to a conflict.
            if (_userData.UserId == userid || status == Constants.AuthStatus.Linked)
            {
                if (_wasPreloaded)
                {
                    _wasPreloaded = false;
                    InvokeInitCallback();
                }
                else
                {
                    UnlockAndInit();
                }

                return;
            }

            _wasPreloaded = false;
            
            // Inverse is dropped for Created, because that case is solved at once with Local and
            // must not be flipped to Cloud.
            SetConflictData(new ConflictData
            {
                CurrentUserId = _userData.UserId,
                NewUserId = userid,
                Inverse = inverse && status != Constants.AuthStatus.Created
            });

            if (status == Constants.AuthStatus.Created)
            {
                SolveConflict(ConflictsManager.VersionType.Local);
            }
            else if (ExternalEvents.smartObjectsEventsListener != null)
            {
                // The listener is expected to call SolveConflict later. Until then responses stay
                // locked and other auth results are ignored.
                ExternalEvents.smartObjectsEventsListener?.OnSystemProfileConflictAppeared();
            }
            else
            {
                SolveConflict(ConflictsManager.VersionType.Cloud);
            }
        }

        /// <summary>
        /// Applies the player's choice for the pending conflict. Inverse swaps Cloud and Local
        /// first; it is set when a server login replaced an already loaded profile. For a
        /// LOCAL_USER profile, Local keeps the local data under the new id and Cloud deletes local
        /// data and reloads. For a real user, both sides are linked through Resolve in the
        /// direction of the kept version.
        /// </summary>
        internal static void SolveConflict(ConflictsManager.VersionType selectedVersion)
        {
            if (_conflictData == null)
            {
                IxvotraLogger.Warning("Can't solve conflict. No Conflict Data found");
                return;
            }

            if (_conflictData.Inverse)
            {
                switch (selectedVersion)
                {
                    case ConflictsManager.VersionType.Cloud:
                        selectedVersion = ConflictsManager.VersionType.Local;
                        break;
                    case ConflictsManager.VersionType.Local:
                        selectedVersion = ConflictsManager.VersionType.Cloud;
                        break;
                }
            }

            if (_conflictData.CurrentUserId == Constants.LOCAL_USER)
            {
                if (selectedVersion == ConflictsManager.VersionType.Local)
                {
                    // Renames the local profile to the authorized id, so its data becomes that
                    // user's data without a reload.
                    _userData.ChangeUserId(_conflictData.NewUserId);
                    Storage.OnUserChange?.Invoke(_conflictData.NewUserId);
                    InvokeInitCallback();
                }
                else
                {
                    // The offline profile folder is deleted before reloading, so the reload reads
                    // the authorized user's data.
                    SmartStorage.ClearAllSmartObjects();
                    RemoveLocalOfflineProfile();
                    CleanUp();
                    LoadProfileData();
                }

                ClearConflictData();
            }
            else
            {
                if (selectedVersion == ConflictsManager.VersionType.Local)
                {
                    // The API's current token is read before ApplyTokensAndUser runs, so Resolve
                    // gets the value held before that call.
                    var token = ElrolixApi.GetAccessToken();
                    _userData.ApplyTokensAndUser();
                    ElrolixApi.Resolve(token, _userData.AccessToken, response =>
                    {
                        if (!response.Success)
                            IxvotraLogger.Critical($"Failed to Link accounts from {token} to {_userData.AccessToken} with error {response.Error.Code}");
                    });
                    // Clearing happens right away here, unlike the Cloud branch, because init
                    // continues without waiting for Resolve.
                    ClearConflictData();
                    UnlockAndInit();
                }
                else
                {
                    SmartStorage.ClearAllSmartObjects();
                    // The conflict is cleared only inside the Resolve callback. New auth results
                    // stay ignored until the server answers, whether or not the answer succeeds.
                    ElrolixApi.Resolve(_userData.AccessToken, ElrolixApi.GetAccessToken(), response =>
                    {
                        if (!response.Success)
                            IxvotraLogger.Critical($"Failed to Link accounts from {_userData.AccessToken} to {ElrolixApi.GetAccessToken()} with error {response.Error.Code}");
                        CleanUp();
                        LoadProfileData();
                        ClearConflictData();
                    });
                }
            }
        }
        
        /// <summary>
        /// Finishes init after a non-conflicting auth. If the cloud check changed saves, the
        /// profile is reloaded through RefreshProfileAfterCloudWasSelected; otherwise the pending
        /// initialized event fires at most once and responses unlock.
        /// </summary>
        private static void UnlockAndInit()
        {
            void Continue(bool wasUpdated)
            {
                if (wasUpdated)
                {
                    RefreshProfileAfterCloudWasSelected();
                }
                else
                {
                    if (_needToCallInit)
                    {
                        InternalEvents.SmartObjects.InvokeSmartObjectsInitialized();
                        _needToCallInit = false;
                    }

                    UnlockResponses();
                }
            }
            
            // ReSharper disable once HeuristicUnreachableCode
            if (_wasPreloaded)
            {
                Continue(false);
            }
            else
            {
                SmartStorage.CheckAndUpdateCloudSaves(Continue);
            }
        }
        
        private static void ClearConflictData()
        {
            SetConflictData(null);
        }

        private static void SetConflictData(ConflictData conflictData)
        {
            _conflictData = conflictData;
        }
        
        private static void RemoveLocalOfflineProfile()
        {
            // Recursive delete of the LOCAL_USER folder. Directory.Delete throws
            // DirectoryNotFoundException if the folder does not exist.
            System.IO.Directory.Delete(Storage.GetSmartObjectPath(Constants.LOCAL_USER), true);
        }

        /// <summary>
        /// Only a later admin day advances the profile. For example, admin day 12 with CurrentDay
        /// 11 calls OnDayChanged(12), while day 11 or earlier is ignored.
        /// </summary>
        private static void OnDayChanged()
        {
            if (Profile == null) return;

            var adminDay = IxvotraTime.GetAdminDay();
            if (adminDay <= Profile.GeneralInfo.CurrentDay) return;
            Profile.OnDayChanged(adminDay);
        }

        private static int GetSessionNumber()
        {
            // Returns -1 when no profile or general info is loaded.
            return Profile?.GeneralInfo?.Session ?? -1;
        }

        /// <summary>
        /// Acts only on resume. Resuming after 700 seconds starts a new session before OnPause is
        /// forwarded; after 599 seconds only OnPause is forwarded.
        /// </summary>
        private static void OnPause(bool paused, int timePassed)
        {
            if (!paused)
            {
                if (timePassed >= NEW_SESSION_MIN_TIME)
                    Profile?.GeneralInfo.StartNewSession();

                Profile?.GeneralInfo?.OnPause(paused);
            }
        }
        
        /// <summary>
        /// Makes SignUpForEvents register its listeners once; FullCleanUp resets it.
        /// </summary>
        private static bool _signed = false;

        /// <summary>
        /// The user-authorized event is subscribed separately in Authorize, while FullCleanUp
        /// removes it together with these listeners.
        /// </summary>
        private static void SignUpForEvents()
        {
            if (_signed) return;
            
            _signed = true;
            EventsBridge.Init();
            
            UnityHandler.AddOnPauseListener(OnPause);
            
            ElrolixTimer.SubscribeForDayChanged(OnDayChanged);
            EventsManager.SetGetSessionMethod(GetSessionNumber);
            SmartStorage.SetLoadSmartObjectMethod(LoadSmartObjectByName);
            Storage.OnResetAllProfiles = ResetProfile;
        }

        /// <summary>
        /// Name-based loads (profile-field conditions, profile nodes of scripts) name the profile
        /// by its type's full name without "Elrolix.Data.", as its defaults are keyed.
        /// </summary>
        private static void LoadSmartObjectByName(string userId, string name, string key, Action<ParentBaseData> callback)
        {
            // For example, name "X" matches only if "Elrolix.Data.X" equals the profile type's
            // full name. Any other name never invokes the callback.
            if ("Elrolix.Data." + name == typeof(IxvotraProfile).FullName)
                SmartStorage.LoadSmartObject<IxvotraProfile>(userId, key, response => callback?.Invoke(response.Data));
        }

        /// <summary>
        /// Deletes the user's saved profile, leaving an empty one that is preferred over the cloud
        /// copy, then runs the reload passed in (ClearAndRestartProfile).
        /// </summary>
        private static void ResetProfile(string userId, Action callback)
        {
            // The callback runs on any response, whether or not the clear succeeded.
            SmartStorage.ClearSmartObject<IxvotraProfile>(userId, response => callback?.Invoke());
        }
        
        /// <summary>
        /// Does nothing unless SignUpForEvents ran. It drops the user data and undoes the listener
        /// registrations so a later sign-up starts fresh.
        /// </summary>
        internal static void FullCleanUp()
        {
            if (!_signed)
                return;
                
            _signed = false;
            CleanUp();
            EventsBridge.Clear();
            
            UnityHandler.RemoveOnPauseListener(OnPause);
            ElrolixTimer.UnsubscribeFromDayChanged(OnDayChanged);
            EventsManager.SetGetSessionMethod(null);
            InternalEvents.Auth.UserAuthorizedEvent -= OnUserAuthorizedEvent;
        }

        /// <summary>
        /// Adapts the event's signature, so event-driven results always use inverse = false.
        /// </summary>
        private static void OnUserAuthorizedEvent(string userid, Constants.AuthStatus status) => OnUserAuthorized(userid, status);

        /// <summary>
        /// With dontCheckToken, the stored auth id is trusted and tokens are saved at once. An
        /// external login is passed straight to OnUserAuthorized as Loaded. Otherwise a server auth
        /// runs with responses locked; only the first attempt gets the callback, and failures retry
        /// with backoff and dontCheckToken off.
        /// </summary>
        private static void Authorize(
            bool dontCheckToken,
            Action<API.Auth.AuthResponseData> callback,
            bool externalLogin)
        {
            if (dontCheckToken)
            {
                _authorized = true;

                var id = Auth.GetUserId();
                if (!string.IsNullOrEmpty(id))
                {
                    if (_userData == null)
                    {
                        // This call assigns _userData before its asynchronous Init finishes, so
                        // SaveTokens below has an object to use.
                        LoadProfileData(id, false, false);
                    }

                    _userData.SaveTokens();
                }
            }
            
            if (externalLogin)
            {
                _authorized = true;
                
                OnUserAuthorized(Auth.GetUserId(), Constants.AuthStatus.Loaded);
            }
            else
            {
                _authorized = false;

                ElrolixApi.LockResponses();
                ElrolixApi.AuthWhenLocked(authResponse =>                 
                {
                    // Updated on every attempt, including retries, so InvokeInitCallback sees the
                    // latest outcome.
                    _authorized = authResponse.Success;
                    
                    if (callback != null)
                    {
                        try
                        {
                            callback(authResponse);
                            // The event is subscribed only after the first callback returns
                            // without throwing. An exception is logged and skips this
                            // subscription.
                            InternalEvents.Auth.UserAuthorizedEvent += OnUserAuthorizedEvent;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("::: " + e.Message + " > " + e.StackTrace);
                        }
                    }

                    if (!authResponse.Success)
                    {
                        // For example, after Init the delay goes 1 to 2, and the sixth failure
                        // computes 64, which is capped to 60.
                        _reauthDelay *= REAUTH_DELAY_MULTIPLY;
                        if (_reauthDelay >= MAX_REAUTH_DELAY)
                            _reauthDelay = MAX_REAUTH_DELAY;
                        
                        Tasks.Wait(_reauthDelay, () => { Authorize(
                            false, 
                            null, 
                            externalLogin);
                        });
                    }                
                });            
            }
        }

        /// <summary>
        /// Routes the first auth response. A profile loaded by an earlier path means a server
        /// login, handled as an inverse conflict check. Otherwise a success is checked against any
        /// offline or preloaded profile, and a failure finishes init with the preloaded profile or
        /// loads one without the server.
        /// </summary>
        private static void PlayerTriedToAuth(API.Auth.AuthResponseData response)
        {
            if (_userData != null && !_wasPreloaded)
            {
                // When the login by the server happens
                OnUserAuthorized(response.UserId, response.Status, inverse:true);
            }
            else
            {
                if (response.Success)
                {
                    // Loading the offline LOCAL_USER profile first makes OnUserAuthorized see a
                    // LOCAL_USER id that differs from the new one, which starts a conflict. If
                    // there is no offline profile, _userData stays null and OnUserAuthorized loads
                    // the profile itself.
                    if (Storage.HasOfflineProfile() && !_wasPreloaded)
                        LoadProfileData(Constants.LOCAL_USER, false, false);
                    OnUserAuthorized(response.UserId, response.Status);
                    // Cleared after the call, because OnUserAuthorized reads the flag to choose
                    // InvokeInitCallback.
                    _wasPreloaded = false;
                }
                else
                {
                    if (_wasPreloaded)
                    {
                        _wasPreloaded = false;
                        InvokeInitCallback();
                    }
                    else
                    {
                        LoadProfileDataWithAuth(false);
                    }
                }
            }
        }

        private static void LoadProfileData()
        {
            LoadProfileDataWithAuth(true);
        }

        private static void LoadProfileDataWithAuth(bool authSuccess)
        {
            // An empty auth id falls back to LOCAL_USER, so a player who has never logged in still
            // gets a profile.
            var userId = Auth.GetUserId();
            if (string.IsNullOrEmpty(userId))
                userId = Constants.LOCAL_USER;

            // The server is skipped in preload mode or after a failed auth; the init callback
            // always runs on load.
            LoadProfileData(userId, true, _skipServerLoading || !authSuccess);
            // Tokens are saved right after the UserData is created, without waiting for its Init
            // callback.
            _userData?.SaveTokens();
        }

        private static void LoadProfileData(
            string userId,
            bool invokeInitCallback,
            bool skipServerLoading,
            System.Action onLoaded = null)
        {
            // In the editor, the platform id is replaced to match the configured store:
            // AndroidGooglePlay reports Android and IosAppStore reports IPhonePlayer. Other
            // configs keep the editor's own value.
            var platform = (int) Application.platform;
            if (Application.isEditor && _baseAppConfig != null)
            {
                var t = _baseAppConfig.Platform;
                if (t == Constants.Platform.AndroidGooglePlay)
                {
                    platform = (int) RuntimePlatform.Android;
                } else if (t == Constants.Platform.IosAppStore)
                {
                    platform = (int) RuntimePlatform.IPhonePlayer;
                }
            }
            
            // Replaces _userData without calling Clear on the old one. The paths that reload an
            // existing profile call CleanUp before this.
            _userData = new UserData(new UserData.UserInfo {
                UserId = userId,
                AppVersion = Application.version,
                EngineVersion = UnityUtils.GetEngineVersion(),
                PlatformId = platform,
                ElrolixPlatform = (int)(_baseAppConfig?.Platform ?? Constants.Platform.Unknown),
                Language = Localization.Manager.GetSystemLanguage()
            });

            // The profile and error are ignored, so the init callback and onLoaded run even when
            // loading reports an error.
            _userData.Init((profile, error) =>
            {
                if (invokeInitCallback)
                    InvokeInitCallback();
                onLoaded?.Invoke();
            }, skipServerLoading);
        }

        /// <summary>
        /// Ends startup. The stored callback is taken and nulled before it runs, A/B tests finish
        /// setup only if dictionaries were updated, and the finally block unlocks responses even if
        /// a callback throws.
        /// </summary>
        private static void FinalInitComplete()
        {
            try
            {
                if(_initCallback != null)
                {
                    var action = _initCallback;
                    _initCallback = null;
                    action?.Invoke();
                }

                if (Controller.DictionariesUpdated)
                {
                    _userData?.AbTestsManager?.InitAfterFullInitialization();
                }

                // ALWAYS LAST
                InternalEvents.SmartObjects.InvokeSmartObjectsInitialized();
            }
            finally
            {
                UnlockResponses();
            }
        }
        
        /// <summary>
        /// Skips the cloud-save check when preloaded or unauthorized. Updated cloud saves cause a
        /// reload, and everything else goes straight to FinalInitComplete.
        /// </summary>
        private static void InvokeInitCallback()
        {
            void Continue(bool wasUpdated)
            {
                if (wasUpdated)
                {
                    RefreshProfileAfterCloudWasSelected();
                }   
                else
                {
                    FinalInitComplete();
                }
            }
            
            // ReSharper disable once HeuristicUnreachableCode
            if (_wasPreloaded || !_authorized)
            {
                Continue(false);
            }
            else
            {
                SmartStorage.CheckAndUpdateCloudSaves(Continue);
            }
        }

        /// <summary>
        /// Reloads the profile after cloud saves replaced local data. invokeInitCallback is false,
        /// so completion comes only from onLoaded and no second cloud check runs.
        /// </summary>
        private static void RefreshProfileAfterCloudWasSelected()
        {
            CleanUp();
            var userId = Auth.GetUserId();
            if (string.IsNullOrEmpty(userId))
                userId = Constants.LOCAL_USER;

            LoadProfileData(userId, false, false, () =>
            {
                _userData?.SaveTokens();
                FinalInitComplete();
            });
        }

        private static void UnlockResponses()
        {
            ElrolixApi.UnlockResponses();
        }

        internal static void CleanUp()
        {
            // Safe to call repeatedly; it does nothing once _userData is null.
            if (_userData == null) return;
            _userData.Clear();
            _userData = null;
        }

        /// <summary>
        /// Deletes the user's saved profile and reloads it. The callback runs once when
        /// SmartObjectsInitialized next fires, or immediately if no profile is loaded.
        /// </summary>
        internal static void ClearAndRestartProfile(Action callback = null)
        {
            if (Profile == null)
            {
                callback?.Invoke();
                return;
            }
            
            void OnInitialized()
            {
                InternalEvents.SmartObjects.SmartObjectsInitializedEvent -= OnInitialized;
                callback?.Invoke();
            }
            
            InternalEvents.SmartObjects.SmartObjectsInitializedEvent += OnInitialized;

            // Read before CleanUp, which sets UserData to null.
            var userId = UserData.UserId;
            CleanUp();
            // SignUpForEvents sets OnResetAllProfiles to ResetProfile, which clears storage and
            // then runs LoadProfileData. If the delegate is null, nothing reloads and the callback
            // waits for a later initialized event.
            Storage.OnResetAllProfiles?.Invoke(userId, LoadProfileData);
        }

        /// <summary>
        /// Reloads the profile from storage without deleting it. The callback waits for the next
        /// SmartObjectsInitialized event, or runs immediately when no profile is loaded.
        /// </summary>
        internal static void RestartAllSystems(Action callback = null)
        {
            if (Profile == null)
            {
                callback?.Invoke();
                return;
            }
            
            void OnInitialized()
            {
                InternalEvents.SmartObjects.SmartObjectsInitializedEvent -= OnInitialized;
                callback?.Invoke();
            }
            
            InternalEvents.SmartObjects.SmartObjectsInitializedEvent += OnInitialized;
            
            CleanUp();
            LoadProfileData();
        }

        internal static void ResetScripts()
        {
            // Assumes a loaded UserData; there is no null check here.
            _userData.VsController.Reset();
        }

        internal static void ResetGameEventsAndOffers()
        {
            _userData.SmartManager.Reset();
        }

        internal static Payments GetPaymentsInfo()
        {
            return Profile?.Payments;
        }

        internal static SmartList<SegmentInfo> GetSegmentsInfo()
        {
            // Null when no profile is loaded.
            return Profile?.SegmentsInfo.Segments;
        }

        internal static void SubscribeForConditions<T>(
            ConditionalTemplatesManager.OnConditionChangedDelegate<T> callback,
            bool instantInvoke) where T : Models.SmartObjects.ConditionalTemplate
        {
            // Without user data, the subscription is not stored and only a critical log is
            // written.
            if (_userData != null)
                _userData.ConditionalTemplatesManager.Subscribe(callback, instantInvoke);
            else
                IxvotraLogger.Critical("ConditionalTemplatesManager wasn't initialized yet");
        }
        
        internal static void UnsubscribeFromConditions<T>(ConditionalTemplatesManager.OnConditionChangedDelegate<T> callback) where T : Models.SmartObjects.ConditionalTemplate
        {
            if (_userData != null)
                _userData.ConditionalTemplatesManager.Unsubscribe(callback);
            else
                IxvotraLogger.Critical("ConditionalTemplatesManager wasn't initialized yet");
        }
        
        internal static List<T> GetAllActiveConditionalTemplates<T>() where T : Models.SmartObjects.ConditionalTemplate
        {
            // Returns null, not an empty list, when no user data is loaded.
            return _userData?.ConditionalTemplatesManager.GetSortedByPriorityModels<T>();
        }

        internal static void Subscribe(
            Logic conditionLogic,
            object data,
            IConditionsListener listener,
            PassType passType)
        {
            if (_userData != null)
                _userData.ConditionsManager.Subscribe(conditionLogic, data, listener, passType);
            else
                IxvotraLogger.Critical("ConditionManager wasn't initialized yet");
        }

        internal static void Unsubscribe(object data, IConditionsListener listener)
        {
            if (_userData != null)
                _userData.ConditionsManager.Unsubscribe(data, listener);
            else
                IxvotraLogger.Critical("ConditionManager wasn't initialized yet");
        }

        /// <summary>
        /// A null logic always passes. Without user data every condition reports False after
        /// logging.
        /// </summary>
        internal static PassType CanPassCondition(Logic conditionLogic)
        {
            if (conditionLogic == null)
                return PassType.True;
            
            if (_userData != null)
                return conditionLogic.CanPass(_userData);

            IxvotraLogger.Critical("ConditionManager wasn't initialized yet");
            return PassType.False;
        }
        
        /// <summary>
        /// Builds a new list of plain records, which is empty when there is no test info.
        /// </summary>
        internal static List<TestData> GetAllTests()
        {
            var data = new List<TestData>();
            
            var testsInfo = _userData?.AbTestsManager?.TestsInfo;
            if (testsInfo?.Tests == null)
                return data;
            
            foreach (var test in testsInfo.Tests)
            {
                data.Add(new TestData
                {
                    AbTest = test.Test,
                    Variant = test.Variant,
                    Finished = test.Finished
                });
            }

            return data;
        }

        internal static void StartABTest(
            Elrolix.Models.SmartObjects.Analytics.ABTest abTest,
            Elrolix.Models.SmartObjects.Analytics.ABTestVariant abTestVariant)
        {
            _userData.AbTestsManager.StartABTest(abTest, abTestVariant);
        }

        internal static float GetResourcesMultiplier()
        {
            // Falls back to 1 when no profile is loaded, so multiplying by it leaves amounts
            // unchanged.
            return Profile?.Payments.ResourcesMultiplier ?? 1f;
        }
        
        internal static OfferInfo[] GetActiveOffers()
        {
            // Null when no profile is loaded.
            return Profile?.SmartInfo.GameOffers.ToArray();
        }

        internal static OfferGroupInfo[] GetActiveOfferGroups()
        {
            return Profile?.SmartInfo.GameOfferGroups.ToArray();
        }

        internal static EventInfo[] GetActiveEvents()
        {
            return Profile?.SmartInfo.GameEvents.ToArray();
        }

        /// <summary>
        /// Each purchase wrapper chains the same checks. A paid in-app price needs authorization,
        /// then user data must exist, then PaymentsManager runs; any failed check reports through
        /// callback. A null offer yields a null price, which skips the auth check.
        /// </summary>
        internal static void OfferWasPurchased(
            OfferInfo offerInfo,
            PaymentInfo paymentInfo,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(offerInfo?.GameOffer?.StoreItem?.Price, () =>  {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.OfferWasPurchased(offerInfo, paymentInfo, callback);
                });
            }, callback);
        }

        internal static void OfferWasPurchased(
            OfferGroupInfo offerInfo,
            Models.SmartObjects.StoreItem storeItem,
            PaymentInfo paymentInfo,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.OfferWasPurchased(offerInfo, storeItem, paymentInfo, callback);
                });
            }, callback);
        }

        internal static void OfferWasPurchasedAndValidated(
            OfferInfo offerInfo,
            PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(offerInfo?.GameOffer?.StoreItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.OfferWasPurchasedAndValidated(offerInfo, paymentInfo, paymentPlatform, callback);
                });
            }, callback);
        }

        internal static void OfferWasPurchasedAndValidated(
            OfferGroupInfo offerInfo,
            Models.SmartObjects.StoreItem storeItem,
            PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.OfferWasPurchasedAndValidated(offerInfo, storeItem, paymentInfo, paymentPlatform, callback);    
                });
            }, callback);
        }

        internal static bool OfferWasPurchasedSoft(OfferInfo offerInfo)
        {
            // Soft purchases skip both the auth check and the user-data check.
            return _userData.SmartManager.PaymentsManager.OfferWasPurchasedSoft(offerInfo);
        }
        
        internal static bool DeactivateOffer(OfferInfo offerInfo, bool wasPurchased = false)
        {
            return _userData.SmartManager.DeactivateOffer(offerInfo?.InstanceId, wasPurchased);
        }

        internal static bool DeactivateOffer(OfferGroupInfo offerInfo, bool wasPurchased = false)
        {
            return _userData.SmartManager.DeactivateOfferGroup(offerInfo?.InstanceId, wasPurchased);
        }

        internal static bool DeactivateOffer(string instanceId, bool wasPurchased = false)
        {
            // Tries a single offer first; || means the offer groups are searched only when that
            // returns false.
            return _userData.SmartManager.DeactivateOffer(instanceId, wasPurchased) ||
                   _userData.SmartManager.DeactivateOfferGroup(instanceId, wasPurchased);
        }

        internal static bool OfferWasPurchasedSoft(OfferGroupInfo offerInfo, Models.SmartObjects.StoreItem storeItem)
        {
            return _userData.SmartManager.PaymentsManager.OfferWasPurchasedSoft(offerInfo, storeItem);
        }

        internal static void PurchaseOffer(OfferInfo offerInfo, System.Action<PurchaseProductResponseData> callback = null)
        {
            RunPurchaseMethodAfterAuth(offerInfo?.GameOffer?.StoreItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.PurchaseOffer(offerInfo, callback);
                });
            }, callback);
        }

        internal static void PurchaseOffer(OfferGroupInfo offerInfo, Models.SmartObjects.StoreItem storeItem, System.Action<PurchaseProductResponseData> callback = null)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.PurchaseOffer(offerInfo, storeItem, callback);
                });
            }, callback);
        }
        
        internal static void TrackRevenue(
            AdType type,
            double revenue,
            string placement
            )
        {
            // Forwarded directly; assumes a loaded UserData.
            _userData.AdsManager.TrackRevenue(
                type,
                revenue,
                placement);
        }

        internal static void PurchaseStoreItem(
            Models.SmartObjects.StoreItem storeItem,
            System.Action<PurchaseProductResponseData> callback = null)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.PurchaseStoreItem(storeItem, callback);
                });
            }, callback);
        }

        internal static void ItemWasPurchasedAndValidated(
            Models.SmartObjects.StoreItem storeItem,
            PaymentInfo paymentInfo,
            Constants.Platform paymentPlatform,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.ItemWasPurchasedAndValidated(storeItem, paymentInfo, paymentPlatform, callback);
                });
            }, callback);
        }
        
        /// <summary>
        /// Runs cb only when user data exists; otherwise sends a failed response with NoUserInfo to
        /// callback.
        /// </summary>
        private static void CheckUserData(System.Action<PurchaseProductResponseData> callback, System.Action cb)
        {
            if (_userData == null)
                callback?.Invoke(new PurchaseProductResponseData
                {
                    Success = false,
                    Error = new Error
                    {
                        Code = Errors.NoUserInfo, 
                        Message = "No user data, probably you need to authorize user"
                    }
                });
            else
            {
                cb?.Invoke();
            }
        }

        internal static void ItemWasPurchased(
            Models.SmartObjects.StoreItem storeItem,
            PaymentInfo paymentInfo,
            System.Action<PurchaseProductResponseData> callback)
        {
            RunPurchaseMethodAfterAuth(storeItem?.Price, () => {
                CheckUserData(callback, () => {
                    _userData.SmartManager.PaymentsManager.ItemWasPurchased(storeItem, paymentInfo, callback);    
                });
            }, callback);
        }
        
        internal static bool ItemWasPurchasedSoft(Models.SmartObjects.StoreItem storeItem)
        {
            return _userData.SmartManager.PaymentsManager.ItemWasPurchasedSoft(storeItem);
        }

        internal static Models.SmartObjects.GameStoreBase InitCustomStore(Models.SmartObjects.GameStoreBase store)
        {
            // Returns the config object from CreateConfig, initialized against the current user
            // data.
            var customStore = store.CreateConfig();
            customStore.Init(_userData);
            return customStore;
        }

        internal static string RunScriptById(
            string id,
            OnExitDelegatePublic onExit,
            Dictionary<string, object> inputs)
        {
            // Returns whatever id or result string VsController gives for the started script.
            return _userData.VsController.RunScriptById(id, onExit, inputs);
        }
        
        internal static string RunScriptByName(
            string name,
            OnExitDelegatePublic onExit,
            Dictionary<string, object> inputs)
        {
            return _userData.VsController.RunScriptByName(name, onExit, inputs);
        }

        /// <summary>
        /// Only a non-null, in-app, non-free price needs authorization. A free in-app item, a
        /// non-in-app price or a null price runs the action at once.
        /// </summary>
        private static void RunPurchaseMethodAfterAuth(
            Models.SmartObjects.Price price,
            Action action,
            System.Action<PurchaseProductResponseData> callback)
        {
            if (price != null && price.IsInApp() && !price.IsFree())
                RunMethodAfterAuth(action, callback);
            else action?.Invoke();
        }
        
        private static void RunMethodAfterAuth(
            Action action,
            System.Action<PurchaseProductResponseData> callback)
        {
            // Unlike CheckUserData, a failure here reports "User is not authorized" while using
            // the same NoUserInfo code.
            if (Auth.IsAuthorized())
            {
                action?.Invoke();
            } 
            else
            {
                callback?.Invoke(new PurchaseProductResponseData
                {
                    Success = false,
                    Error = new Error
                    {
                        Code = Errors.NoUserInfo, 
                        Message = "User is not authorized"
                    }
                });
            }
        }
    }
}
