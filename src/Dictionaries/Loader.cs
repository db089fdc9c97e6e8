/*
 * Resolves which content branch this app should use and drives dictionary loading for it. Global
 * settings, branch lists and product lists each have a copy bundled in resources and a copy in
 * local storage. Load fetches the remote settings.json and downloads a newer branch or product
 * list only when neither cached copy matches the remote version. It then picks a branch from the
 * fresher list and points a default DataLoader and one custom DataLoader per export kind at it;
 * the custom ones load only after the default one succeeds. Content getters return null unless the
 * loading state counts as ready.
 */
using System;
using System.Collections.Generic;
using Elrolix.API;
using Elrolix.Convent;
using Newtonsoft.Json;
using UnityEngine;
using Version = System.Version;

namespace Elrolix.Dictionaries
{
    /// <summary>
    /// Loader class is used to perform checks and updates of dictionaries for entities and regular dictionaries.
    /// </summary>
    public class Loader
    {	
        /// <summary>
        /// Export names serve as keys into _customLoaders and as folder names in each custom
        /// loader's remote URL and local path.
        /// </summary>
        private const string CUSTOM_VISUAL_SCRIPTING = "VisualScripting";
        private const string CUSTOM_SMART_OBJECTS = "SmartObjects";
        /// <summary>
        /// Each entry gets its own DataLoader in PrepareCustomLoaders, and the getters index
        /// _customLoaders with these same constants, so removing an entry makes those getters
        /// throw.
        /// </summary>
        private static readonly string[] _customExports = new string[] { CUSTOM_VISUAL_SCRIPTING, CUSTOM_SMART_OBJECTS };

        /// <summary>
        /// Read once from AppConfig in the constructor and passed to the dictionary and
        /// localization reads.
        /// </summary>
        public bool IsOfflineMode { get; private set; }
        private DataLoader _defaultLoader;
        private Dictionary<string, DataLoader> _customLoaders;
        /// <summary>
        /// Static, so all Loader instances share the config from the most recent construction; the
        /// short TryLoadFile overload uses it.
        /// </summary>
        private static WebUtils.RequestsConfig _config;
        /// <summary>
        /// When set, supplies the app version for branch matching instead of parsing
        /// Application.version.
        /// </summary>
        public static Func<Version> onGetApplicationVersion;
        /// <summary>
        /// Each cached file is held twice, as a bundled resources copy and a local storage copy;
        /// both stay null in resource-saving mode, and GetBranches, GetProducts and GetTimeSettings
        /// choose between them.
        /// </summary>
        private GlobalSettings _globalSettingsResources;
        private GlobalSettings _globalSettingsLocal;
        /// <summary>
        /// Built as the game id plus a suffix, for example "g1_GlobalSettings" for id g1; the same
        /// name is used in both storage locations.
        /// </summary>
        private string _settingsFileName;
        private BranchesFile _branchesFileResources;
        private BranchesFile _branchesFileLocal;
        private string _branchesFileName;
        private ProductsFile _productsFileResources;
        private ProductsFile _productsFileLocal;
        private string _productsFileName;
        /// <summary>
        /// When true, downloads are written into resources instead of local storage, and local
        /// copies are never kept in memory.
        /// </summary>
        private bool _saveToResources;
        private BaseAppConfig _appConfig;
        /// <summary>
        /// Result of the last branch lookup; null when nothing matched, or when an explicit
        /// BranchName is absent from the branch list.
        /// </summary>
        private BranchesFile.BranchInfo _activeBranch = null;
        private enum LoadingState 
        { 
            None = 0, 
            Loading, 
            Loaded, 
            Reloading
        }
        
        /// <summary>
        /// Starts as Loaded, so content getters answer before any Load and the first LoadFromBranch
        /// enters Reloading rather than Loading.
        /// </summary>
        private LoadingState m_LoadingState = LoadingState.Loaded;
        /// <summary>
        /// Handed to every DataLoader this class creates.
        /// </summary>
        private Action<DataObjects, Action> _checkDataObjectsStatus;

        public Loader(BaseAppConfig config, bool saveToResources, Action<DataObjects, Action> checkDataObjectsStatus)
        {
            // The {0} placeholder is left unformatted here; for game id g1 the base becomes
            // "entities/g1/{0}/".
            var downloadUrl = "entities/" + config.ApiGameId + "/{0}/";
            _appConfig = config;
            _saveToResources = saveToResources; 
            _settingsFileName = config.ApiGameId + "_GlobalSettings";
            _branchesFileName = config.ApiGameId + "_Branches";
            _productsFileName = config.ApiGameId + "_IxvotraProducts";
            _config = WebUtils.RequestsConfig.CreateForCDN();

            _checkDataObjectsStatus = checkDataObjectsStatus;
            IsOfflineMode = (config as AppConfig).OfflineMode;
            DataObjectsManager.Init(config.ApiGameId);
            
            // Resource-saving mode clears the resources folder and skips reading cached copies, so
            // LoadGlobalSettings downloads every list; otherwise all six cached copies are read up
            // front.
            if(saveToResources)
                FileHelper.RemoveResourcesFolder();
            else
            {
                _globalSettingsLocal = LoadLocalSettingsFromStorage();
                _globalSettingsResources = LoadLocalSettingsFromResources();
                _branchesFileLocal = LoadBranchesFileFromStorage();
                _branchesFileResources = LoadBranchesFileFromResources();
                _productsFileLocal = LoadProductsFileFromStorage();
                _productsFileResources = LoadProductsFileFromResources();
            }
            
            // The default loader has an empty local path prefix and false as its last flag, unlike
            // the custom loaders.
            _defaultLoader = new DataLoader(downloadUrl, "", config.ApiGameId, saveToResources, false);
            _defaultLoader.SetCheckDataObjectsMethod(_checkDataObjectsStatus);
            PrepareCustomLoaders(downloadUrl, config.ApiGameId, saveToResources);
        }

        /// <summary>
        /// Returns null when the file is missing or empty; the parse helpers repeat that check so
        /// they can also take raw downloads.
        /// </summary>
        GlobalSettings LoadLocalSettingsFromStorage()
        {
            string data = FileHelper.LoadFromFile(_settingsFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseGlobalSettings(data);

            return null;
        }

        GlobalSettings LoadLocalSettingsFromResources()
        {
            string data = FileHelper.LoadFromResourcesFile(_settingsFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseGlobalSettings(data);

            return null;
        }

        BranchesFile LoadBranchesFileFromStorage()
        {
            string data = FileHelper.LoadFromFile(_branchesFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseBranchesFile(data);

            return null;
        }

        BranchesFile LoadBranchesFileFromResources()
        {
            string data = FileHelper.LoadFromResourcesFile(_branchesFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseBranchesFile(data);

            return null;
        }

        ProductsFile LoadProductsFileFromStorage()
        {
            string data = FileHelper.LoadFromFile(_productsFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseProductsFile(data);

            return null;
        }

        ProductsFile LoadProductsFileFromResources()
        {
            string data = FileHelper.LoadFromResourcesFile(_productsFileName);
            if (!string.IsNullOrEmpty(data))
                return ParseProductsFile(data);

            return null;
        }

        GlobalSettings ParseGlobalSettings(string data)
        {
            // Malformed JSON makes Json.NET throw instead of returning null.
            if (!string.IsNullOrEmpty(data))
                return JsonConvert.DeserializeObject<GlobalSettings>(data);
                        
            return null;
        }

        BranchesFile ParseBranchesFile(string data)
        {
            if (!string.IsNullOrEmpty(data))
                return JsonConvert.DeserializeObject<BranchesFile>(data);
                        
            return null;
        }

        ProductsFile ParseProductsFile(string data)
        {
            if (!string.IsNullOrEmpty(data))
                return JsonConvert.DeserializeObject<ProductsFile>(data);
                        
            return null;
        }

        internal void PrepareDataObjects()
        {
            _defaultLoader.PrepareDataObjects(false);
        }

        internal int GetDeployVersion()
        {
            // Returns -2 when there is no default loader.
            return _defaultLoader?.GetDeployVersion() ?? -2;
        }

        public string GetAddressablesUrl()
        {
            // Asks the default loader for the URL matching the configured device platform.
            return _defaultLoader?.GetAddressablesUrl((_appConfig as AppConfig).DevicePlatform);
        }
        
        internal string GetActualBranch()
        {
            // Returns an empty string when there is no default loader or it reports no branch.
            return _defaultLoader?.GetActualBranch() ?? "";
        }
        
        internal BranchesFile.BranchInfo GetActiveBranch()
        {
	        return _activeBranch;
        }

	    private bool DoesDictionaryExist(string key)
        {
	        return _defaultLoader.DoesDictionaryExist(key);
        }
        

        internal Dictionary<string, UNLocalizationInfo.LanguageInfo> GetAllAvailableLanguages()
        {
	        return _defaultLoader.GetAllAvailableLanguages();
        }
        
        /// <summary>
        /// Builds one DataLoader per entry in _customExports, keyed by its name.
        /// </summary>
        private void PrepareCustomLoaders(string downloadUrl, string gameId, bool saveToResources)
        {
            _customLoaders = new Dictionary<string, DataLoader>();
            foreach (var customExport in _customExports)
            {
                // For VisualScripting and game id g1, the remote base is
                // "entities/g1/{0}/custom/VisualScripting/" and local files go under
                // "VisualScripting/".
                var newDataLoader = new DataLoader(downloadUrl + "custom/" + customExport + "/", customExport + "/", gameId, saveToResources, true);
                newDataLoader.SetCheckDataObjectsMethod(_checkDataObjectsStatus);
                _customLoaders.Add(customExport, newDataLoader);
            }
        }

        private bool IsStorageReady()
        {
            // Reloading still counts as ready, so data from a previous load stays readable while a
            // reload runs.
            return m_LoadingState == LoadingState.Loaded || m_LoadingState == LoadingState.Reloading;
        }

        internal string GetScriptByName(string name)
        {
            if (!IsStorageReady())
                return null;

            return _customLoaders[CUSTOM_VISUAL_SCRIPTING].GetScriptByName(name);
        }

        public string GetScriptById(string id)
        {
            if (!IsStorageReady())
                return null;

            return _customLoaders[CUSTOM_VISUAL_SCRIPTING].GetScriptById(id);
        }

        internal string GetRootEntityByName(string name)
        {
            if (!IsStorageReady())
                return null;

            // Root entities come only from the SmartObjects loader, and scripts only from the
            // VisualScripting one.
            return _customLoaders[CUSTOM_SMART_OBJECTS].GetRootEntityByName(name);
        }

        public string GetRootEntityById(string id)
        {
            if (!IsStorageReady())
                return null;

            return _customLoaders[CUSTOM_SMART_OBJECTS].GetRootEntityById(id);
        }

        internal string GetDictionary(string name)
        {
            if (!IsStorageReady())
                return null;
            
            // Checks existence first, so an unknown name returns null without a read from the
            // loader.
            return DoesDictionaryExist(name) ? _defaultLoader.GetDictionary(name, IsOfflineMode) : null;
        }

        internal string GetLocalization(string name)
        {
            if (!IsStorageReady())
                return null;

            return _defaultLoader.GetLocalization(name, IsOfflineMode);
        }

        public static string GetEnvironmentString(Elrolix.Constants.Environment env)
        {
            switch(env)
            {
                case Elrolix.Constants.Environment.Development:
                    return "dev";
                case Elrolix.Constants.Environment.Stage:
                    return "stage";
                case Elrolix.Constants.Environment.Production:
                    return "production";
                default:
                    // Any value outside the three handled environments throws.
                    throw new ArgumentOutOfRangeException("env", env, null);
            }
        }

        private void OnLoadCompleted(Action<LoaderResponseData> onCompleted,  LoaderResponseData data)
        {
            // The state becomes Loaded before the caller's callback runs, so the callback already
            // sees ready storage.
            m_LoadingState = LoadingState.Loaded;
            onCompleted(data);
        }

        public void PickLocalBranch()
        {
	        // Uses only the cached branch lists, with no settings fetch, and points every loader
	        // at the result, which may be null if nothing matched.
	        var branchName = FindAndApplyBranch();
	        SetActiveBranch(branchName);
        }
        
        private string FindAndApplyBranch()
        {
	        string branchName = null;
	        
	        // An explicit BranchName in the config wins and is returned even if the branch list
	        // lacks it, leaving _activeBranch null; otherwise the best match for this app version
	        // is used.
	        if(string.IsNullOrEmpty(_appConfig.BranchName))
	        {
		        _activeBranch = FindMyBranch();
		        branchName = _activeBranch?.Name;
	        }
	        else
	        {
		        _activeBranch = FindBranchByName(_appConfig.BranchName);
		        branchName = _appConfig.BranchName;
	        }
	        
	        return branchName;
        }

        public async System.Threading.Tasks.Task Load(Action<LoaderResponseData> onCompleted, Action<string, float> onProgress = null, int version = 0)
        {
	        // Settings are refreshed first so the branch lookup sees any newly downloaded branch
	        // list; if the refresh fails, the lookup still runs on cached files.
	        var globalSettingsCorrectlyLoaded = await LoadGlobalSettings();
	        
	        _activeBranch = null;
	        string branchName = FindAndApplyBranch();

	        if (string.IsNullOrEmpty(branchName))
	        {
		        string error = $"Couldn't find a suitable branch for {Application.version}, env = {_appConfig.Environment}";
		        IxvotraLogger.Critical(error, true);
		        // This path goes through the default loader's completion and leaves m_LoadingState
		        // unchanged.
		        await _defaultLoader.OnLoadCompleted(onCompleted, ResponseData.GetErrorResponse<LoaderResponseData>(Errors.Unknown, error));
	        }
	        else
	        {
		        if (globalSettingsCorrectlyLoaded)
		        {
			        await LoadFromBranch(branchName, onCompleted, onProgress, version);
		        }
		        else
		        {
			        var error = "Failed to connect to CDN";
			        // Nothing is downloaded without fresh settings, but the loaders are still
			        // pointed at the branch before the error is reported.
			        SetActiveBranch(branchName);
			        await _defaultLoader.OnLoadCompleted(onCompleted, ResponseData.GetErrorResponse<LoaderResponseData>(Errors.Unknown, error));
		        }
	        }
        }

        private async System.Threading.Tasks.Task LoadFromBranch(string activeBranch, Action<LoaderResponseData> onCompleted, Action<string, float> onProgress = null, int version = 0)
        {
	        SetActiveBranch(activeBranch);
	        
	        LoaderResponseData responseData = null;
		        
	        // Loaded becomes Reloading; any other state, such as a load already in progress,
	        // becomes Loading.
	        m_LoadingState = m_LoadingState == LoadingState.Loaded
		        ? LoadingState.Reloading
		        : LoadingState.Loading;

	        // Only the Loading state forwards progress to the default loader; custom loaders
	        // always receive onProgress.
	        var newOnProgress = m_LoadingState == LoadingState.Loading ? onProgress : null;
	        
	        // The callback only captures the response; the code below assumes Load invoked it
	        // before returning.
	        await _defaultLoader.Load((data) => responseData = data, newOnProgress, version); 
	        
	        
	        if (responseData.Success)
	        {
		        // Custom exports load one after another with the branch the default loader
		        // reports; their results are only logged and never change responseData.
		        var remoteBranch = _defaultLoader.GetBranch();
		        foreach (var custom in _customLoaders)
			        await custom.Value.Load((data) => { Debug.Log("custom " + custom.Key + " > " + data.Success); } , onProgress, version, remoteBranch); 
	        }
	        
	        // A positive requested version overrides the deploy version in the response.
	        if (version > 0)
		        responseData.DeployVersion = version;
	        
	        // On success in local mode, the contents of Temp/ are moved into the storage root; in
	        // resource-saving mode or on failure, every loader rereads its local version file
	        // instead.
	        if (responseData.Success && !_saveToResources)
		        MoveTempDirectory();
	        else
	        {
		        _defaultLoader.ReloadLocalVersionFile();
		        foreach (var custom in _customLoaders)
			        custom.Value.ReloadLocalVersionFile();
	        }

	        OnLoadCompleted(onCompleted, responseData);
        }

        private void MoveTempDirectory()
        {
            FileHelper.MoveDirectory("Temp/", "");
        }

        private async System.Threading.Tasks.Task<bool> LoadGlobalSettings()
        {
            // Returns false only when settings.json cannot be fetched or is empty. Example:
            // resources has branches version 3, local has 4 and remote has 5, so branches_v5.json
            // is fetched; if that fetch fails, the saved settings record version 4.
            string settings = await TryLoadFile("settings/"+_appConfig.ApiGameId+"/settings.json",  RequestType.CDN, null, false);
            if (!string.IsNullOrEmpty(settings))
            {
                var remoteSettings = ParseGlobalSettings(settings);

                // A download is considered only when the bundled copy is missing or its version
                // differs from the remote one, and then only when the local copy also fails that
                // test.
                if (_globalSettingsResources == null || _branchesFileResources == null || _globalSettingsResources.Branches.Version != remoteSettings.Branches.Version)
                {
	                if (_globalSettingsLocal == null || _branchesFileLocal == null || _globalSettingsLocal.Branches.Version != remoteSettings.Branches.Version)
	                {
		                var branches = await TryLoadFile($"settings/{_appConfig.ApiGameId}/branches_v{remoteSettings.Branches.Version}.json", RequestType.CDN, null, false);
		                if (!string.IsNullOrEmpty(branches))
		                {
			                // Saved to whichever store this loader writes to; the in-memory local
			                // copy is updated only in local mode.
			                Save(_branchesFileName, branches);
			                if (!_saveToResources)
				                _branchesFileLocal = ParseBranchesFile(branches);
		                }
		                else
		                {
			                // Records the version held locally, or 0, so a later run sees a
			                // mismatch and tries the download again.
			                remoteSettings.Branches.Version = _globalSettingsLocal?.Branches.Version ?? 0;
		                }
	                }
                }
                else
                {
	                // The bundled copy is current, so the local record keeps its own version, or 0
	                // without a local file; GetBranches then prefers the bundled copy.
	                if (!_saveToResources)
	                {
		                var localBranchesVersion = _globalSettingsLocal != null && _branchesFileLocal != null
			                ? _globalSettingsLocal.Branches.Version
			                : 0;
		                remoteSettings.Branches.Version = localBranchesVersion;
	                }
                }
                
                // Products follow the same rules as branches, checked against their own version.
                if (_globalSettingsResources == null || _productsFileResources == null || _globalSettingsResources.Products.Version != remoteSettings.Products.Version)
                {
	                if (_globalSettingsLocal == null || _productsFileLocal == null || _globalSettingsLocal.Products.Version != remoteSettings.Products.Version)
	                {
		                var products = await TryLoadFile($"products/{_appConfig.ApiGameId}/products_v{remoteSettings.Products.Version}.json", RequestType.CDN, null, false);
		                if (!string.IsNullOrEmpty(products))
		                {
			                Save(_productsFileName, products);
			                if (!_saveToResources)
				                _productsFileLocal = ParseProductsFile(products);
		                }
		                else
		                {
			                remoteSettings.Products.Version = _globalSettingsLocal?.Products.Version ?? 0;
		                }
	                }
                }
                else
                {
	                if (!_saveToResources)
	                {
		                var localProductsVersion = _globalSettingsLocal != null && _productsFileLocal != null
			                ? _globalSettingsLocal.Products.Version
			                : 0;
		                remoteSettings.Products.Version = localProductsVersion;
	                }
                }

                // Stores the adjusted versions rather than the raw remote ones, so later
                // comparisons reflect the files actually held.
                Save(_settingsFileName, JsonConvert.SerializeObject(remoteSettings));
                if (!_saveToResources)
	                _globalSettingsLocal = remoteSettings;
                
                return true;
            }

            return false;
        }

        private void SetActiveBranch(string branchName)
        {
            IxvotraLogger.Debug($"Choosing branch {branchName}");
            
            _defaultLoader.SetBranch(branchName);
            foreach (var custom in _customLoaders)
                custom.Value.SetBranch(branchName); 
        }

        internal GlobalSettings.TimeSettings GetTimeSettings()
        {
	        // Falls back to whichever copy has settings; when both do, the local copy wins only if
	        // its branches version is strictly higher, so ties go to resources.
	        if (_globalSettingsResources?.Settings == null)
		        return _globalSettingsLocal?.Settings;

	        if (_globalSettingsLocal?.Settings == null)
		        return _globalSettingsResources?.Settings;

	        if (_globalSettingsResources.Branches.Version < _globalSettingsLocal.Branches.Version)
		        return _globalSettingsLocal.Settings;
	        else
		        return _globalSettingsResources.Settings;
        }

        private BranchesFile GetBranches()
        {
	        // Uses the other copy when one side is missing its settings or its list; otherwise the
	        // local copy wins only with a strictly higher branches version.
	        if (_globalSettingsResources == null || _branchesFileResources == null)
		        return _branchesFileLocal;

	        if (_globalSettingsLocal == null || _branchesFileLocal == null)
		        return _branchesFileResources;

	        if (_globalSettingsResources.Branches.Version < _globalSettingsLocal.Branches.Version)
		        return _branchesFileLocal;
	        else
		        return _branchesFileResources;
        }

        internal ProductsFile GetProducts()
        {
	        // Same choice as GetBranches, based on the products version.
	        if (_globalSettingsResources == null || _productsFileResources == null)
		        return _productsFileLocal;

	        if (_globalSettingsLocal == null || _productsFileLocal == null)
		        return _productsFileResources;

	        if (_globalSettingsResources.Products.Version < _globalSettingsLocal.Products.Version)
		        return _productsFileLocal;
	        else
		        return _productsFileResources;
        }

        private BranchesFile.BranchInfo FindMyBranch()
        {
	        // Among branches usable for this app version and environment, returns the one with the
	        // highest Condition.MinVersion, and the earlier branch stays on a tie. Example: usable
	        // minimums 1.0.0 and 1.2.0 select the 1.2.0 branch.
	        var branchesFile = GetBranches();
	        var branches = branchesFile?.Branches;
            
	        if (branches == null)
		        return null;

	        Version appVersion;
	        if (onGetApplicationVersion != null) {
		        appVersion = onGetApplicationVersion();
	        } else if (!Version.TryParse(UnityEngine.Application.version, out appVersion)) {
		        IxvotraLogger.Debug("App version can't be parsed: " + UnityEngine.Application.version + ", should be in format: X.Y.Z (where X, Y, Z are integers).");
		        // An unparsable version falls back to ZeroVersion instead of stopping branch
		        // selection.
		        appVersion = BranchesFile.BranchCondition.ZeroVersion;
	        }

	        BranchesFile.BranchInfo goodBranch = null;
	        Version goodVersion = BranchesFile.BranchCondition.ZeroVersion;
	        foreach (var branch in branches) 
	        {
		        if (!branch.CanUseBranch(appVersion, _appConfig.Environment))
			        continue;

		        if (goodBranch == null || goodVersion < branch.Condition.MinVersion)
		        {
			        goodBranch = branch;
			        goodVersion = branch.Condition.MinVersion;
		        }
	        }

	        return goodBranch;
        }

        private BranchesFile.BranchInfo FindBranchByName(string name)
        {
            var branchesFile = GetBranches();
            var branches = branchesFile?.Branches;
            
            if (branches == null)
                return null;

	        // Returns the first branch whose name matches exactly, with case-sensitive comparison.
	        foreach (var branch in branches) {
                if (branch.Name == name)
					return branch;
            }

            return null;
        }

        private void Save(string fileName, string data)
        {
            // The target store depends on the mode fixed at construction.
            if(_saveToResources)
                FileHelper.SaveToResourcesFile(fileName, data);
            else
                FileHelper.SaveToFile(fileName, data);
        }

        internal static bool IsError(long code)
        {
            // Treats 404, 403 and 0 as errors; TryLoadFileWithCoroutine hands this check to
            // WebUtils.SendWebRequest.
            return code == 404 || code == 0 || code == 403;
        }

        /// <summary>
        /// Bridges a coroutine to async: StartRemoteCoroutine runs it, and this method yields until
        /// the completion callback clears loading. Returns the response text, or null when the
        /// request failed.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> TryLoadFile(string url, WebUtils.RequestsConfig config, 
	        RequestType requestType, Action<float> onProgress = null, bool optional = false)
        {
	        bool loading = true;
	        WWWResult result = new WWWResult();
	        
	        Coroutines.StartRemoteCoroutine(TryLoadFileWithCoroutine(url, result, config, requestType, onProgress, optional),
		        () => loading = false);

	        try
	        {
		        while (loading)
		        {
			        // Task.Yield keeps polling without blocking the thread; any exception is
			        // logged and rethrown unchanged.
			        await System.Threading.Tasks.Task.Yield();
		        }
	        }
	        catch (Exception e)
	        {
		        Debug.LogWarning(e);
		        throw;
	        }

	        return !result.Success ? null : result.GetResult();
        }

        public static async System.Threading.Tasks.Task<string> TryLoadFile(string url,
	        RequestType requestType,  Action<float> onProgress = null, bool optional = false)
        {
	        // Uses the static CDN config set by the most recent Loader construction.
	        return await TryLoadFile(url, _config, requestType, onProgress, optional);
        }

        /// <summary>
        /// Fills the shared WWWResult with the text and code 200 on success, or with the error and
        /// response code, and TryLoadFile reads that result afterwards.
        /// </summary>
        private static System.Collections.IEnumerator TryLoadFileWithCoroutine(string urlPostfix, WWWResult result, WebUtils.RequestsConfig config, 
	        RequestType requestType, System.Action<float> onProgress = null, bool optional = false)
        {
	        yield return WebUtils.SendWebRequest(config, urlPostfix, null, null, null, "get",
		        onProgress,
		        res =>
		        {
			        if (res.Success)
			        {
				        result.SetResult(res.Text, 200);
			        }
			        else
			        {
				        result.SetError(res.Error, res.Code);
			        }
		        }, IsError, !optional, requestType);
        }
        
        private static bool ShouldSendErrorEvent(long responseCode)
        {
	        // Unlike IsError, 500 counts here, while 403 and 0 do not.
	        if (responseCode == 404 || responseCode == 500)
		        return true;
	        return false;
        }
    }
}
