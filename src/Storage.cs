/*
 * Loads game dictionaries and prepares data models at startup, keeps them refreshed on a timer,
 * and sends save, load and delete requests to remote storage collections. Instantiate sets the
 * game id, builds the single instance (which creates the shared Loader) and calls
 * UpdateDictionaries. Offline mode prepares models and reports success at once. Online mode may
 * first pre-initialize from local data, then loads from the network, records sync times, marks
 * storage initialized, invokes the caller's callback and starts the periodic update chain. Keyed
 * save and load calls share a static two-level cache that throttles requests, tracks the last
 * known version and queues a save behind one already in flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Elrolix.API;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Dictionaries;
using static Elrolix.Dictionaries.GlobalSettings;
using Elrolix.Localization;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix
{
  public class Storage
  {
    /// <summary>
    /// Fields stay zero when no instance or no profile exists, because GetSyncInfo fills each pair
    /// separately.
    /// </summary>
    public struct SyncInfo
    {
      /// <summary>
      /// Holds IxvotraTime.GetServerTime() truncated to int, written by the load callback in
      /// UpdateDictionariesFromInternet.
      /// </summary>
      public int StorageLastSuccessSyncTime;
      public int StorageLastFailedSyncTime;

      public int SystemProfileLastSuccessSyncTime;
      public int SystemProfileLastFailedSyncTime;
    }

    /// <summary>
    /// Shared by all static accessors and replaced each time the private constructor runs, so a
    /// second Instantiate swaps the loader for every caller.
    /// </summary>
    private static Loader    _loader;
    /// <summary>
    /// Instantiate resets this to false. LoadAndPrepareModels and the network load callback set it
    /// to true.
    /// </summary>
    private static bool      _initialized;
    public static  bool      Initialized => _initialized;
    private static Storage   _instance;
    
    private int _storageLastSuccessSyncTime;
    private int _storageLastFailedSyncTime;
    
    public static SyncInfo GetSyncInfo()
    {
      SyncInfo result = new SyncInfo();

      if (_instance != null)
      {
        result.StorageLastSuccessSyncTime = _instance._storageLastSuccessSyncTime;
        result.StorageLastFailedSyncTime = _instance._storageLastFailedSyncTime;
      }

      IxvotraProfile profile = IxvotraProfileManager.Profile;
      if (profile != null)
      {
        result.SystemProfileLastSuccessSyncTime = profile.LastSuccessCloudSave;
        result.SystemProfileLastFailedSyncTime = profile.LastFailedCloudSave;
      }
      
      return result;
    }
    
    /// <summary>
    /// Raised by LoadAndPrepareModels each time models are prepared, except on the repeat calls
    /// that UpdateType.None suppresses.
    /// </summary>
    public static Action OnPrepareModelsAndData;
    public static Action<string> OnUserChange;
    public static Action<string, System.Action> OnResetAllProfiles;
    public static Action<string, bool> OnPreloadAllSmartObjects;

    /// <summary>
    /// GetSmartObjectPath reads this, so SetGameId or Instantiate must run before any path is
    /// built.
    /// </summary>
    private static string GameId;
    
    /// <summary>
    /// The order matters: the game id must exist before anything builds paths, and the constructor
    /// must create _loader before UpdateDictionaries uses it. Resetting _initialized lets
    /// LoadAndPrepareModels run again even with UpdateType.None.
    /// </summary>
    public static void Instantiate(BaseAppConfig config, System.Action<ResponseData> readyCallback)
    {
      _initialized = false;
      SetGameId(config.ApiGameId);
      _instance = new Storage(config);
      _instance.UpdateDictionaries(readyCallback);
    }

    public static void SetGameId(string gameId)
    {
      GameId = gameId;
    }
    
    private BaseAppConfig _config;

    private Storage(BaseAppConfig config)
    {
      _config = config;

      // The loader is given SaveDataObjectsInResources as the callback that receives the data
      // objects it produces.
      _loader = new Loader(config, false, SaveDataObjectsInResources);
    }

    /// <summary>
    /// Checks only whether the LocalUser folder exists under the current GameId; it does not
    /// inspect the folder's contents.
    /// </summary>
    internal static bool HasOfflineProfile()
    {
      return Directory.Exists(GetSmartObjectPath("LocalUser"));
    }

    /// <summary>
    /// For example, GameId "g1" and userId "LocalUser" give persistentDataPath +
    /// "/Elrolix/g1_SmartObjects/LocalUser".
    /// </summary>
    public static string GetSmartObjectPath(string userId)
    {
      return Application.persistentDataPath + "/Elrolix/" + GameId + "_SmartObjects/" + userId;
    }
    
    private void SaveDataObjectsInResources(DataObjects dataObjects, Action doneCallback)
    {
      // Hands the objects to DataObjectsManager's cache before signalling completion; a null
      // doneCallback is allowed.
      DataObjectsManager.PrepareCacheDataObjects(dataObjects);
      doneCallback?.Invoke();
    }

    /// <summary>
    /// This and the accessors below return null before a loader exists. GetDeployVersion falls back
    /// to -1 and GetActualBranch to an empty string.
    /// </summary>
    internal static Dictionary<string, UNLocalizationInfo.LanguageInfo> GetAllAvailableLanguages()
    {
      return _loader?.GetAllAvailableLanguages();
    }
    
    public static int GetDeployVersion()
    {
      return _loader?.GetDeployVersion() ?? -1;
    }

    public static string GetAddressablesUrl()
    {
      return _loader?.GetAddressablesUrl();
    }

    public static string GetActualBranch()
    {
      return _loader?.GetActualBranch() ?? "";
    }
    
    public static BranchesFile.BranchInfo GetActiveBranch()
    {
      return _loader?.GetActiveBranch();
    }
    
    internal static TimeSettings GetTimeSettings()
    {
      return _loader?.GetTimeSettings();
    }
    

    /// <summary>
    /// Assumes Instantiate has run, since _instance is dereferenced without a check. Once models
    /// have been prepared by any path, it returns at once.
    /// </summary>
    internal static void LaunchStorageByLimit()
    {
      if (_initialized) return;
    
      _instance.LoadAndPrepareModels();
      
      // Init System Localization
      Manager.Init();

      _loader.PrepareDataObjects();
    
      IxvotraProfileManager.PreInitLocalUsers(_instance._config);
    }
    
    /// <summary>
    /// Offline mode never starts a network load. In online mode the network load always runs,
    /// whether or not pre-init ran first.
    /// </summary>
    public void UpdateDictionaries(Action<ResponseData> readyCallback)
    {
      if (_loader.IsOfflineMode)
      {
        _instance.LoadAndPrepareModels();
        ResponseData response = ResponseData.GetSuccessResponse<ResponseData>();
        if (readyCallback != null)
        {
          readyCallback(response);
          return;
        }
      }
      else
      {
        // Only an AppConfig carries PreInit and OnInitProgress; other config types go straight to
        // the network load.
        if (_config is AppConfig config)
        {
          // PreInit levels are compared as ordered values, so LoadStaticDataAndLocalProfile also
          // runs the LoadStaticData step above it.
          if (config.PreInit >= PreInitType.LoadStaticData)
          {
            // pick offline branch
            _loader.PickLocalBranch();
            
            // Init Models
            _instance.LoadAndPrepareModels();
    
            // Init System Localization
            Manager.Init();
    
            // Load Dictionary Objects
            _loader.PrepareDataObjects();

            config.OnInitProgress?.Invoke(new InitProgress()
            {
              Status = ElrolixInitStatus.PreInitFromResourcesOrCache,
            });
          }
    
          if (config.PreInit >= PreInitType.LoadStaticDataAndLocalProfile)
          {
            // Init Smart Objects
            IxvotraProfileManager.PreInitLocalUsers(this._config);
            config.OnInitProgress?.Invoke(new InitProgress()
            {
              Status = ElrolixInitStatus.PreInitLocalProfile,
            });
          }
        }
    
        // Runs after any pre-init; its callback prepares models again unless a content update is
        // in progress.
        _instance.UpdateDictionariesFromInternet(readyCallback);
      }
    }

    public static Product[] GetCachedProducts()
    {
      return _instance?.GetCachedProductsPrivate();
    }
    
    /// <summary>
    /// Builds the product list in two passes: platform-neutral entries first, then entries for the
    /// configured platform, which overwrite by ProductId. For example, "gems" listed as Unknown and
    /// again for the configured platform yields only the platform entry. Two Unknown entries with
    /// the same ProductId make Dictionary.Add throw.
    /// </summary>
    private Product[] GetCachedProductsPrivate()
    {
      var productsFile = _loader?.GetProducts();
      if (productsFile?.Products == null) return null;

      var products = new Dictionary<string, Product>();

      foreach (var product in productsFile.Products)
      {
        if (product != null && product.Platform == Constants.Platform.Unknown)
          products.Add(product.ProductId, product);
      }

      foreach (var product in productsFile.Products)
      {
        if (product != null && product.Platform == _config.Platform)
          products[product.ProductId] = product;
      }

      return products.Values.ToArray();
    }
    
    /// <summary>
    /// Used both for the first load and for each scheduled refresh. The returned task of
    /// LoadDictionaries is not awaited, so every result, including failures, arrives through the
    /// lambda.
    /// </summary>
    private void UpdateDictionariesFromInternet(Action<LoaderResponseData> readyCallback)
    {
      LoadDictionaries((responseData) =>
      {
	      try
	      {
          if (responseData.Success)
          {
            this._storageLastSuccessSyncTime = (int)IxvotraTime.GetServerTime();
          }
          else
          {
            this._storageLastFailedSyncTime = (int)IxvotraTime.GetServerTime();
          }
    
          // During a scheduled refresh, StartUpdating decides on model preparation using
          // UpdateType.FullUpdate instead.
          if (!updatingContent)
          {
            this.LoadAndPrepareModels();
          }
          _initialized = true;

          readyCallback?.Invoke(responseData);
    
          // Each completed load schedules the next refresh, which keeps the periodic chain going.
          ScheduleContentUpdate();
	      }
	      catch (Exception exception)
	      {
		      // Cancellations end silently; any other exception, including one thrown by
		      // readyCallback, is only logged as a warning.
		      if (exception is OperationCanceledException || exception.InnerException is TaskCanceledException)
			      return;

          IxvotraLogger.Warning("**Exception, UpdateDictionaries: " + exception);
        }
      });
    }

    /// <summary>
    /// Prevents overlapping refreshes. It stays true until RestartAllSystems finishes, or until a
    /// refresh reports no affected dictionaries.
    /// </summary>
    private bool updatingContent;

    public static bool IsUpdatingContent => _instance?.updatingContent ?? false;
    
    private void StartUpdating()
    {
      if (updatingContent)
        return;
      
      updatingContent = true;
      UpdateDictionariesFromInternet((updateData) =>
      {
        // A refresh with no affected dictionaries clears the flag right away and skips the system
        // restart and OnContentUpdateCallback.
        if (updateData.AffectedDictionaries != null)
        {
          if (_config.UpdateType == UpdateType.FullUpdate)
          {
            LoadAndPrepareModels();
          }

          IxvotraProfileManager.RestartAllSystems(() =>
          {
            updatingContent = false;
            _config.OnContentUpdateCallback?.Invoke(updateData);
          });
        }
        else
        {
          updatingContent = false;
        }
      });
    }

    /// <summary>
    /// Lower bound in seconds on the refresh interval: an UpdatePeriod of 3 waits 10 seconds, while
    /// 60 waits 60.
    /// </summary>
    private const int MIN_UPDATE_PERIOD = 10;

    private void ScheduleContentUpdate()
    {
      if (_config.UpdateType == UpdateType.None)
        return;
      
      int waitTimeInSeconds = Math.Max(_config.UpdatePeriod, MIN_UPDATE_PERIOD);
      
      Tasks.Wait(waitTimeInSeconds, () =>
      {
        // While a refresh is still running, the timer reschedules itself instead of starting a
        // second refresh.
        if (updatingContent)
        {
          ScheduleContentUpdate();
          return;
        }
        
        StartUpdating();
      });
    }

    /// <summary>
    /// These pass-throughs dereference _loader directly and need Instantiate to have run.
    /// </summary>
    public static string GetRawDictionary(string key)
    {
      return _loader.GetDictionary(key);
    }
    
    public static string GetLocalization(string key)
    {
      return _loader.GetLocalization(key);
    }
    
    internal static string GetScriptByName(string name)
    {
      return _loader.GetScriptByName(name);
    }
    
    public static string GetScriptById(string id)
    {
      return _loader.GetScriptById(id);
    }
    
    internal static string GetRootEntityByName(string name)
    {
      return _loader.GetRootEntityByName(name);
    }
    
    public static string GetRootEntityById(string id)
    {
      return _loader.GetRootEntityById(id);
    }

    private void LoadAndPrepareModels()
    {
      // With UpdateType.None, models are prepared once. Later calls return without raising
      // OnPrepareModelsAndData again.
      if (_config.UpdateType == UpdateType.None && _initialized)
        return;
      
      OnPrepareModelsAndData?.Invoke();
      
      // Because this sets _initialized before the network load finishes, a pre-init run already
      // makes LaunchStorageByLimit return early.
      _initialized = true;
    }

    /// <summary>
    /// Any exception from Loader.Load becomes a StorageError LoaderResponseData passed to the same
    /// callback, so callers handle a single result path. Cancellation skips the critical log but is
    /// still reported as an error.
    /// </summary>
    private async Task LoadDictionaries(Action<LoaderResponseData> onDictionariesLoaded)
    {
      try
      {
        await _loader.Load(onDictionariesLoaded);
      }
      catch (Exception exception)
      {
        if (!(exception is OperationCanceledException || exception.InnerException is TaskCanceledException))
          IxvotraLogger.Critical("***Exception, LoadDictionaries: " + exception, true);

        var errorResponseData = ResponseData.GetErrorResponse<LoaderResponseData>(Errors.StorageError, "Failed to load remote versions file. Can not parse server response.");
        onDictionariesLoaded(errorResponseData);
      }
    }


    
    /// <summary>
    /// The batch overload skips the per-key throttling and version tracking that the keyed Save
    /// applies.
    /// </summary>
    public static void Save(string collection, List<SaveSeveralRequestData> data, Action<SaveSeveralResponseData> doneCallback)
    {
      ElrolixApi.Save(collection, data, (responseData) =>
      {
	      doneCallback?.Invoke(responseData);
      });
    }

    /// <summary>
    /// When T is string, the response is returned as is through an object cast. Otherwise each
    /// Value is deserialized with Json.NET and keeps its Version; an error response is rebuilt for
    /// T.
    /// </summary>
    private static LoadMultipleResponseData<T> ConvertLoadResponse<T>(LoadMultipleResponseData<string> response)
    {
      if (typeof(T) == typeof(string)) return (LoadMultipleResponseData<T>)(object)response;
      
      LoadMultipleResponseData<T> output;
      if (response.Success)
      {
        output = ResponseData.GetSuccessResponse<LoadMultipleResponseData<T>>();
        output.Data = new LoadData<T>[response.Data.Length];
        for (int i = 0; i < output.Data.Length; i++)
        {
          output.Data[i] = new LoadData<T>
          {
            Version = response.Data[i].Version,
            Value = JsonConvert.DeserializeObject<T>(response.Data[i].Value)
          };
        }
      }
      else
      {
        output = ResponseData.GetErrorResponse<LoadMultipleResponseData<T>>(response);
      }

      return output;
    }
    
    public static void Delete(string collection, Action<ResponseData> callback)
    {
      ElrolixApi.DeleteCollection(collection, (responseData) =>
      {
        callback?.Invoke(responseData);
      });
    }
    
    public static void Delete(string collection, string[] keys, Action<ResponseData> callback)
    {
      ElrolixApi.DeleteCollectionKeys(collection, keys, (responseData) =>
      {
        callback?.Invoke(responseData);
      });
    }

    /// <summary>
    /// The throttle check runs first and records the save time even when the save is then queued.
    /// DoneCallback holds a single pending save, and assigning it again replaces the earlier one.
    /// </summary>
    public static void Save(string collection, string key, object value, Action<ResponseData> callback, bool ignoreVersion = false)
    {
      if (!CanSaveDataAndUpdateSaveTime(collection, key))
      {
        callback?.Invoke(GetStorageError<ResponseData>());
        return;
      }

      // Wait until other objects saving is finished
      var cachedObject = GetOrCreateDataObjectFromCache(collection, key);
      if (cachedObject.IsUpdating)
      {
        cachedObject.DoneCallback = () =>
        {
          StartSaving(collection, key, value, callback, ignoreVersion);
        };
        return;
      }
      
      StartSaving(collection, key, value, callback, ignoreVersion);
    }
    
    private static void StartSaving(string collection, string key, object value, Action<ResponseData> callback, bool ignoreVersion = false)
    {
      // The version is read when the save actually starts, so a queued save uses the version
      // stored by the save it waited for.
      var version = GetLastVersion(collection, key, ignoreVersion);
      var data = GetOrCreateDataObjectFromCache(collection, key);
      data.IsUpdating = true;
      
      ElrolixApi.Save(collection, key, value, version, (responseData) =>
      {
        if (responseData.Success)
          UpdateVersion(collection, key, responseData.Data.Version);

        // Runs whether or not the request succeeded, so a queued save always proceeds after the
        // one in flight ends.
        data.Updated();
        callback?.Invoke(responseData);
      });
    }
    
    /// <summary>
    /// Passing a null key skips the throttle and stores no version, since a whole-collection load
    /// has no single key.
    /// </summary>
    public static void Load<T>(string collection, Action<LoadMultipleResponseData<T>> callback)
    {
      LoadPrivate(collection, null, callback);
    }
    
    public static void Load<T>(string collection, string key, Action<LoadResponseData<T>> callback)
    {
      LoadPrivate<T>(collection, key, (responseData) =>
      {
        if (callback != null)
        {
          LoadResponseData<T> response;
          if (responseData.Success)
          {
            response = ResponseData.GetSuccessResponse<LoadResponseData<T>>();
            // Only the first entry is used; with no entries the response stays successful and Data
            // keeps its default.
            if (responseData.Data.Length > 0)
              response.Data = responseData.Data[0];
          }
          else 
            response = ResponseData.GetErrorResponse<LoadResponseData<T>>(responseData);
          
          callback(response);
        }
      });
    }

    private static void LoadPrivate<T>(string collection, string key, Action<LoadMultipleResponseData<T>> callback)
    {
      if (key != null && !CanLoadDataAndUpdateLoadTime(collection, key))
      {
        callback?.Invoke(GetStorageError<LoadMultipleResponseData<T>>());
        return;
      }
      
      ElrolixApi.Load<T>(collection, key, (responseData) =>
      {
        // Remembering the loaded version lets the next keyed Save send it unless ignoreVersion is
        // set.
        if (responseData.Success && responseData.Data.Length > 0 && key != null)
          UpdateVersion(collection, key, responseData.Data[0].Version);
        
        callback?.Invoke(responseData);
      });
    }

    private static void UpdateVersion(string collection, string key, int version)
    {
      var data = GetOrCreateDataObjectFromCache(collection, key);
      if (data != null) data.Version = version;
    }

    /// <summary>
    /// The first call for a key always passes because LastSave is null. A refused call leaves
    /// LastSave unchanged, so the STORAGE_DELAY window is counted from the last accepted save.
    /// Loads are timed separately.
    /// </summary>
    private static bool CanSaveDataAndUpdateSaveTime(string collection, string key)
    {
      var data = GetOrCreateDataObjectFromCache(collection, key);
      var time = DateTime.UtcNow;
      if (data.LastSave != null)
      {
        if ((time - (DateTime)data.LastSave).TotalSeconds < Constants.STORAGE_DELAY) 
          return false;
      }
      
      data.LastSave = time;
      return true;
    }
    
    private static bool CanLoadDataAndUpdateLoadTime(string collection, string key)
    {
      var data = GetOrCreateDataObjectFromCache(collection, key);
      var time = DateTime.UtcNow;
      if (data.LastLoad != null)
      {
        if ((time - (DateTime)data.LastLoad).TotalSeconds < Constants.STORAGE_DELAY) 
          return false;
      }
      
      data.LastLoad = time;
      return true;
    }
    
    /// <summary>
    /// Returns -1 both when ignoreVersion is set and for keys whose version has never been
    /// recorded, since Version starts at -1.
    /// </summary>
    private static int GetLastVersion(string collection, string key, bool ignoreVersion)
    {
      return ignoreVersion ? -1 : GetOrCreateDataObjectFromCache(collection, key).Version;
    }

    /// <summary>
    /// Per collection/key state: throttle timestamps, last known version and a single queued
    /// continuation.
    /// </summary>
    private class SaveLoadData
    {
      public DateTime? LastLoad;
      public DateTime? LastSave;
      
      public int Version = -1;

      public bool IsUpdating = false;
      public Action DoneCallback = null;

      public void Updated()
      {
        IsUpdating = false;
        if (DoneCallback != null)
        {
          // The callback is cleared before it is invoked, so a save it starts can set a new
          // DoneCallback without that one being erased.
          var callback = DoneCallback;
          DoneCallback = null;
          callback();
        }
      }
    }
    
    /// <summary>
    /// Entries are static, never removed and kept across Instantiate calls; each call that touches
    /// a collection/key creates its entry.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, SaveLoadData>> _cachedSaveLoadData = new Dictionary<string, Dictionary<string, SaveLoadData>>();

    private static SaveLoadData GetOrCreateDataObjectFromCache(string collection, string key)
    {
      if (!_cachedSaveLoadData.TryGetValue(collection, out var collectionData))
      {
        collectionData = new Dictionary<string, SaveLoadData>();
        _cachedSaveLoadData.Add(collection, collectionData);
      }
      
      if (!collectionData.TryGetValue(key, out var data))
      {
        data = new SaveLoadData();
        collectionData.Add(key, data);
      }

      return data;
    }
    
    /// <summary>
    /// Returned by keyed save and load when the same collection/key is requested again within
    /// STORAGE_DELAY seconds.
    /// </summary>
    private static T GetStorageError<T>() where T : ResponseData, new()
    {
      return ResponseData.GetErrorResponse<T>(Errors.StorageRequestsMadeTooOften, $"You were trying to save/load from the same collection/key too often. Please do that maximum once per {Constants.STORAGE_DELAY} seconds.");
    }
  }
}
