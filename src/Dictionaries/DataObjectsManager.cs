/*
 * A static registry maps ids to objects paired with their set, and passes every load and clear on
 * to the cache; Init must run first. AddObjects registers entries, and a later set replaces an
 * earlier entry with the same id. Two queues load one item at a time. PreloadObject chains single
 * ids through each load's callback. PrepareCacheDataObjects walks whole sets, waits for each
 * preload-flagged object, and pauses between sets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Dictionaries
{
	/// <summary>
	/// Pairs an object with its set so FullPath can use the set's RootPath. For example, root
	/// "cdn/x" and path "a.png" give "cdn/x/a.png".
	/// </summary>
	internal class OneObjectOptimized
	{
		public readonly OneObject Original;
		public readonly DataObjects Parent;

		public string Id => Original.IxvotraId;
		public string Path => Original.Path;
		public string FullPath => Parent.Meta.RootPath + "/" + Path;
		[JsonIgnore]
		public string SavePath => DataObjectsCache.CACHE_FOLDER_FILES + "/" + Path;

		public OneObjectOptimized(OneObject original, DataObjects parent)
		{
			Original = original;
			Parent = parent;
		}
	}
	
	internal static class DataObjectsManager
	{
		private static Dictionary<string, OneObjectOptimized> _objects;
		private static List<DataObjects> _dataObjectsToLoad;
		private static List<string> _preloadingQueue;
		private static bool _preloadingInProgress;
		private static DataObjectsCache _cache;

		internal static void Init(string apiGameId)
		{
			_cache = DataObjectsCache.Init(apiGameId);
			_objects = new Dictionary<string, OneObjectOptimized>();
			_preloadingQueue = new List<string>();
			_preloadingInProgress = false;
		}

		public static void AddObjects(DataObjects dataObjects)
		{
			foreach (var obj in dataObjects.Objects)
			{
				if (!_objects.ContainsKey(obj.IxvotraId))
					_objects.Add(obj.IxvotraId, new OneObjectOptimized(obj, dataObjects));
				else
					_objects[obj.IxvotraId] = new OneObjectOptimized(obj, dataObjects);
			}
		}

		internal static void ClearFromMemory(string ixvotraId)
		{
			var dataObject = GetObjectById(ixvotraId);
			if (dataObject != null)
				_cache.ClearFromMemory(dataObject);
		}

		internal static void ClearFromDisk(string ixvotraId)
		{
			var dataObject = GetObjectById(ixvotraId);
			if (dataObject != null)
				DataObjectsCache.ClearFromDisk(dataObject);
		}

		internal static void PreloadObject(string ixvotraId)
		{
			_preloadingQueue.Add(ixvotraId);
			if (!_preloadingInProgress)
				PreloadNextObject();
		}

		/// <summary>
		/// The next id starts only from the previous load's callback, so the queue advances one
		/// callback at a time and the flag clears once it is empty.
		/// </summary>
		private static void PreloadNextObject()
		{
			_preloadingInProgress = true;
			if (_preloadingQueue.Count > 0)
			{
				var objectId = _preloadingQueue[0];
				_preloadingQueue.RemoveAt(0);

				GetObject(objectId, (_) => {
					PreloadNextObject();
				});
			}
			else
				_preloadingInProgress = false;
		}

		/// <summary>
		/// Queued preloads are removed first so they cannot reload the object; the file is deleted
		/// next, then the memory entry.
		/// </summary>
		internal static void CleanUpObject(string ixvotraId)
		{
			_preloadingQueue.RemoveAll(id => id == ixvotraId);
			ClearFromDisk(ixvotraId);
			ClearFromMemory(ixvotraId);
		}

		internal static AsyncLoadHandler GetObject(string ixvotraId, Action<Sprite> callback)
		{
			var obj = GetObjectById(ixvotraId);
			if (obj != null)
				return _cache.GetObject(obj, callback);
			IxvotraLogger.Critical("Object wasn't found by id " + ixvotraId, true);
			callback?.Invoke(null);
			return AsyncLoadHandler.CreateHandler(AsyncLoadHandler.Status.Cancelled);
		}

		private static OneObjectOptimized GetObjectById(string ixvotraId)
		{
			if (!_objects.TryGetValue(ixvotraId, out var dataObject))
				return null;
			return dataObject;
		}

		/// <summary>
		/// The first call starts the loading chain; calls while it runs only append, and once it has
		/// drained the list is null again, so the next call starts a new chain.
		/// </summary>
		internal static void PrepareCacheDataObjects(DataObjects dataObjects)
		{
			if (_dataObjectsToLoad == null)
			{
				_dataObjectsToLoad = new List<DataObjects>() { dataObjects };
				LoadNextDataObjects();
			}
			else
				_dataObjectsToLoad.Add(dataObjects);
		}

		private static void LoadNextDataObjects()
		{
			if (_dataObjectsToLoad.Count > 0)
			{
				var dataObjects = _dataObjectsToLoad[0];
				_dataObjectsToLoad.RemoveAt(0);
				// Not awaited; LoadAllFiles calls back into this method when it finishes, which
				// continues the chain.
				LoadAllFiles(dataObjects);
			}
			else
				_dataObjectsToLoad = null;
		}

		private static async Task LoadAllFiles(DataObjects dataObjects)
		{
			try
			{
				for (var i = 0; i < dataObjects.Objects.Length; ++i)
				{
					var obj = dataObjects.Objects[i];
					if (obj.ShouldPreload())
					{
						var loading = true;
						// The callback clears the flag, and the loop polls with Tasks.Delay until
						// that happens, so objects load strictly one after another.
						GetObject(obj.IxvotraId, _ => { loading = false; });
						
						while(loading)
							await Tasks.Delay(1f);
					}
				}
				await Tasks.Delay(5f);
				LoadNextDataObjects();
			}
			catch (Exception e)
			{
				// Cancellation is rethrown silently; any other exception is logged and then
				// rethrown.
				if (!(e is OperationCanceledException || e.InnerException is TaskCanceledException))
					IxvotraLogger.Critical("**Exception, LoadAllFiles: " + e, true);
				throw;
			}
			
		}
	}
}
