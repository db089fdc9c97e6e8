/*
 * Keeps an index from object id to cached file path and restores it at start from a per-game JSON
 * file. Init must run first, because it sets the static CACHE_FOLDER that every path here is built
 * from. GetObject resolves a sprite from Resources first, then from the saved file, and finally
 * from ObjectsLoader, which is given a save path under the files folder. ClearFromMemory releases
 * the sprite and drops its entry. Each change to the index is written back through a debounced
 * save.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using UnityEngine;

namespace Elrolix.Dictionaries
{
	internal class DataObjectsCache
	{
		private const string CACHE_FOLDER_CONST = "Cache";

		/// <summary>
		/// Built from CACHE_FOLDER on every read, so it names the per-game folder only after Init
		/// has run.
		/// </summary>
		public static string CACHE_FOLDER_FILES => CACHE_FOLDER + "/Files";

		/// <summary>
		/// Only Path is serialized, so entries restored from disk start with no Object and Loaded
		/// false, and GetObject loads them lazily.
		/// </summary>
		private class CacheInfo
		{
			[JsonProperty("path")]
			public string Path;

			[JsonIgnore]
			public Object Object;

			[JsonIgnore]
			public bool Loaded;

			[JsonIgnore]
			public string SavePath => CACHE_FOLDER_FILES + "/" + Path;

			/// <summary>
			/// Decides how ClearFromMemory releases the texture: it is destroyed when true and
			/// unloaded through Resources when false.
			/// </summary>
			[JsonIgnore]
			public bool IsRuntimeCreated = true;
		}
		/// <summary>
		/// The pending delayed save; TryToSynch stops it and starts a new one.
		/// </summary>
		private CancellationTokenSource _coroutine;
		
		/// <summary>
		/// The only instance member that is serialized, so the saved file holds just this map under
		/// "objects".
		/// </summary>
		[JsonProperty("objects")]
		private Dictionary<string, CacheInfo> _cachedObjects;
		
		private static string CACHE_MAIN_FILE => CACHE_FOLDER + "/all_versions";
		private static string CACHE_FOLDER = CACHE_FOLDER_CONST;

		public static DataObjectsCache Init(string apiGameId)
		{
			// For a game id of "abc", the index lives in "abc_Cache/all_versions" and the files in
			// "abc_Cache/Files", with matching folders under "Temp/".
			CACHE_FOLDER = apiGameId + "_Cache";
			FileHelper.CheckRelativeFolder(CACHE_FOLDER);
			FileHelper.CheckRelativeFolder(CACHE_FOLDER_FILES);
			FileHelper.CheckRelativeFolder("Temp/" + CACHE_FOLDER);
			FileHelper.CheckRelativeFolder("Temp/" + CACHE_FOLDER_FILES);
				
			var loaded = FileHelper.LoadFromFile(CACHE_MAIN_FILE);
			DataObjectsCache cache = null;
			if (!string.IsNullOrEmpty(loaded))
				cache = JsonConvert.DeserializeObject<DataObjectsCache>(loaded);
			// A missing or empty file, or JSON that deserializes to null, yields an empty cache.
			return cache ?? new DataObjectsCache { _cachedObjects = new Dictionary<string, CacheInfo>() };
		}

		internal void ClearFromMemory(OneObjectOptimized dataObject)
		{
			if (!_cachedObjects.TryGetValue(dataObject.Id, out var info))
				return;

			if (info.Object != null)
			{
				// Sprites built at runtime own their texture, so it is destroyed. For a texture
				// that came from Resources, Resources.UnloadAsset releases it instead.
				if (info.Object is Sprite sprite)
				{
					if(info.IsRuntimeCreated)
					{
						if (sprite.texture)
							Object.Destroy(sprite.texture);
						if (sprite)
							Object.Destroy(sprite);
					}
					else
					{
						if (sprite.texture)
							Resources.UnloadAsset(sprite.texture);
						if (sprite)
							Object.Destroy(sprite);
					}
				}
			}
			
			info.Object = null;
			// With the entry gone, the next GetObject goes through Resources, disk and the loader
			// again. ObjectsLoader also drops its copy by full path, and the shorter index is
			// saved.
			_cachedObjects.Remove(dataObject.Id);
			info.Loaded = false;
			ObjectsLoader.RemoveObject(dataObject.FullPath);
			TryToSynch();
		}

		internal static void ClearFromDisk(OneObjectOptimized dataObject)
		{
			// Paths that resolve outside the files folder are never handed to the delete.
			if (!IsInsideFilesFolder(dataObject.Path))
				return;
			ObjectsLoader.RemoveObjectFromDisk(FileHelper.GetPathForFile(dataObject.SavePath));
		}

		/// <summary>
		/// Both paths are made absolute, and the base gets a trailing separator, so "Files2/x"
		/// cannot pass as inside "Files". A path like "../all_versions" resolves outside and
		/// returns false. GetFullPath exceptions on malformed paths also give false.
		/// </summary>
		private static bool IsInsideFilesFolder(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath))
				return false;
			try
			{
				var baseDir = System.IO.Path.GetFullPath(FileHelper.GetPathForFile(CACHE_FOLDER_FILES))
					.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
					+ System.IO.Path.DirectorySeparatorChar;
				var fullPath = System.IO.Path.GetFullPath(FileHelper.GetPathForFile(CACHE_FOLDER_FILES + "/" + relativePath));
				return fullPath.StartsWith(baseDir, System.StringComparison.Ordinal);
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The callback may run before this returns. The result is Finished when the sprite was
		/// delivered at once, Cancelled when the path is rejected, and Loading while ObjectsLoader
		/// works.
		/// </summary>
		internal AsyncLoadHandler GetObject(OneObjectOptimized dataObject, System.Action<Sprite> callback)
		{
			// A cached entry counts only when its path matches the object's current path; a
			// changed path skips to the loading steps below.
			if (_cachedObjects.TryGetValue(dataObject.Id, out var cacheInfo) && string.Equals(cacheInfo.Path, dataObject.Path))
			{
				if (!cacheInfo.Loaded)
				{
					var sprite = dataObject.Original.ShouldSaveInResources() ? TryToLoadFromResources(dataObject, dataObject.Original.GetBorder(), dataObject.Original.PixelsPerUnit) : null;
					if (sprite == null)
					{
						sprite = IsInsideFilesFolder(cacheInfo.Path) ? FileHelper.LoadSprite(cacheInfo.SavePath, dataObject.Original.GetBorder(), dataObject.Original.PixelsPerUnit) : null;
						if(sprite != null)
							cacheInfo.IsRuntimeCreated = true;
					}
					else
						cacheInfo.IsRuntimeCreated = false;
					
					if (sprite == null)
					{
						// Neither Resources nor the saved file had it, so the stale entry is
						// dropped and the code falls through to the loader.
						_cachedObjects.Remove(dataObject.Id);
					}
					else
					{
						cacheInfo.Object = sprite;
						cacheInfo.Loaded = true;
					}
				}
				if (cacheInfo.Loaded)
				{
					callback?.Invoke(cacheInfo.Object as Sprite);
					return AsyncLoadHandler.CreateHandler(AsyncLoadHandler.Status.Finished);
				}
			}
			
			// Resources come before disk and network; an entry for an older path is replaced here.
			if (dataObject.Original.ShouldSaveInResources())
			{
				var sprite = TryToLoadFromResources(dataObject, dataObject.Original.GetBorder(), dataObject.Original.PixelsPerUnit);
				if (sprite != null)
				{
					if (!_cachedObjects.TryGetValue(dataObject.Id, out cacheInfo) || !string.Equals(cacheInfo.Path, dataObject.Path))
					{
						cacheInfo = new CacheInfo
						{
							Path = dataObject.Path,
							Object = sprite,
							Loaded = true,
							IsRuntimeCreated = false
						};
						_cachedObjects[dataObject.Id] = cacheInfo;
					}
					callback?.Invoke(sprite);
					return AsyncLoadHandler.CreateHandler(AsyncLoadHandler.Status.Finished);
				}
			}
			
			if (!IsInsideFilesFolder(dataObject.Path))
			{
				// A rejected path never reaches the loader, which would otherwise write the file
				// to SaveToFilePath.
				IxvotraLogger.Critical("Object path is outside the cache folder: " + dataObject.Path, true);
				callback?.Invoke(null);
				return AsyncLoadHandler.CreateHandler(AsyncLoadHandler.Status.Cancelled);
			}

			var handler = AsyncLoadHandler.CreateHandler(AsyncLoadHandler.Status.Loading);
			ObjectsLoader.GetSprite(dataObject.FullPath, new ObjectsLoader.SpriteInfo
			{
				PixelsPerUnit = dataObject.Original.PixelsPerUnit,
				Border = dataObject.Original.GetBorder(),
				SaveToFilePath = FileHelper.GetPathForFile(dataObject.SavePath),
			}, (loadedSprite) =>
			{
				// An entry for this path added while this load ran is kept, one for an older path is
				// replaced, and a null result is never cached.
				if ((!_cachedObjects.TryGetValue(dataObject.Id, out var cached) || !string.Equals(cached.Path, dataObject.Path)) && loadedSprite != null)
				{
					var info = new CacheInfo
					{
						Path = dataObject.Path,
						Object = loadedSprite,
						Loaded = true,
						IsRuntimeCreated = true
					};
					_cachedObjects[dataObject.Id] = info;

					// Only a newly added entry schedules a save of the index.
					TryToSynch();
				}
				
				// If the handler's status has moved on from Loading, the callback is skipped,
				// though the sprite stays cached.
				if (handler.GetStatus() == AsyncLoadHandler.Status.Loading)
				{
					handler.Finish();
					callback?.Invoke(loadedSprite);
				}
			});
			return handler;
		}

		private Sprite TryToLoadFromResources(OneObjectOptimized dataObject, Vector4 border, int pixelsPerUnit)
		{
			// The Resources name is the cache folder and the extensionless path joined by '-'. For
			// example, "abc_Cache" and "img/a.png" give "abc_Cache-img/a".
			var texture = Resources.Load<Texture2D>(CACHE_FOLDER + "-" + FileHelper.RemoveExtension(dataObject.Path));
			if (texture == null)
				return null;
			texture.wrapMode = TextureWrapMode.Clamp;
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect, border);
		}

		/// <summary>
		/// Debounce: each call restarts the one-step wait, so a burst of changes produces a single
		/// write after the last one.
		/// </summary>
		private void TryToSynch()
		{
			if (_coroutine != null)
				Tasks.StopTaskRemotely(_coroutine);
			_coroutine = Tasks.Wait(1f, Synch);
		}
		
		private void Synch()
		{
			// Cleared before saving, so a TryToSynch during the write starts a fresh timer instead
			// of stopping a finished one.
			_coroutine = null;
			var serialized = JsonConvert.SerializeObject(this);
			FileHelper.SaveToFile(CACHE_MAIN_FILE, serialized);
		}
	}
}
