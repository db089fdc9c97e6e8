/*
 * Keeps a game's dictionaries, templates, localizations, data objects and smart object defaults in
 * sync with a remote CDN, and serves their text from either bundled resources or local storage.
 * Load fetches a remote versions file, then LoadDictionaries downloads data objects,
 * localizations, defaults and finally dictionaries, with up to five concurrent workers per batch.
 * Two VersionFile snapshots are shared by every method: _resourcesVersion, read once from
 * resources, and _localVersion, which is read from storage, updated as files are downloaded and
 * saved back at the end. Readers such as GetDictionary compare the two snapshots to choose the
 * newer copy of each file. SetBranch must be called before Load, because it builds the download
 * URL that LoadFile uses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrolix.API;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Dictionaries
{
	internal class DataLoader
	{
		/// <summary>
		/// Entity names in the versions file that group template documents; they also name the
		/// subfolders those documents live in.
		/// </summary>
		private const string TEMPLATE_SCRIPT = "VisualScripting.ScriptNode";
		private const string TEMPLATE_ROOT_ENTITY = "SmartObjects.RootEntity";
		private const string DICTIONARY_VERSIONS = "versions";
		/// <summary>
		/// Number of async workers that drain one shared download queue in UpdateDictionaries and
		/// UpdateLocalizations.
		/// </summary>
		private const int SIMULTANEOUS_DOWNLOADS = 5;

		/// <summary>
		/// Raised with the language code after each localization download attempt, whether it
		/// succeeded or failed.
		/// </summary>
		public static Action<string> onLocalizationWasUpdated;

		/// <summary>
		/// Built by SetBranch from _downloadUrlFormat; it stays null until a non-empty branch has
		/// been set.
		/// </summary>
		private string _downloadUrl;
		private readonly string _downloadUrlFormat;
		private readonly bool _saveToResources;
		private readonly bool _optional;
		private readonly string _versionsFileName;
		private readonly string _tempVersionsFileName;
		private readonly string _apiGameId;
		
		private string _branchName;
		private readonly string _localPathPrefix;
		/// <summary>
		/// Versions snapshot from storage; it is replaced with an empty VersionFile when the remote
		/// branch differs, and it is saved back after dictionaries are updated.
		/// </summary>
		private VersionFile _localVersion;
		/// <summary>
		/// Versions snapshot bundled with the build; it is null when the resources hold no versions
		/// file.
		/// </summary>
		private VersionFile _resourcesVersion;

		private enum DictionaryType
		{
			Json,
			XML
		}

		public const string TEMP_PRELOAD_FOLDER = "Temp/";
		/// <summary>
		/// While true, Save writes under TEMP_PRELOAD_FOLDER and LoadFromStorage reads that folder
		/// first; it is set only by the constructor and cleared by OnLoadCompleted, so only the
		/// first load after construction goes to Temp.
		/// </summary>
		private bool saveToTempFolder = false;
		/// <summary>
		/// Receives the parsed data objects and a completion action; callers below poll until that
		/// action has been invoked.
		/// </summary>
		private Action<DataObjects, Action> _checkDataObjectsStatus;

		internal void SetCheckDataObjectsMethod(Action<DataObjects, Action> checkDataObjectsStatus)
		{
			_checkDataObjectsStatus = checkDataObjectsStatus;
		}

		/// <summary>
		/// Example: apiGameId "g1" and localPathPrefix "pre/" give a versions file name of
		/// "g1_pre/versions" and a temp name of "Temp/g1_pre/versions".
		/// </summary>
		public DataLoader(string urlFormatWithoutEnv, string localPathPrefix, string apiGameId, bool saveToResources, bool optional = false)
		{
			_downloadUrlFormat = urlFormatWithoutEnv;
			_saveToResources = saveToResources;
			_optional = optional;
			_localPathPrefix = localPathPrefix;
			_versionsFileName = apiGameId + "_" + _localPathPrefix + DICTIONARY_VERSIONS;
			_tempVersionsFileName = TEMP_PRELOAD_FOLDER + _versionsFileName;
			_apiGameId = apiGameId;

			// In resources mode neither snapshot is loaded, so both stay null and every getter
			// falls back to its null branches.
			if (!saveToResources)
			{
				// copy version file if needed
				if (!FileHelper.IsFileExistsInStorage(_tempVersionsFileName))
				{
					// Seeds the temp folder with the current versions file so a preload starts
					// from the last saved state.
					FileHelper.CopyFile(_versionsFileName, _tempVersionsFileName);
				}
					
				// Must be set before the storage read below so that LoadFromStorage looks in Temp
				// first.
				saveToTempFolder = true;
				_localVersion = LoadLocalVersionsFromStorage();
				_resourcesVersion = LoadLocalVersionsFromResources();

				CreateFolders(apiGameId, string.Empty);
				CreateFolders(apiGameId, TEMP_PRELOAD_FOLDER);
			}
		}

		public void ReloadLocalVersionFile()
		{
			// Unlike the constructor, this never leaves the snapshot null.
			_localVersion = LoadLocalVersionsFromStorage() ?? new VersionFile();
		}
		
		/// <summary>
		/// Ensures "&lt;prefix&gt;g1_Localization" exists, plus the prefix folder itself or
		/// "&lt;prefix&gt;g1_&lt;localPathPrefix&gt;" when a path prefix is set.
		/// </summary>
		private void CreateFolders(string apiGameId, string prefix)
		{
			FileHelper.CheckRelativeFolder(prefix + apiGameId + "_Localization");
			if (string.IsNullOrEmpty(_localPathPrefix))
				FileHelper.CheckRelativeFolder(prefix);
			else
				FileHelper.CheckRelativeFolder(prefix + GetDictionaryName(""));
		}
		
		public string GetBranch()
		{
			return _branchName;
		}

		public string GetActualBranch()
		{
			// Reports the branch of whichever snapshot IsDefaultResources selects, which can
			// differ from the branch set by SetBranch.
			return GetActualVersionFile()?.Branch?.Name;
		}

		public void SetBranch(string branchName)
		{
			_branchName = branchName;
			// An empty branch keeps the previous _downloadUrl rather than clearing it.
			if (!string.IsNullOrEmpty(_branchName))
			_downloadUrl = string.Format(_downloadUrlFormat, ConvertBranchName(_branchName));
		}

		public bool CanUseResources()
		{
			if (_resourcesVersion == null)
				return false;
			// Resources are usable only when they were built for the branch set by SetBranch.
			return _resourcesVersion?.Branch?.Name == _branchName;
		}

		private bool CanUseCache()
		{
			// An empty branch never matches, so no cache is used before SetBranch gets a real
			// name.
			return _localVersion?.Branch?.Name == _branchName
			       && !string.IsNullOrEmpty(_branchName);
		}

		private static string ConvertBranchName(string branchName)
		{
			// Example: "feature/login" becomes "feature.login", which keeps the branch as a single
			// URL path segment.
			return branchName?.Replace("/", ".");
		}

		internal int GetDeployVersion()
		{
			// Returns 0 when no snapshot is available.
			return GetActualVersionFile()?.DeployVersion ?? 0;
		}

		public string GetAddressablesUrl(Constants.DevicePlatform devicePlatform)
		{
			AddressablesFile addressables = GetActualVersionFile()?.Addressables;
			if (addressables?.Platforms == null)
				return null;

			// Platform data is keyed by the integer value of the device platform enum.
			if (!addressables.Platforms.TryGetValue((int)devicePlatform, out var platformData))
			{
				Debug.LogError($"Platform wasn't found {devicePlatform.ToString()}");
				return null;
			}

			string baseUrl = Constants.GeneralConstants.CDN_URLS[0];
			// Example: hash "ab12" for game "g1" gives "<first CDN url>bundle/g1/ab12".
			return $"{baseUrl}bundle/{_apiGameId}/{platformData.Hash}";
		}

		public static Constants.DevicePlatform ConvertRuntimePlatformToDevicePlatform(RuntimePlatform target)
		{
			switch (target)
			{
				case RuntimePlatform.WindowsPlayer: return Constants.DevicePlatform.WindowsPlayer;
				case RuntimePlatform.OSXPlayer: return Constants.DevicePlatform.OSXPlayer;
				case RuntimePlatform.LinuxPlayer: return Constants.DevicePlatform.LinuxPlayer;
				// Other platforms are cast by their numeric value, so this relies on both enums
				// sharing those values.
				default: return (Constants.DevicePlatform)target;
			}
		}

		internal bool DoesDictionaryExist(string key)
		{
			return GetActualVersionFile()?.GetDictionaryByName(key) != null;
		}

		/// <summary>
		/// Decides whether readers should take everything from resources instead of comparing per
		/// file versions.
		/// </summary>
		private bool IsDefaultResources()
		{
			if (CanUseResources())
			{
				// If we have somehow higher version on storage
				// e.g. we did Initial Load, before the game was disconnected from internet
				// and then player made Reload
				if (CanUseCache())
				{
					// When both snapshots match the branch, the higher deploy version wins; for
					// resources 5 and storage 7 this returns false, so storage is used.
					return _resourcesVersion.DeployVersion > _localVersion.DeployVersion;
				}

				return true;
			}

			// Resources from another branch are still preferred when the storage cache is unusable
			// too.
			if (_resourcesVersion != null)
			{
				if (!CanUseCache())
				{
					return true;
				}
			}
			return false;
		}

		private VersionFile GetActualVersionFile()
		{
			if (IsDefaultResources())
				return _resourcesVersion;
			return _localVersion;
		}

		internal Dictionary<string, UNLocalizationInfo.LanguageInfo> GetAllAvailableLanguages()
		{
			// Chooses one language table: if only one snapshot has localization info it is
			// returned as is, and otherwise resources win when the cache is unusable or when they
			// match the branch with a version at least as high.
			UNLocalizationInfo resLocalization = _resourcesVersion?.Localization;
			UNLocalizationInfo localizationInfo = _localVersion?.Localization;
			
			if (resLocalization == null)
				return localizationInfo?.Languages;
			
			if (localizationInfo == null)
				return resLocalization.Languages;

			if (!CanUseCache())
				return resLocalization.Languages;
				
			if (CanUseResources() && resLocalization.Version >= localizationInfo.Version)
				return resLocalization.Languages;
			
			return localizationInfo?.Languages;
		}

		public async Task Load(Action<LoaderResponseData> onCompleted, Action<string, float> onProgress, int version, string parentRemoteBranch = null)
		{
			// Progress for the versions file is reported under the name "versions" at 0 before any
			// download.
			onProgress?.Invoke(DICTIONARY_VERSIONS, 0.0f);
			// load versions first
			string data = await LoadFile(DICTIONARY_VERSIONS, DictionaryType.Json, version, _optional);
			// until it is loaded no one can get the dictionary
			VersionFile versions;
			try
			{
				versions = ParseVersions(data);
			}
			catch (Exception)
			{
				// Malformed JSON is reported as an error response, and OnLoadCompleted still runs
				// so data objects are prepared and the callback fires.
				var r = ResponseData.GetErrorResponse<LoaderResponseData>(Errors.StorageError, "Failed to load remote versions file. Can not parse server response.");
				await OnLoadCompleted(onCompleted, r);
				return;
			}

			// Empty data parses to null, which is reported separately from malformed JSON.
			if (versions == null)
			{
				var res = ResponseData.GetErrorResponse<LoaderResponseData>(Errors.StorageError, "Failed to load remote versions file. Didn't you forget to deploy balance in dashboard?");
				await OnLoadCompleted(onCompleted, res);
				return;
			}

			await LoadDictionaries(versions, parentRemoteBranch, onProgress, onCompleted);
		}

		internal string GetScriptByName(string name)
		{
			return GetTemplateByName(TEMPLATE_SCRIPT, name);
		}

		internal string GetRootEntityByName(string name)
		{
			return GetTemplateByName(TEMPLATE_ROOT_ENTITY, name);
		}
		
		public string GetScriptById(string id)
		{
			return GetTemplateById(TEMPLATE_SCRIPT, id);
		}

		public string GetRootEntityById(string id)
		{
			return GetTemplateById(TEMPLATE_ROOT_ENTITY, id);
		}

		public List<string> GetAllScripts()
		{
			return GetAllDocuments(TEMPLATE_SCRIPT);
		}
		
		/// <summary>
		/// Every path out of a load ends here: outside resources and optional mode it first loads
		/// data objects and smart object defaults into memory, then clears the temp flag so later
		/// saves go to the normal folders, then invokes the callback.
		/// </summary>
		internal async Task OnLoadCompleted(Action<LoaderResponseData> onCompleted, LoaderResponseData data)
		{
			if (!_optional && !_saveToResources)
			{
				//perform initial load for smart objects
				await PrepareDataObjects(true);
				PrepareSmartObjectsDefaults();
			}

			saveToTempFolder = false;
			onCompleted(data);
		}

		private async Task LoadDictionaries(VersionFile versions, string parentRemoteBranch, Action<string, float> onProgress = null, Action<LoaderResponseData> onCompleted = null)
		{
			// check for new folders
			CheckForNewFolders(versions);

			// A versions file without a branch inherits the caller's parent branch.
			string versionBranch = versions.Branch?.Name ?? parentRemoteBranch;

			// back compatible
			if (_localVersion == null || _localVersion.Branch?.Name != versionBranch)
			{
				// A cache from another branch is discarded, so the comparisons below only consider
				// resources and the remote file.
				_localVersion = new VersionFile();
			}

			// Optional loaders fetch only dictionaries; data objects, localizations and defaults
			// run in this order and each awaits its own downloads.
			if (!_optional)
			{
				await UpdateDataObjects(versions);
				await UpdateLocalizations(versions);
				await UpdateSmartObjectsDefaults(versions);
			}

			try
			{
				await UpdateDictionaries(versions, versionBranch, onProgress, onCompleted);
			}
			catch (Exception e)
			{
				// Cancellations are rethrown without logging; every other exception is logged as
				// critical before being rethrown.
				if (e is OperationCanceledException || e.InnerException is TaskCanceledException)
				{
					//Sometimes the exception is wrapped inside another exception
					// In this case we don't want to fill our logs with exceptions
				}
				else
				{
					IxvotraLogger.Critical("**Exception, LoadDictionaries: " + e, true);
				}

				throw;
			}
		}

		/// <summary>
		/// Both blocks can run; when they do, the storage defaults are passed to SmartStorage after
		/// the resources defaults.
		/// </summary>
		private void PrepareSmartObjectsDefaults()
		{
			// add the default values from res folder if there is no in storage
			// or if we force to take from res folder
			// default file in Res folder
			if (CanUseResources() || IsDefaultResources())
			{
				string path = _apiGameId + "_Cache/so_defaults";
				string data = FileHelper.LoadFromResourcesFile(path);
				if (string.IsNullOrEmpty(data))
				{
					IxvotraLogger.Critical("Failed to read file " + path, true);
				}
				else
				{
					var smartObjectsDefaults = JsonConvert.DeserializeObject<SmartObjectsDefaults>(data);
					SmartStorage.InitSmartObjectsDefaults(smartObjectsDefaults.Defaults);
				}
			}

			if (_localVersion?.SmartObjectsDefaultsInfo != null)
			{
				// Storage defaults are read only when the cache matches the branch or resources
				// are not the default source.
				if (CanUseCache() || !IsDefaultResources())
				{
					string path = _apiGameId + "_Cache/so_defaults";
					string data = LoadFromStorage(path);
					if (string.IsNullOrEmpty(data))
					{
						IxvotraLogger.Critical("Failed to read file " + path, true);
						return;
					}
					var smartObjectsDefaults = JsonConvert.DeserializeObject<SmartObjectsDefaults>(data);
					SmartStorage.InitSmartObjectsDefaults(smartObjectsDefaults.Defaults);
				}
			}
		}

		private async Task UpdateSmartObjectsDefaults(VersionFile versions, Action<LoaderResponseData> onCompleted = null)
		{
			if (versions.SmartObjectsDefaultsInfo == null)
				return;

			// A missing snapshot or missing defaults info counts as version 0.
			int localVersion = _localVersion?.SmartObjectsDefaultsInfo?.Version ?? 0;
			int resVersion = _resourcesVersion?.SmartObjectsDefaultsInfo?.Version ?? 0;
			int actualVersion = versions.SmartObjectsDefaultsInfo.Version;

			// Outside resources mode the download is skipped when the remote version already
			// equals the bundled or the cached one; for example, resources 3, cache 0 and remote 3
			// skip it.
			if (!_saveToResources && (actualVersion == resVersion || actualVersion == localVersion))
			{
				return;
			}
				
			var data = await Loader.TryLoadFile(versions.SmartObjectsDefaultsInfo.Path, RequestType.CDN, null);
			if (string.IsNullOrEmpty(data))
			{
				IxvotraLogger.Critical("Failed to download smart objects defaults at path " + versions.SmartObjectsDefaultsInfo.Path, true);
				return;
			}
			
			var fileName = _apiGameId + "_Cache/so_defaults";
			Save(fileName, data);
			// The cached version is recorded only after the file was saved, so a failed download
			// is retried on the next load.
			_localVersion?.SyncDataObjectsDefaults(versions.SmartObjectsDefaultsInfo);
		}

		private async Task UpdateDictionaries(VersionFile versions, string versionBranch, Action<string, float> onProgress = null, Action<LoaderResponseData> onCompleted = null)
		{
			// "Updated" entries need their file downloaded; "affected" entries are only reported
			// to the caller in the response.
			CollectAllDictionariesToUpdate(versions, out List<DictionaryToUpdate> dictionariesToUpdate, out List<DictionaryToUpdate> affectedDictionaries);

			// Must run after collection, because it resets entries whose comparisons above would
			// otherwise change.
			CleanUpDictionaries(versions);

			int number = 0;
			int downloadedNumber = 0;
			var failedDictionaries = new List<IDictionaryInfo>();
			var updatedDictionaries = new List<IDictionaryInfo>();
			
			// Each Run call is a worker sharing the counters below; a worker takes the next index,
			// awaits the download and then loops, so at most five downloads are in flight.
			var tasks = new Task[SIMULTANEOUS_DOWNLOADS] ;
			for (int i = 0; i < SIMULTANEOUS_DOWNLOADS; i++)
			{
				tasks[i] = Run();
			}
			
			await Task.WhenAll(tasks);

			async Task Run()
			{
				while (number < dictionariesToUpdate.Count)
				{
					var dictToUpd = dictionariesToUpdate[number++];
					var result = await DownloadDictionary(dictToUpd);
					++downloadedNumber;
					// Progress is the fraction finished over the whole queue; after 3 of 12
					// downloads it reports 0.25.
					onProgress?.Invoke(dictToUpd.Info.Name, downloadedNumber / (float) dictionariesToUpdate.Count);
					if (!result)
					{
						failedDictionaries.Add(dictToUpd.Info);
					}
					else
					{
						updatedDictionaries.Add(dictToUpd.Info);
					}
				}
			}

			LoaderResponseData loaderResponseData;
			// Any failure makes the whole response an error that lists each failed dictionary as "
			// name vN;", but successful files stay saved.
			if (failedDictionaries.Count > 0)
			{
				string errorMessage = "[Failed to load Dictionaries]";
				foreach (var failed in failedDictionaries)
				{
					errorMessage += $" {failed.Name} v{failed.Version};";
				}

				IxvotraLogger.Critical(errorMessage, true);
				loaderResponseData = ResponseData.GetErrorResponse<LoaderResponseData>(Errors.StorageError, errorMessage);
			}
			else
			{
				loaderResponseData = ResponseData.GetSuccessResponse<LoaderResponseData>();
			}

			if (updatedDictionaries.Count > 0)
			{
				loaderResponseData.UpdatedDictionaries = new string[updatedDictionaries.Count];
				for (int i = 0; i < updatedDictionaries.Count; i++)
				{
					loaderResponseData.UpdatedDictionaries[i] = updatedDictionaries[i].Name;
				}
			}
			
			if (affectedDictionaries.Count > 0)
			{
				loaderResponseData.AffectedDictionaries = new string[affectedDictionaries.Count];
				for (int i = 0; i < affectedDictionaries.Count; i++)
				{
					loaderResponseData.AffectedDictionaries[i] = affectedDictionaries[i].Info.Name;
				}
			}

			// The snapshot is stamped with the remote deploy version, branch and addressables,
			// then saved, even when some downloads failed.
			_localVersion.DeployVersion = versions.DeployVersion;
			_localVersion.Branch = new VersionFile.VersionBranch(versionBranch);
			_localVersion.Addressables = versions.Addressables;

			string data = JsonConvert.SerializeObject(_localVersion);
			Save(_versionsFileName, data);

			// Reported through GetDeployVersion, so it can come from resources rather than from
			// the file just saved.
			loaderResponseData.DeployVersion = GetDeployVersion();
			await OnLoadCompleted(onCompleted, loaderResponseData);
		}

		private void CleanUpDictionaries(VersionFile versions)
		{
			// Iterates backwards so RemoveAt keeps the remaining indexes valid.
			for (int i = _localVersion.AllDictionaries.Count - 1; i >= 0; i--)
			{
				var localDictionary = _localVersion.AllDictionaries[i];
				if (!versions.HasDictionary(localDictionary))
				{
					_localVersion.RemoveDictionary(localDictionary);
					_localVersion.AllDictionaries.RemoveAt(i);
				}
			}
			
			foreach (var vDictionary in versions.AllDictionaries)
			{
				if (!_localVersion.HasDictionary(vDictionary))
					_localVersion.CreateNewDictionary(vDictionary.GetUniqueId(), vDictionary.Name, 0, 0);
			}
			
			for (int a = _localVersion.AllEntities.Count - 1; a >= 0; a--)
			{
				var localEntity = _localVersion.AllEntities[a];
				var resEntity = versions.GetEntityByName(localEntity.Name);
				for (int d = localEntity.AllDocuments.Count - 1; d >= 0; d--)
				{
					// Documents are dropped when their entity is gone from the remote file or no
					// longer lists them.
					if (resEntity?.HasDictionary(localEntity.AllDocuments[d]) != true)
						localEntity.AllDocuments.RemoveAt(d);
				}
			}
		}

		private void CollectAllDictionariesToUpdate(VersionFile versions, out List<DictionaryToUpdate> updatedDictionaries, out List<DictionaryToUpdate> affectedDictionaries)
		{
			updatedDictionaries = new List<DictionaryToUpdate>();
			affectedDictionaries = new List<DictionaryToUpdate>();
			
			// As we're saving String Table to resources, Dashboard just returns 2 in result, so we have to download all
			if (_saveToResources || (_localVersion == null && _resourcesVersion == null))
			{
				foreach (var versionsDictionary in versions.AllDictionaries)
				{
					updatedDictionaries.Add(new DictionaryToUpdate { Info = versionsDictionary });
					affectedDictionaries.Add(new DictionaryToUpdate { Info = versionsDictionary });
				}

				if (versions.AllEntities != null)
				{
					foreach (var entityInfo in versions.AllEntities)
					{
						if (entityInfo.AllDocuments != null)
						{
							foreach (var dictionaryInfo in entityInfo.AllDocuments)
							{
								updatedDictionaries.Add(new DictionaryToUpdate { Info = dictionaryInfo, Url = entityInfo.Name });
								affectedDictionaries.Add(new DictionaryToUpdate { Info = dictionaryInfo, Url = entityInfo.Name });
							}
						}
					}
				}
			}
			else
			{
				foreach (var versionsDictionary in versions.AllDictionaries)
				{
					// A file is downloaded only when neither the cache nor the resources already
					// hold an equal entry.
					if (_localVersion == null || !_localVersion.HasEqualDictionary(versionsDictionary))
					{
						if (_resourcesVersion == null ||
						    !_resourcesVersion.HasEqualDictionary(versionsDictionary))
						{
							updatedDictionaries.Add(new DictionaryToUpdate { Info = versionsDictionary });
						}
					}

					if (_localVersion == null || !_localVersion.HasEqualDictionaryVer2(versionsDictionary))
					{
						if (_resourcesVersion == null ||
						    !_resourcesVersion.HasEqualDictionaryVer2(versionsDictionary))
						{
							// The second comparison is recorded on the cache immediately, before
							// any download takes place.
							_localVersion?.SynchVersion2(versionsDictionary);
							affectedDictionaries.Add(new DictionaryToUpdate { Info = versionsDictionary });
						}
					}
				}

				if (versions.AllEntities != null)
				{
					foreach (var entityInfo in versions.AllEntities)
					{
						if (entityInfo.AllDocuments != null)
						{
							var localEntityInfo = _localVersion?.GetEntityByName(entityInfo.Name);
							var resEntityInfo = _resourcesVersion?.GetEntityByName(entityInfo.Name);

							foreach (var dictionaryInfo in entityInfo.AllDocuments)
							{
								if (localEntityInfo == null || !localEntityInfo.HasEqualDictionary(dictionaryInfo))
								{
									if (resEntityInfo == null ||
									    !resEntityInfo.HasEqualDictionary(dictionaryInfo))
									{
										// Url carries the entity name, so DownloadDictionary
										// fetches "Entity/Document".
										updatedDictionaries.Add(new DictionaryToUpdate { Info = dictionaryInfo, Url = entityInfo.Name });
									}
								}
								
								if (localEntityInfo == null || !localEntityInfo.HasEqualDictionaryVer2(dictionaryInfo))
								{
									if (resEntityInfo == null ||
									    !resEntityInfo.HasEqualDictionaryVer2(dictionaryInfo))
									{
										_localVersion?.SynchVersion2(dictionaryInfo);
										affectedDictionaries.Add(new DictionaryToUpdate { Info = dictionaryInfo, Url = entityInfo.Name });
									}
								}
							}
						}
					}
				}
			}
		}

		private async Task<bool> DownloadDictionary(DictionaryToUpdate dictionaryToUpdate)
		{
			var dictionary = dictionaryToUpdate.Info;
			// Example: document "Boss" in entity "SmartObjects.RootEntity" is fetched as
			// "SmartObjects.RootEntity/Boss_v4.json" and saved as
			// "g1_<prefix>SmartObjects.RootEntity/Boss".
			var url = dictionary.Name;
			if (!string.IsNullOrEmpty(dictionaryToUpdate.Url))
			{
				url = dictionaryToUpdate.Url + "/" + url;
			}
			string data = await LoadFile(url, DictionaryType.Json, dictionary.Version, false);
			
			bool result = false;
			if (!string.IsNullOrEmpty(data))
			{
				result = true;
				Save(GetDictionaryName(url), data);
				// The cache records the new version only after the file is saved, so a failure
				// keeps the old version and is retried later.
				_localVersion.SynchDictionaries(dictionaryToUpdate);
			}
			else
			{
				IxvotraLogger.Critical("Error when loading dictionary " + dictionary.Name + " v = " + dictionary.Version, true);
			}

			return result;
		}

		private async Task<string> LoadFile(string name, DictionaryType type, int version, bool optional)
		{
			// Version 0 omits the suffix: "Items" gives "<url>Items.json", while version 3 gives
			// "<url>Items_v3.json".
			return await Loader.TryLoadFile(_downloadUrl + name + (version != 0 ? "_v" + version : "") + GetExtension(type), RequestType.CDN, null, optional);
		}
		private VersionFile ParseVersions(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				return JsonConvert.DeserializeObject<VersionFile>(data);
			}

			return null;
		}

		/// <summary>
		/// Resources are used by default; otherwise storage wins when resources lack the entry or
		/// the cache has a different positive version, and every other case reads resources.
		/// </summary>
		private string GetTemplateByName(string templateName, string name)
		{
			bool useDefaultResources = IsDefaultResources();
			string fileName = GetDictionaryName(templateName + "/" + name);
			if (useDefaultResources)
			{
				return FileHelper.LoadFromResourcesFile(fileName);
			}

			var resDictInfo = _resourcesVersion?.GetEntityByName(templateName)?.GetDictionaryByName(name);
			var localDictInfo = _localVersion?.GetEntityByName(templateName)?.GetDictionaryByName(name);

			if (resDictInfo == null)
			{
				return LoadFromStorage(fileName);
			}

			if (localDictInfo != null && resDictInfo.Version != localDictInfo.Version && localDictInfo.Version > 0)
			{
				return LoadFromStorage(fileName);
			}

			return FileHelper.LoadFromResourcesFile(fileName);
		}

		/// <summary>
		/// Follows the same rules as GetTemplateByName, but the id is resolved to a name in each
		/// snapshot, and the file is named after the entry that was chosen.
		/// </summary>
		private string GetTemplateById(string templateName, string id)
		{
			var resDictInfo = _resourcesVersion?.GetEntityByName(templateName)?.GetDictionaryById(id);
			var localDictInfo = _localVersion?.GetEntityByName(templateName)?.GetDictionaryById(id);
			
			if (IsDefaultResources())
			{
				return resDictInfo == null ? null : FileHelper.LoadFromResourcesFile(GetDictionaryName(templateName + "/" + resDictInfo.Name));
			}

			if (resDictInfo == null)
			{
				if (localDictInfo == null)
					return null;
				
				var fileName = GetDictionaryName(templateName + "/" + localDictInfo.Name);
				return LoadFromStorage(fileName);
			}

			if (localDictInfo != null && resDictInfo.Version != localDictInfo.Version && localDictInfo.Version > 0)
			{
				var fileName = GetDictionaryName(templateName + "/" + localDictInfo.Name);
				return LoadFromStorage(fileName);
			}

			return FileHelper.LoadFromResourcesFile(GetDictionaryName(templateName + "/" + resDictInfo.Name));
		}

		/// <summary>
		/// Returns the text of every document under an entity, taking each from whichever copy is
		/// newer; files that fail to load are added as they come back.
		/// </summary>
		private List<string> GetAllDocuments(string entityName)
		{
			if (_localVersion == null && _resourcesVersion == null)
				return null;
			
			List<string> allScripts = new List<string>();

			void AddScripts(UNEntityInfo script, bool local)
			{
				if (script?.AllDocuments == null)
					return;

				foreach (var doc in script.AllDocuments)
				{
					string fileName = GetDictionaryName(script.Name + "/" + doc.Name);
					string data = local ? LoadFromStorage(fileName) : FileHelper.LoadFromResourcesFile(fileName);
					allScripts.Add(data);
				}
			}

			// A copy without the entity adds nothing, so only the other one is read.
			if (_localVersion?.GetEntityByName(entityName) == null)
			{
				AddScripts(_resourcesVersion?.GetEntityByName(entityName), false);				
			}
			else if (_resourcesVersion?.GetEntityByName(entityName) == null)
			{
				AddScripts(_localVersion.GetEntityByName(entityName), true);				
			}
			else
			{
				UNEntityInfo resourceEntity = _resourcesVersion.GetEntityByName(entityName);
				UNEntityInfo entity = _localVersion.GetEntityByName(entityName);
				foreach (var doc in resourceEntity.AllDocuments)
				{
					string fileName = GetDictionaryName(resourceEntity.Name + "/" + doc.Name);
					string data = null;
					// A document that the cache does not list gets a version of -1, the value the
					// loop below treats as absent, so it is read from resources.
					if (doc.Version >= entity.GetDictionaryVersionById(doc.GetUniqueId()))
					{
						// res is newer or the same as local
						data = FileHelper.LoadFromResourcesFile(fileName);
					}
					else
					{
						// local is newer than res
						data = LoadFromStorage(fileName);
					}

					allScripts.Add(data);
				}

				// Check if local version has something new
				foreach (var doc in entity.AllDocuments)
				{
					// Adds documents that exist only in the cache, which the resources loop above
					// cannot see.
					if (resourceEntity.GetDictionaryVersionById(doc.GetUniqueId()) == -1)
					{
						string fileName = GetDictionaryName(entity.Name + "/" + doc.Name);
						string data = LoadFromStorage(fileName);
						allScripts.Add(data);
					}
				}
			}
			
			return allScripts;
		}

		/// <summary>
		/// takeFromResources and IsDefaultResources both bypass the version comparison below.
		/// </summary>
		public string GetDictionary(string name, bool takeFromResources)
		{
			string fileName = GetDictionaryName(name);

			if (takeFromResources)
			{
				return FileHelper.LoadFromResourcesFile(fileName);
			}

			if (IsDefaultResources())
			{
				return FileHelper.LoadFromResourcesFile(fileName);
			}

			VersionFile local = _localVersion;
			VersionFile res = _resourcesVersion;
			
			if (local == null)
			{
				return res != null ? FileHelper.LoadFromResourcesFile(fileName) : null;
			}

			int localVersion = local.GetDictionaryVersion(name);
			if (res == null)
				return LoadFromStorage(fileName);
			
			int resVersion = res.GetDictionaryVersion(name);
			
			// Storage wins only for a downloaded version that differs: cache 4 and resources 3
			// read storage, while cache 0 or cache 4 with resources 4 read resources.
			if (localVersion > 0 && localVersion != resVersion)
				return LoadFromStorage(fileName);
			
			return FileHelper.LoadFromResourcesFile(fileName);
		}

		/// <summary>
		/// Uses the same rules as GetDictionary, but with localization versions and file names.
		/// </summary>
		public string GetLocalization(string name, bool takeFromResources)
		{
			string fileName = GetLocalizationName(name);

			if (takeFromResources)
			{
				return FileHelper.LoadFromResourcesFile(fileName);
			}

			if (IsDefaultResources())
			{
				return FileHelper.LoadFromResourcesFile(fileName);
			}

			VersionFile local = _localVersion;
			VersionFile res = _resourcesVersion;
			
			if (local == null)
			{
				return res != null ? FileHelper.LoadFromResourcesFile(fileName) : null;
			}
			
			int localVersion = local.GetLocalizationVersion(name);
			if (res == null)
				return LoadFromStorage(fileName);
			
			int resVersion = res.GetLocalizationVersion(name);
			
			if (localVersion > 0 && localVersion != resVersion)
				return LoadFromStorage(fileName);
			
			return FileHelper.LoadFromResourcesFile(fileName);
		}
		
		private VersionFile LoadLocalVersionsFromStorage()
		{
			string data = LoadFromStorage(_versionsFileName);
			if (!string.IsNullOrEmpty(data))
			{
				return ParseVersions(data);
			}

			return null;
		}

		private VersionFile LoadLocalVersionsFromResources()
		{
			string data = FileHelper.LoadFromResourcesFile(_versionsFileName);
			if (!string.IsNullOrEmpty(data))
			{
				return ParseVersions(data);
			}

			return null;
		}

		/// <summary>
		/// Resources mode writes into resources and ignores the temp flag.
		/// </summary>
		private void Save(string fileName, string data)
		{
			if (_saveToResources)
			{
				FileHelper.SaveToResourcesFile(fileName, data);
			}
			else
			{
				if (saveToTempFolder)
					FileHelper.SaveToFile(TEMP_PRELOAD_FOLDER + fileName, data);
				else
					FileHelper.SaveToFile(fileName, data);
			}
		}
		
		/// <summary>
		/// During a preload the temp copy is preferred, and the normal file is the fallback when
		/// the temp copy is empty or missing.
		/// </summary>
		private string LoadFromStorage(string fileName)
		{
			if (saveToTempFolder)
			{
				string data = FileHelper.LoadFromFile(TEMP_PRELOAD_FOLDER + fileName);
				if (!string.IsNullOrEmpty(data))
					return data;
			}

			return FileHelper.LoadFromFile(fileName);
		}
		
		private async Task<bool> DownloadLocalization(LocalizationToUpdate localizationToUpdate, VersionFile localVersions)
		{
			// Example: game "g1", branch "main" and code "en" at version 3 fetch
			// "localization/g1/main/en_v3.json" and save it as "g1_Localization/en".
			var baseUrl = $"localization/{_apiGameId}/{ConvertBranchName(_branchName)}/";
			string url = $"{baseUrl}{localizationToUpdate.Code}_v{localizationToUpdate.Version}.json";
			string fileName = _apiGameId + "_Localization/" + localizationToUpdate.Code;

			var data = await Loader.TryLoadFile(url, RequestType.CDN, null);
			bool result = false;
			if (!String.IsNullOrEmpty(data))
			{
				result = true;
				Save(fileName, data);
				localVersions.SyncLocalizations(localizationToUpdate);
			}
			else
			{
				IxvotraLogger.Critical("Failed to download Localization file at path " + url, true);
			}
			
			onLocalizationWasUpdated?.Invoke(localizationToUpdate.Code);
			return result;
		}

		private async Task UpdateLocalizations(VersionFile versions)
		{
			// The overall localization version is copied to the cache before any language is
			// downloaded.
			if (_localVersion != null) _localVersion.Localization.Version = versions.Localization.Version;
			var localizationsToUpdate = CollectAllLocalizationsToUpdate(versions);

			// Runs after collection so that the zero-version placeholders it adds do not affect
			// which languages are queued.
			CleanUpLocalizations(versions);

			int number = 0;
			int downloadedNumber = 0;
			var failedLocalizations = new List<LocalizationToUpdate>();

			var tasks = new Task[SIMULTANEOUS_DOWNLOADS] ;
			for (int i = 0; i < SIMULTANEOUS_DOWNLOADS; i++)
			{
				tasks[i] = Run();
			}
			
			await Task.WhenAll(tasks);

			// Same worker pattern as UpdateDictionaries, but without progress reporting or a
			// result response.
			async Task Run()
			{
				while (number < localizationsToUpdate.Count)
				{
					var localizationToUpdate = localizationsToUpdate[number++];
					var result = await DownloadLocalization(localizationToUpdate, _localVersion);
					++downloadedNumber;
					if (!result)
					{
						failedLocalizations.Add(localizationToUpdate);
					}
				}
			}
		}

		private List<LocalizationToUpdate> CollectAllLocalizationsToUpdate(VersionFile versions)
		{
			var localizationsToUpdate = new List<LocalizationToUpdate>();

			// Full mode queues every remote language.
			if (_saveToResources || (_localVersion == null && _resourcesVersion == null))
			{
				foreach (var versionsLanguage in versions.Localization.Languages)
				{
					localizationsToUpdate.Add(new LocalizationToUpdate()
					{
						Version = versionsLanguage.Value.Version,
						Code = versionsLanguage.Key
					});
				}
			}
			else
			{
				foreach (var versionsLanguage in versions.Localization.Languages)
				{
					if (_localVersion == null || !_localVersion.HasEqualLocalization(versionsLanguage.Key, versionsLanguage.Value.Version))
					{
						if (_resourcesVersion == null || !_resourcesVersion.HasEqualLocalization(versionsLanguage.Key, versionsLanguage.Value.Version))
						{
							localizationsToUpdate.Add(new LocalizationToUpdate()
							{
								Code = versionsLanguage.Key,
								Version = versionsLanguage.Value.Version
							});
						}
					}
				}
			}

			return localizationsToUpdate;
		}

		private void CleanUpLocalizations(VersionFile versions)
		{
			var languagesToRemove = new List<string>();
			// Keys are collected first because the dictionary cannot be modified while it is being
			// enumerated.
			foreach (var language in _localVersion.Localization.Languages)
			{
				versions.Localization.Languages.TryGetValue(language.Key, out var foundLanguage);
				if (foundLanguage == null)
				{
					languagesToRemove.Add(language.Key);
				}
			}
			
			foreach (var languageToRemove in languagesToRemove)
			{
				_localVersion.Localization.Languages.Remove(languageToRemove);
			}

			foreach (var language in versions.Localization.Languages)
			{
				if (!_localVersion.Localization.Languages.ContainsKey(language.Key))
				{
					// Languages new on the remote start at version 0 until their download syncs
					// the real version.
					var langInfo = new UNLocalizationInfo.LanguageInfo(0);
					_localVersion.Localization.Languages.Add(language.Key, langInfo);
				}
			}
		}

		private async Task UpdateDataObjects(VersionFile versions)
		{
			if (versions?.DataObjectsVersion?.Count > 0)
			{
				foreach (var doVersion in versions.DataObjectsVersion)
				{
					// Compares against whichever snapshot is the active source, treating a missing
					// entry as version 0.
					var localVersion = GetActualVersionFile()?.GetDataObjectsVersionFile(doVersion.Id)?.Version ?? 0;
					if (_saveToResources || doVersion.Version != localVersion)
					{
						var data = await Loader.TryLoadFile(doVersion.Path, RequestType.CDN, null);
						if (string.IsNullOrEmpty(data))
						{
							IxvotraLogger.Critical("Failed to download Objects file at path " + doVersion.Path, true);
							// A failed download stops processing of the remaining data object
							// files for this load.
							return;
						}
						
						var fileName = _apiGameId + "_Cache/do_versions_" + doVersion.Id;
						Save(fileName, data);
						// The new version is recorded on the cache only after the file has been
						// saved.
						_localVersion?.SynchDataObjectsVersion(doVersion);
						
						// if not save to res, no need to wait for this
						if (_saveToResources && _checkDataObjectsStatus != null)
						{
							// In resources mode each file is handed to the status callback, and
							// the next file waits until the callback signals completion.
							bool waiting = true;
							var dataObjects = JsonConvert.DeserializeObject<DataObjects>(data);
							_checkDataObjectsStatus?.Invoke(dataObjects, () => waiting = false);
							while (waiting)
								await Tasks.Delay(0.01f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads data object files into DataObjectsManager: first every file listed in resources,
		/// then files known only to the cache; preload also waits on the status callback for each
		/// file.
		/// </summary>
		internal async Task PrepareDataObjects(bool preload)
		{
			// deal with data objects now
			if (_resourcesVersion?.DataObjectsVersion != null)
			{
				foreach (var doVersion in _resourcesVersion.DataObjectsVersion)
				{
					var localVersion = _localVersion?.GetDataObjectsVersionFile(doVersion.Id)?.Version ?? 0;
					var resVersion = doVersion.Version;
					var fileName = _apiGameId + "_Cache/do_versions_" + doVersion.Id;

					string data;

					// Resources are read when they are usable or nothing was cached, and only if
					// their version is not older; resources 2 with cache 0 read resources, while
					// resources 2 with cache 5 read storage.
					if ((CanUseResources() || localVersion == 0) && resVersion >= localVersion)
						data = FileHelper.LoadFromResourcesFile(fileName);
					else
						data = LoadFromStorage(fileName);

					if (string.IsNullOrEmpty(data))
					{
						IxvotraLogger.Critical("Failed to read file " + fileName, true);
						continue;
					}

					var dataObjects = JsonConvert.DeserializeObject<DataObjects>(data);
					DataObjectsManager.AddObjects(dataObjects);
					
					if (_checkDataObjectsStatus != null && preload)
					{
						bool waiting = true;
						_checkDataObjectsStatus?.Invoke(dataObjects, () => waiting = false);
						while (waiting)
							await Tasks.Delay(0.01f);
					}
				}
			}
			
			
			if (_localVersion?.DataObjectsVersion != null)
			{
				foreach (var doVersion in _localVersion.DataObjectsVersion)
				{
					var rFile = _resourcesVersion?.GetDataObjectsVersionFile(doVersion.Id);
					// Files listed in resources were already handled by the loop above.
					if (rFile != null)
					{
						continue;
					}
					
					var fileName = _apiGameId + "_Cache/do_versions_" + doVersion.Id;

					var data = LoadFromStorage(fileName);
					if (string.IsNullOrEmpty(data))
					{
						IxvotraLogger.Critical("Failed to read file " + fileName, true);
						continue;
					}
					var dataObjects = JsonConvert.DeserializeObject<DataObjects>(data);
					DataObjectsManager.AddObjects(dataObjects);
					
					if (_checkDataObjectsStatus != null && preload)
					{
						bool waiting = true;
						_checkDataObjectsStatus?.Invoke(dataObjects, () => waiting = false);
						while (waiting)
							await Tasks.Delay(0.01f);
					}
				}
			}
		}

		private void CheckForNewFolders(VersionFile versions)
		{
			if (versions.AllEntities != null)
			{
				string tempFolder = string.Empty;
				// During a preload the folders are created under Temp, matching where Save will
				// write.
				if (saveToTempFolder)
					tempFolder = TEMP_PRELOAD_FOLDER;
				foreach (var entity in versions.AllEntities)
				{
					FileHelper.CheckRelativeFolder(tempFolder + GetDictionaryName(entity.Name));
				}
			}
		}

		private string GetDictionaryName(string name)
		{
			// Example: game "g1" with an empty prefix maps "Items" to "g1_Items".
			return _apiGameId + "_" + _localPathPrefix + name;
		}

		private string GetLocalizationName(string name)
		{
			// Example: game "g1" with an empty prefix maps "en" to "g1_Localization/en".
			return _apiGameId + "_Localization/" + _localPathPrefix + name;
		}

		private string GetExtension(DictionaryType type)
		{
			switch (type)
			{
				case DictionaryType.XML:
					return ".xml";
				// Every type other than XML, including Json, uses ".json".
				default:
					return ".json";
			}
		}
	}
}
