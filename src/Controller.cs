/*
 * Starts the SDK and reports when it is ready. Init checks and fills in the config, starts the
 * core services, then loads storage. The storage result, or an optional launch time limit, goes
 * through a one-time gate and then to OnReadyCallback. Storage failures are kept in a shared list
 * with one entry per preparation type. If that list is not empty, the callback gets a general
 * error response, and the details stay available through GetErrors.
 */
using System;
using System.Collections.Generic;
using Elrolix.Analytics;
using Elrolix.API;
using Elrolix.Data.SmartObjects;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Elrolix
{
    public static class Controller
    {
        public enum PreparationType
        {
            Storage,
            Auth,
        }

        /// <summary>
        /// Pairs a preparation stage with its latest failure. AddError replaces Error in place
        /// instead of adding a second entry for the same Type.
        /// </summary>
        public class ActiveError
        {
            public PreparationType Type;
            public Error Error;
        }

        private const string GENERAL_ERROR =
            "Some services didn't initialize properly, please use Controller.GetErrors() to get more information. Most likely you can keep using Elrolix";

        private static readonly List<ActiveError> _activeErrors = new List<ActiveError>();
        private static bool _initialized;
        /// <summary>
        /// Set once the first storage outcome has been delivered, whether from the real load or the
        /// time-limit path. It is cleared at the start of each InitStorage.
        /// </summary>
        private static bool storageResponded;
        internal static BaseAppConfig Config;
        /// <summary>
        /// Becomes true when storage dictionaries have loaded. The time-limit callback checks it to
        /// decide whether it still needs to force a launch.
        /// </summary>
        internal static bool DictionariesUpdated;
        public static bool IsInitialized => _initialized;

        /// <summary>
        /// Stops tasks, unsubscribes the manager, clears profile data and smart objects, and marks
        /// the SDK uninitialized. It leaves _activeErrors and storageResponded unchanged.
        /// </summary>
        public static void CleanUp()
        {
            Tasks.StopAllTasks();

            Manager.Unsubscribe();

            IxvotraProfileManager.FullCleanUp();
            DataManager.SmartObjects.Clear();
            _initialized = false;
        }

        /// <summary>
        /// A config that fails validation goes straight to OnReadyCallback with an Unknown error,
        /// and _initialized stays false. No services are started in that case.
        /// </summary>
        public static void Init(AppConfig config)
        {
            try
            {
                var configError = ValidateConfig(config);
                if (!string.IsNullOrEmpty(configError))
                {
                    IxvotraLogger.Critical("[ERROR] " + configError, true);
                    config.OnReadyCallback?.Invoke(ResponseData.GetErrorResponse<InitializedResponseData>(Errors.Unknown,
                        configError));
                    return;
                }

                _initialized = true;
                InitServices(config);
                InitStorage(config);
            }
            catch (Exception e)
            {
                // Cancellation, either directly or wrapped as TaskCanceledException, is rethrown
                // without the critical log. Every other exception is logged and then rethrown.
                if (e is not OperationCanceledException && e.InnerException is not System.Threading.Tasks.TaskCanceledException)
                    IxvotraLogger.Critical("**Exception, Init: " + e, true);
                throw;
            }
        }

        private static void InitStorage(AppConfig config)
        {
            Elrolix.SmartObjects.SmartPaymentsManager.AutoManageItems = config.AutoManageItems;

            storageResponded = false;
            DictionariesUpdated = false;
            // A limit above zero switches off UpdateType and PreInit, then arms a timer. If the
            // dictionaries have not loaded when it fires, storage is launched in limited mode and
            // an error response with code -2 is reported.
            if (config.LaunchTimeLimit > 0)
            {
                if (config.UpdateType != UpdateType.None)
                {
                    config.UpdateType = UpdateType.None;
                    IxvotraLogger.Critical("UpdateType is not supported with LaunchTimeLimit, turning it off", true);
                }

                if (config.PreInit != PreInitType.None)
                {
                    config.PreInit = PreInitType.None;
                    IxvotraLogger.Critical("PreInit is not supported with LaunchTimeLimit, turning it off", true);
                }

                Tasks.Wait(config.LaunchTimeLimit, () =>
                {
                    if (DictionariesUpdated)
                        return;

                    Storage.LaunchStorageByLimit();
                    OnStorageResponse(ResponseData.GetErrorResponse<LoaderResponseData>(-2, "Time limit launch"),
                        config);
                });
            }

            // The load callback sets DictionariesUpdated, which stops a pending time-limit
            // callback from also forcing a launch. If the timer already reported, the later
            // OnStorageResponse call returns early at the storageResponded check.
            Storage.Instantiate(config, response =>
            {
                IxvotraProfileManager.PreInit();
                DictionariesUpdated = true;
                config.OnInitProgress?.Invoke(new InitProgress {Status = ElrolixInitStatus.DictionariesReady});
                Localization.Manager.Init();

                // With AutoLogin on, the ready response waits until profile init finishes. Without
                // it, the response is sent at once, and profile init is deferred to the first
                // authorization event.
                if (config.AutoLogin)
                    IxvotraProfileManager.Init(config, false, () => { OnStorageResponse(response, config); });
                else
                {
                    InternalEvents.Auth.UserAuthorizedEvent += OnAutorizedSilentlyCheckDelegate;
                    OnStorageResponse(response, config);
                }

                return;

                void OnAutorizedSilentlyCheckDelegate(string userId, Constants.AuthStatus status)
                {
                    // The handler unsubscribes itself first, so the silent profile init runs for
                    // only one authorization event.
                    InternalEvents.Auth.UserAuthorizedEvent -= OnAutorizedSilentlyCheckDelegate;
                    IxvotraProfileManager.Init(config, true, null);
                }
            });
        }

        /// <summary>
        /// Returns the live list rather than a copy, so its contents change as AddError and
        /// RemoveError run.
        /// </summary>
        public static List<ActiveError> GetErrors()
        {
            return _activeErrors;
        }

        private static string GetErrorsString()
        {
            var res = "";
            // Builds one "Type : message; " segment per entry. A null Error adds an empty message.
            foreach (var error in _activeErrors) res += error.Type + " : " + error.Error?.Message + "; ";
            return res;
        }

        public static void CheckStorageGarbage()
        {
            IxvotraProfileManager.UserData?.VsController?.CheckScriptsStorageGarbage();
        }

        public static void PrintAllErrors()
        {
            var errors = GetErrors();
            if (errors.Count == 0)
            {
                IxvotraLogger.Debug("No Errors");
                return;
            }

            foreach (var error in errors) IxvotraLogger.Debug(error.Type + " : " + error.Error?.Message);
        }

        /// <summary>
        /// Returns a message for the first missing required field, or null when the config is
        /// valid. It also fills in Platform and DevicePlatform on the config it was given.
        /// </summary>
        private static string ValidateConfig(AppConfig config)
        {
            if (string.IsNullOrEmpty(config.ApiGameId))
                return "Please provide Game Id in Config";

            if (string.IsNullOrEmpty(config.PublicKey))
                return "Please provide Game Public Key in Config";

            // Only an unset Platform is filled in. For example, WindowsEditor maps to
            // AndroidGooglePlay and IPhonePlayer maps to IosAppStore.
            if (config.Platform == default(Constants.Platform))
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        config.Platform = Constants.Platform.IosAppStore;
                        break;
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.Android:
                    case RuntimePlatform.LinuxEditor:
                        config.Platform = Constants.Platform.AndroidGooglePlay;
                        break;
                }

            // Any other runtime ends as Unknown rather than unset (0), so 0 never survives
            // validation.
            if (config.Platform == default(Constants.Platform))
                config.Platform = Constants.Platform.Unknown;

            if (config.DevicePlatform == Constants.DevicePlatform.Unknown)
                config.DevicePlatform =
                    Dictionaries.DataLoader.ConvertRuntimePlatformToDevicePlatform(Application.platform);

            return null;
        }

        private static void InitServices(BaseAppConfig config)
        {
            Config = config;

            IxvotraTime.Init();
            ErrorsHandler.Init(config);
            ElrolixTimer.Init();
            ObjectsLoader.Init();
            Data.SmartStorage.Init();
            DataManager.Init();
            UnityUtils.GetUniqId();

            // The host object is marked DontDestroyOnLoad, so UnityHandler survives scene changes.
            var go = new GameObject("Elrolix");
            Object.DontDestroyOnLoad(go);
            go.AddComponent<UnityHandler>();
            ElrolixApi.Instantiate(config);
            DefaultSocial.Instantiate(config);
            Manager.Init(config);
        }

        private static void OnStorageResponse(ResponseData response, BaseAppConfig config)
        {
            // This gate lets only the first of the timeout response and the real storage response
            // complete init. It keeps OnReadyCallback from being invoked twice.
            if (storageResponded)
                return;

            storageResponded = true;
            try
            {
                OnStorageResponse(response, config.OnReadyCallback, config.OnInitProgress);
            }
            catch (Exception e)
            {
                Debug.LogError("**** " + e.Message + " : " + e.StackTrace);
                throw;
            }
        }

        private static void OnStorageResponse(ResponseData response, Action<InitializedResponseData> callback,
            Action<InitProgress> onInitProgress)
        {
            // A successful load clears any earlier Storage error, and a failure records or
            // replaces it. OnComplete decides its result from the error list after this update.
            if (response.Success)
                RemoveError(PreparationType.Storage);
            else
                AddError(PreparationType.Storage, response.Error);

            VisualScripting.Controller.PreloadScripts();

            // Finished is always reported before the ready callback, whether the load succeeded or
            // failed.
            onInitProgress?.Invoke(new InitProgress { Status = ElrolixInitStatus.Finished });
            OnComplete(callback);
        }

        private static void OnComplete(Action<InitializedResponseData> callback)
        {
            if (callback != null)
            {
                InitializedResponseData response;
                // Any active error, whatever its type, produces the same general error response.
                // The per-type details go only to the critical log.
                if (GetErrors().Count > 0)
                {
                    var errorsString = GetErrorsString();
                    IxvotraLogger.Critical("Controller.Init Errors: " + errorsString, true);
                    response =
                        ResponseData.GetErrorResponse<InitializedResponseData>(Errors.Unknown, GENERAL_ERROR);
                }
                else
                {
                    response = ResponseData.GetSuccessResponse<InitializedResponseData>();
                }

                // DeployVersion is attached to both the success and the error response.
                response.DeployVersion = Storage.GetDeployVersion();
                callback(response);
            }
        }

        /// <summary>
        /// Looks for an existing entry of the same type and creates one only if none is found. This
        /// keeps at most one ActiveError per PreparationType.
        /// </summary>
        private static void AddError(PreparationType type, Error error)
        {
            ActiveError currentError = null;
            foreach (var serviceError in _activeErrors)
                if (serviceError.Type == type)
                {
                    currentError = serviceError;
                    break;
                }

            if (currentError == null)
            {
                currentError = new ActiveError();
                currentError.Type = type;
                _activeErrors.Add(currentError);
            }

            currentError.Error = error;
        }

        private static void RemoveError(PreparationType type)
        {
            for (var i = 0; i < _activeErrors.Count; i++)
                if (_activeErrors[i].Type == type)
                {
                    // Stopping after the first match is enough, because AddError never stores two
                    // entries with the same type.
                    _activeErrors.RemoveAt(i);
                    break;
                }
        }
    }
}
