/*
 * Loads, tracks and saves the root data objects of each user. A load keeps one record per user and
 * type name, so requests for the same type made while it loads share it and later ones get the
 * stored response. It reads the cloud copy when allowed, weighs its IxvotraSystem version and
 * ForceUse flag against the local copy, and tracks the chosen copy as active. Active objects are
 * updated on every timer tick of interval 1, force-saved when the app pauses and saved with
 * ForceSave(false) on quit; sign-out saves and then clears everything. The class also keeps
 * per-type JSON defaults for BaseData.Instantiate and routes field subscriptions through a
 * pluggable loader delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elrolix.Dictionaries;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Data
{
    [Preserve(AllMembers = true)]
    public class SmartStorage
    {
        /// <summary>
        /// Keyed by "Elrolix.Data." plus the defaults' Name, to match Type.FullName. It stays null
        /// until a non-null list is passed in.
        /// </summary>
        private static Dictionary<string, string> _smartObjectsDefaults;
        /// <summary>
        /// Maps a user id to that user's load records; Init replaces the whole map.
        /// </summary>
        private static Dictionary<string, SmartObjectLoadInfoUser> _smartObjectsInfoUsers = new Dictionary<string, SmartObjectLoadInfoUser>();
        private static readonly List<SmartObjectInfoBase> _conflictCloudSmartObjects = new List<SmartObjectInfoBase>();

        internal delegate void ChangeUserIdDelegate(string oldUserId, string newUserId);

        internal static event ChangeUserIdDelegate ChangeUserIdEvent;

        internal static void InvokeChangeUserId(string oldUserId, string newUserId)
        {
            ChangeUserIdEvent?.Invoke(oldUserId, newUserId);
        }

        /// <summary>
        /// Holds one user's load records, keyed by collection name, which is the type's short Name.
        /// </summary>
        private class SmartObjectLoadInfoUser
        {
            public readonly Dictionary<string, SmartObjectLoadInfo> SmartObjectsInfo = new Dictionary<string, SmartObjectLoadInfo>();

            public SmartObjectLoadInfoUser(string userId)
            {

            }

            public void Clear()
            {
                foreach (var kvpInfo in SmartObjectsInfo)
                    kvpInfo.Value.Clear();
                SmartObjectsInfo.Clear();
            }
        }

        /// <summary>
        /// Tracks one load: Callback collects waiting requesters, and a non-null LoadedInfo marks
        /// the load as finished.
        /// </summary>
        private class SmartObjectLoadInfo
        {
            public Action<object> Callback;
            public object LoadedInfo;
            
            private Action<ParentBaseData> _changeResponseData;

            /// <summary>
            /// Works only after InfoWasLoaded has stored the delegate; CheckAndUpdateCloudSaves
            /// uses it to swap the data inside a response that was already delivered.
            /// </summary>
            public void ChangeResponseData(ParentBaseData parentBaseData)
            {
                _changeResponseData.Invoke(parentBaseData);
            }

            public void InfoWasLoaded(object info, Action<ParentBaseData> changeResponseData)
            {
                // The result is stored before callbacks run, so any request arriving from then on
                // is answered directly from LoadedInfo.
                LoadedInfo = info;
                _changeResponseData = changeResponseData;
                Callback?.Invoke(LoadedInfo);
            }

            public void Clear()
            {
            }
        }

        private static readonly Dictionary<string, SmartObjectLoadInfo> _smartObjectsInfo = new Dictionary<string, SmartObjectLoadInfo>();

        internal static void InitSmartObjectsDefaults(List<Dictionaries.SmartObjectDefaults> defaults)
        {
            // A null list keeps the previous defaults; a non-null list replaces the whole map, and
            // a later entry with a duplicate name overwrites an earlier one.
            if (defaults == null) return;
            
            _smartObjectsDefaults = new Dictionary<string, string>(defaults.Count);
            for (int i = 0; i < defaults.Count; i++)
            {
                // Example: Name "PlayerData" becomes key "Elrolix.Data.PlayerData", which matches
                // Type.FullName only for a type declared in the Elrolix.Data namespace.
                _smartObjectsDefaults["Elrolix.Data." + defaults[i].Name] = defaults[i].Defaults;
            }
        }

        internal static string GetSmartObjectDefaults(Type t)
        {
            // Returns null when no defaults were set, for a null type, for a type without a
            // FullName, or when no entry matches.
            if (_smartObjectsDefaults == null || t == null) return null;
            string key = t.FullName;
            if (key == null) return null;

            return _smartObjectsDefaults.TryGetValue(key, out var defaults) ? defaults : null;
        }
        
        internal static void Init()
        {
            // Swapping in a new map also means any load still in flight no longer finds its
            // per-user dictionary, so WasSmartObjectLoadInfoRemoved flags its result as Removed
            // and the object is not tracked.
            _smartObjectsInfoUsers = new Dictionary<string, SmartObjectLoadInfoUser>();
            // After a CleanUp the earlier session's objects stop saving, and the save check that
            // ElrolixTimer.Init dropped is subscribed again.
            ClearAllSmartObjects();
            // The timer is resubscribed only if InitSmartObjects has already run; otherwise the
            // first load subscribes it.
            if (isSmartObjectInitialized)
                ElrolixTimer.SubscribeForTimer(1, Update);
        }
        
        /// <summary>
        /// With autoCreate false an unknown user yields null instead of getting an empty record.
        /// </summary>
        private static Dictionary<string, SmartObjectLoadInfo> GetSmartObjectLoadInfos(string userId, bool autoCreate = true)
        {
            if (_smartObjectsInfoUsers.TryGetValue(userId, out var infoUser) == false)
            {
                if (autoCreate)
                {
                    infoUser = new SmartObjectLoadInfoUser(userId);
                    _smartObjectsInfoUsers.Add(userId, infoUser);
                }
                else
                {
                    return null;
                }
            }

            return infoUser.SmartObjectsInfo;
        }

        /// <summary>
        /// Compares references. Example: after ChangeUserId moves a dictionary from id "a" to id
        /// "b", a load started for "a" finds no dictionary for "a", so this returns true.
        /// </summary>
        private static bool WasSmartObjectLoadInfoRemoved(string userId, Dictionary<string, SmartObjectLoadInfo> info)
        {
            var currentDict = GetSmartObjectLoadInfos(userId, false);
            return info != currentDict;
        }
        
        private static bool isSmartObjectInitialized;

        /// <summary>
        /// Runs once and only in play mode. Outside play mode _activeSmartObjects stays null, so
        /// save and clear calls return early and loaded objects are not tracked.
        /// </summary>
        private static void InitSmartObjects()
        {
            if (Application.isPlaying == false) return;
            if (isSmartObjectInitialized) return;

            isSmartObjectInitialized = true;

            _activeSmartObjects = new List<SmartObjectInfoBase>();

            ElrolixTimer.SubscribeForTimer(1, Update);
            UnityHandler.AddOnPauseListener(OnPause);
            UnityHandler.AddOnQuitListener(OnQuit);
        }

       internal static void ClearAllSmartObjects()
        {
            // Before InitSmartObjects has run, this returns without clearing the per-user records
            // either.
            if (_activeSmartObjects == null) return;
            
            for (int i = 0; i < _activeSmartObjects.Count; i++)
                _activeSmartObjects[i].Clear();
            _activeSmartObjects.Clear();
            
            foreach (var kvpInfo in _smartObjectsInfoUsers)
                kvpInfo.Value.Clear();
            _smartObjectsInfoUsers.Clear();
        }
        
        /// <summary>
        /// Stops at the first active object equal to the data and drops its load record, so the
        /// next load of that type reads from storage again.
        /// </summary>
        public static void RemoveSmartObject(ParentBaseData parent)
        {
            if (_activeSmartObjects == null) return;
            
            for (int i = 0; i < _activeSmartObjects.Count; i++)
            {
                if (_activeSmartObjects[i].Equals(parent))
                {
                    ActiveSmartObjectWasRemoved(_activeSmartObjects[i]);
                    _activeSmartObjects[i].Clear();
                    _activeSmartObjects.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// The same record dictionary moves to the new id. Records already held under the new id
        /// are cleared and dropped, and loads still in flight under the old id are then flagged as
        /// Removed when they finish.
        /// </summary>
        internal static void ChangeUserId(string oldUserId, string newUserId)
        {
            if (_smartObjectsInfoUsers.TryGetValue(oldUserId, out var loadInfo))
            {
                if (_smartObjectsInfoUsers.ContainsKey(newUserId))
                {
                    IxvotraLogger.Warning($"[ChangeUserId] already contains new userId {newUserId}, removing old data");
                    _smartObjectsInfoUsers[newUserId].Clear();
                    _smartObjectsInfoUsers.Remove(newUserId);
                }
                _smartObjectsInfoUsers.Add(newUserId, loadInfo);
                _smartObjectsInfoUsers.Remove(oldUserId);
                
                InvokeChangeUserId(oldUserId, newUserId);
            }
            else
                IxvotraLogger.Warning($"[ChangeUserId] failed for {oldUserId} -> {newUserId}");
        }

        /// <summary>
        /// The lookup auto-creates, so an unknown LoadedUserId gains an empty record rather than
        /// failing.
        /// </summary>
        private static void ActiveSmartObjectWasRemoved(SmartObjectInfoBase smartObjectInfoBase)
        {
            var key = smartObjectInfoBase.CollectionName;
            var infos = GetSmartObjectLoadInfos(smartObjectInfoBase.LoadedUserId);
            infos.Remove(key);
        }

        private static List<SmartObjectInfoBase> _activeSmartObjects;

        public static void LoadSmartObject<T>(string userId, Action<SmartObjectResponseData<T>> callback, bool skipServerLoading) where T : ParentBaseData, new()
        {
            LoadSmartObjectPrivate(userId, callback, Constants.DataSynchType.LocalAndCloud, skipServerLoading);
        }

        public static void LoadSmartObject<T>(string userId, string key, Action<SmartObjectResponseData<T>> callback,
            Constants.DataSynchType synchType = Constants.DataSynchType.LocalAndCloud) where T : ParentBaseData, new()
        {
            LoadSmartObjectPrivate(userId, callback, synchType, false);
        }
        
        /// <summary>
        /// Without a signed-in id the local user is used, and a local user never loads from the
        /// cloud (see IsLocalUser).
        /// </summary>
        public static void LoadSmartObject<T>(Action<SmartObjectResponseData<T>> callback,
            Constants.DataSynchType synchType = Constants.DataSynchType.LocalAndCloud) where T : ParentBaseData, new()
        {
            var userId = Auth.GetUserId();
            if (string.IsNullOrEmpty(userId))
                userId = Constants.LOCAL_USER;
            LoadSmartObjectPrivate(userId, callback, synchType, false);
        }
        
        /// <summary>
        /// Passes no callback and skips the server. forceSaveCloud pushes the local copy to the
        /// cloud when cloud saving is allowed.
        /// </summary>
        public static void LoadSmartObjectFromLocal<T>(string userId) where T : ParentBaseData, new()
        {
            LoadSmartObjectPrivate<T>(userId, null, Constants.DataSynchType.LocalAndCloud, true, true);
        }

        private static void LoadSmartObjectPrivate<T>(string userId, Action<SmartObjectResponseData<T>> callback,
            Constants.DataSynchType synchType, bool skipServerLoading, bool forceSaveCloud = false) where T : ParentBaseData, new()
        {
            InitSmartObjects();

            // Records are keyed by the short type name, so two types with the same Name in
            // different namespaces share one record.
            var collectionName = GetSmartObjectName<T>();
            
            var collectionsToLoad = GetSmartObjectLoadInfos(userId);
            // An existing record is answered at once if loaded, or joined as an extra callback
            // while it is pending.
            if (collectionsToLoad.TryGetValue(collectionName, out var response))
            {
                if (response.LoadedInfo != null)
                    Callback(response.LoadedInfo as SmartObjectResponseData<T>);
                else
                    response.Callback += OnCallback;
                return;
            }

            // The record is added before loading starts, so requests made during the load attach
            // to it instead of starting another one.
            response = new SmartObjectLoadInfo();
            response.Callback += OnCallback;
            collectionsToLoad.Add(collectionName, response);

            // Cloud use needs a sync type that allows cloud saving and a user other than
            // LOCAL_USER.
            var canSaveInCloud = SmartObjectInfoBase.CanSaveInCloud(synchType) && IsLocalUser(userId) == false;

            if (skipServerLoading == false && canSaveInCloud)
            {
                DataManager.RunLogicInUserContext(userId, () => LoadCloudSmartObject());
            }
            else
            {
                // On this path the callback runs before LoadSmartObjectPrivate returns.
                OnCloudSmartObjectLoaded(null, null);
            }

            void OnCallback(object loadedInfo) => Callback(loadedInfo as SmartObjectResponseData<T>);
            
            // The callback runs inside the user's context and may be null, as with
            // LoadSmartObjectFromLocal.
            void Callback(SmartObjectResponseData<T> callbackResponse)
            {
               DataManager.RunLogicInUserContext(userId, () => callback?.Invoke(callbackResponse));
            }

            // cloudInfo is null when cloud loading was skipped or not allowed, which leads to the
            // local-only branch.
            void OnCloudSmartObjectLoaded(SmartObjectInfo<T> cloudInfo, ResponseData loadResponse)
            {
                var responseData = ResponseData.GetSuccessResponse<SmartObjectResponseData<T>>();

                // A cloud load that produced no object is given a new one by
                // MakeNewSmartObjectInfo and, if one now exists, is compared with the local copy.
                if (cloudInfo != null && cloudInfo.SmartObject == null)
                {
                    cloudInfo.MakeNewSmartObjectInfo(userId);
                }

                var smartObject = cloudInfo;
                if (cloudInfo?.SmartObject != null)
                {
                    // Without local saving the cloud copy is used as is, and usedVersion stays -1.
                    int usedVersion = -1;
                    // Local has higher priority
                    if (SmartObjectInfoBase.CanSaveLocal(synchType))
                    {
                        var localInfo = GetLocalCollection();
                        var localVersion = localInfo.SmartObject.IxvotraSystem;

                        var cloudVersion = cloudInfo.SmartObject.IxvotraSystem;
                        // Example: local Version 4 and cloud 3, so local wins and is saved to the
                        // cloud only. Local 2 and cloud 5 without ForceUse, so cloud wins and is
                        // saved locally. A local copy with ForceUse wins whatever the versions.
                        if (localVersion.Version >= cloudVersion.Version || localInfo.SmartObject.IsForceUseProfile())
                        {
                            localInfo.SmartObject.MarkAsUsed(cloudVersion.Version);
                            localInfo.ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyCloud);
                            smartObject = localInfo;
                            usedVersion = cloudVersion.Version;
                        }
                        else
                        {
                            cloudInfo.SmartObject.MarkAsUsed(localVersion.Version);
                            cloudInfo.ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyLocal);
                            smartObject = cloudInfo;
                            usedVersion = localVersion.Version;
                        }
                    }

                    // After either branch ForceUse is already cleared, so this call changes
                    // something only in the cloud-only case, where it clears ForceUse without
                    // raising Version.
                    smartObject.SmartObject.MarkAsUsed(usedVersion);
                    responseData.SetData(smartObject.SmartObject);
                }
                else
                {
                    var localInfo = GetLocalCollection();
                    // When the server is skipped, ForceUse is kept, so a later load that does
                    // reach the cloud still prefers this local copy.
                    if (skipServerLoading == false)
                        localInfo.SmartObject.MarkAsUsed();

                    smartObject = localInfo;

                    smartObject.SetCloudUpdateOnPause(true);
                    responseData.SetData(localInfo.SmartObject);

                    // Only LoadSmartObjectFromLocal passes forceSaveCloud.
                    if (canSaveInCloud && forceSaveCloud)
                        localInfo.ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyCloud);
                }

                // If the user's record dictionary was removed or replaced during the load, the
                // object is flagged Removed and not tracked, but waiting callers still receive it.
                if (WasSmartObjectLoadInfoRemoved(userId, collectionsToLoad))
                {
                    smartObject.SmartObject.IxvotraSystem.Removed = true;
                }
                else
                {
                    _activeSmartObjects?.Add(smartObject);
                }

                // The delegate lets a later cloud refresh replace the data inside this same
                // response object.
                response.InfoWasLoaded(responseData, newData => responseData.SetData(newData as T));
            }

            SmartObjectInfo<T> GetLocalCollection()
            {
                // Each call builds a new info and reads local storage again.
                var info = new SmartObjectInfo<T>(synchType, userId, collectionName);
                info.LoadLocalSmartObjectInfo();
                return info;
            }

            void LoadCloudSmartObject()
            {
                var cloudInfo = new SmartObjectInfo<T>(synchType, userId, collectionName);
                cloudInfo.LoadCloudSmartObjectInfo((wasUpdated, loadResponse) => OnCloudSmartObjectLoaded(cloudInfo, loadResponse));
            }
        }

        private static bool IsLocalUser(string userId)
        {
            return userId == Constants.LOCAL_USER;
        }

        private static string GetSmartObjectName<T>()
        {
            return typeof(T).Name;
        }
        
        public static void ForceSaveSmartObject(ParentBaseData baseData)
        {
            if (_activeSmartObjects == null) return;

            foreach (var activeObject in _activeSmartObjects)
            {
                if (activeObject.Equals(baseData))
                {
                    // Only the first matching active object is saved. ForceSave(true) is the
                    // variant used on pause; OnQuit uses false.
                    activeObject.ForceSave(true);
                    break;
                }
            }
        }

        public static void ForceSaveSmartObjects()
        {
            if (_activeSmartObjects == null) return;
            
            foreach (var activeObject in _activeSmartObjects)
            {
                activeObject.ForceSave(true);
            }
        }

        private static void ForceSaveSmartObjectsLocally()
        {
            if (_activeSmartObjects == null) return;
            
            foreach (var activeObject in _activeSmartObjects)
            {
                activeObject.ForceSave(false);
            }
        }

        /// <summary>
        /// Calls readyCallback(false) at once when nothing is initialized or active. Otherwise each
        /// object's completion counts down loadingObjects, and the last one reports whether any
        /// object was updated. Example: with three objects where only the second is updated, the
        /// callback gets true after the third completes.
        /// </summary>
        internal static void CheckAndUpdateCloudSaves(Action<bool> readyCallback)
        {
            if (_activeSmartObjects == null)
            {
                readyCallback?.Invoke(false);
                return;
            }
            
            var wasAnythingUpdated = false;

            var userId = Auth.GetUserId();
            // Load records are looked up for the current signed-in user, not for each object's
            // LoadedUserId.
            var infos = GetSmartObjectLoadInfos(userId, false);

            var loadingObjects = _activeSmartObjects.Count;
            if (loadingObjects == 0)
            {
                readyCallback?.Invoke(false);
                return;
            }

            // The loop runs over a snapshot, so changes to the active list during the asynchronous
            // loads do not affect it.
            var activeObjects = _activeSmartObjects.ToArray();
            for (int i = 0, iMax = activeObjects.Length; i < iMax; i++)
            {
                var activeSmartObject = activeObjects[i];

                activeSmartObject.LoadAndRestoreCloudSaves(wasUpdated =>
                {
                    if (wasUpdated)
                    {
                        wasAnythingUpdated = true;
                        if (infos.TryGetValue(activeSmartObject.CollectionName, out var loadInfo))
                        {
                            loadInfo.ChangeResponseData(activeSmartObject.GetSmartObject());
                        }
                    }

                    if (--loadingObjects == 0)
                    {
                        readyCallback?.Invoke(wasAnythingUpdated);
                    }
                });
            }
        }

        internal static void UserSignedOut()
        {
            // Saving comes before clearing so the data is written out before the objects are
            // dropped.
            ForceSaveSmartObjects();
            ClearAllSmartObjects();
        }

        /// <summary>
        /// Deletes every property file of T, then writes a bare IxvotraSystem file with ForceUse
        /// set. The next load then prefers this reset local copy over the cloud, whatever the
        /// versions are.
        /// </summary>
        public static void ClearSmartObject<T>(string userId, Action<ResponseData> callback) where T : ParentBaseData, new()
        {
            InitSmartObjects();
            
            var collectionName = GetSmartObjectName<T>();
            // The lookup auto-creates, so an unknown user gains an empty record here.
            if (GetSmartObjectLoadInfos(userId).TryGetValue(collectionName, out var response))
            {
                if (response.LoadedInfo == null)
                {
                    // A pending load is waited for, and the clear runs again once the data has
                    // loaded.
                    response.Callback += loadedInfo => ClearSmartObject<T>(userId, callback);
                    return;
                }

                var rData = response.LoadedInfo as SmartObjectResponseData<T>;
                // Removing the active object drops its load record, so the next load reads the
                // reset files.
                RemoveSmartObject(rData?.Data);
            }
                        
            ClearSmartObjectData();
            // The callback always reports success and runs before ClearSmartObject returns.
            callback?.Invoke(ResponseData.GetSuccessResponse<ResponseData>());

            void ClearSmartObjectData()
            {
                // The IxvotraSystem file is written after this deletion loop, so the marker is
                // never deleted along with the other property files.
                var properties = typeof(T).GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                
                // Each property of T, of any visibility and static or instance, maps to one file
                // under the user's folder for this collection.
                var path = SmartObjectInfoBase.GetSaveFolder(userId, collectionName);
                for (int i = 0, iMax = properties.Length; i < iMax; i++)
                {
                    FileHelper.DeleteFileAtPath(SmartObjectWatcher.GetPropertyPath(path, properties[i].Name));
                }

                var ixvotraSystemPath = SmartObjectWatcher.GetPropertyPath(path, nameof(ParentBaseData.IxvotraSystem));
                var ixvotraSystem = JsonConvert.DeserializeObject<IxvotraSystemData>("{}");
                ixvotraSystem.ForceUse = true;

                FileHelper.SaveToFilePath(ixvotraSystemPath, JsonConvert.SerializeObject(ixvotraSystem));
            }
        }

        /// <summary>
        /// Subscribed only by InitSmartObjects or Init after it, so the active list exists whenever
        /// the timer calls this.
        /// </summary>
        private static void Update()
        {
            foreach (var info in _activeSmartObjects)
            {
                info.Update();
            }
        }

        private static void OnPause(bool paused, int timePassed)
        {
            // Only the move into pause saves; resuming does nothing.
            if (paused == false) return;

            ForceSaveSmartObjects();
        }

        private static void OnQuit()
        {
            // Quitting uses ForceSave(false), unlike the ForceSave(true) used on pause.
            ForceSaveSmartObjectsLocally();
        }

        public delegate void LoadSmartObjectDelegate(string userId, string guid, string key, Action<ParentBaseData> callback);

        /// <summary>
        /// The loader for named profiles; while it is unset, LoadSmartObject by name does nothing
        /// and never calls back.
        /// </summary>
        private static LoadSmartObjectDelegate _loadSmartObject;

        public static void SetLoadSmartObjectMethod(LoadSmartObjectDelegate method)
        {
            _loadSmartObject = method;
        }

        public static void LoadSmartObject(string userId, string name, string key, Action<ParentBaseData> callback)
        {
            _loadSmartObject?.Invoke(userId, name, key, callback);
        }

        internal static void SubscribeForFieldUpdate(string userId, ProfileFullPath fullPath, string key,
            ParentBaseData.OnFieldChangedDelegate onFieldUpdated)
        {
            // The subscription is added once the loader delivers the profile; a null profile is
            // ignored.
            LoadSmartObject(userId, fullPath.Profile, key, parentData => parentData?.SubscribeForFieldUpdate(fullPath.Path, onFieldUpdated));
        }

        internal static void UnsubscribeFromFieldUpdate(string userId, ProfileFullPath fullPath, string key,
            ParentBaseData.OnFieldChangedDelegate onFieldUpdated)
        {
            // Nothing is unsubscribed unless this user already has a load record for the
            // collection named in the path.
            var collectionsToLoad = GetSmartObjectLoadInfos(userId, false);
            if (collectionsToLoad == null) return;

            var collectionName = fullPath.GetCollectionNameOnly();
            if (collectionName == null) return;
            
            if (collectionsToLoad.TryGetValue(collectionName, out var response))
            {
                LoadSmartObject(userId, fullPath.Profile, key, parentData => parentData?.UnsubscribeFromFieldUpdate(fullPath.Path, onFieldUpdated));
            }
        }
    }
}
