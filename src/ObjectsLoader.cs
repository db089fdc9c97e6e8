/*
 * Downloads images by URL into Unity sprites, caches each result by URL and merges concurrent
 * requests for one URL into one download. GetSprite goes through CheckAndPrepareObject, which
 * answers from the cache, joins a pending queue, or opens a queue and starts LoadObject.
 * LoadObject runs LoadSpriteFromUrl as a coroutine and hands the sprite, or null, to the queue,
 * where each waiting callback gets the same result. Init creates both dictionaries, so it must run
 * before any other call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Elrolix.Dictionaries;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrolix
{
    [Preserve(AllMembers = true)]
    public class ObjectsLoader
    {
        /// <summary>
        /// Cache entry; GetObject returns the same instance on each call.
        /// </summary>
        class LoadedObject
        {
            readonly UnityEngine.Object _originalObject;

            public LoadedObject(UnityEngine.Object originalObject)
            {
                _originalObject = originalObject;
            }

            public UnityEngine.Object GetObject()
            {
                return _originalObject;
            }
        }

        /// <summary>
        /// PixelsPerUnit and Border go to Sprite.Create; a non-empty SaveToFilePath also gets the
        /// raw downloaded bytes.
        /// </summary>
        public class SpriteInfo
        {
            public int PixelsPerUnit;
            public Vector4 Border;

            public string SaveToFilePath;
        }

        static Dictionary<string, LoadedObject> _loadedObjects;

        /// <summary>
        /// Callbacks waiting on a running download, keyed by URL; a key is present only while its
        /// download runs.
        /// </summary>
        static Dictionary<string, List<Action<UnityEngine.Object>>> _loadingQueue;

        internal static void Init()
        {
            // Calling Init again discards the cache and pending queues; downloads already running
            // still reach their own callback lists.
            _loadedObjects = new Dictionary<string, LoadedObject>(16);
            _loadingQueue = new Dictionary<string, List<Action<UnityEngine.Object>>>(16);
        }
        
        internal static void RemoveObjectFromDisk(string path)
        {
            try
            {
                // Any exception, from a missing directory to a locked file, is swallowed.
                File.Delete(path);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Only forgets the cache entry, so the next request downloads again; the Unity object is
        /// not destroyed here.
        /// </summary>
        internal static void RemoveObject(string path)
        {
            _loadedObjects.Remove(path);
        }
        
        #region Sprites
        public static void GetSprite(string url, SpriteInfo info, Action<Sprite> callback)
        {
            // The as cast passes null through for failed loads.
            CheckAndPrepareObject<Sprite>(url, info, o => { callback(o as Sprite); });
        }
        #endregion

        #region Loader

        static void CheckAndPrepareObject<T>(string url, SpriteInfo spriteInfo, Action<UnityEngine.Object> callback)
            where T : UnityEngine.Object
        {
            // A cache hit calls back at once, synchronously. Failed loads are never cached, so the
            // next request retries.
            if (_loadedObjects.TryGetValue(url, out var storedObject))
            {
                callback?.Invoke(storedObject?.GetObject());
                return;
            }

            // The URL is already downloading, so this callback waits; its spriteInfo is ignored
            // and the first request's settings apply to all.
            if (_loadingQueue.TryGetValue(url, out var queue))
            {
                queue?.Add(callback);
                return;
            }

            var newQueue = new List<Action<UnityEngine.Object>>
            {
                callback
            };

            _loadingQueue.Add(url, newQueue);

            LoadObject<T>(url, spriteInfo, result =>
            {
                // Removed before the callbacks run, so a callback that asks for the same URL gets
                // the cached object, or after a failure starts a new download.
                _loadingQueue.Remove(url);

                if (result != null)
                {
                    var container = new LoadedObject(result);
                    _loadedObjects.Add(url, container);

                    var realObject = container.GetObject();

                    foreach (var queueCallback in newQueue)
                        queueCallback(realObject);
                }
                else
                {
                    // Logged once per URL, not once per waiting caller.
                    IxvotraLogger.Critical($"Couldn't load asset by name {url}");
                    foreach (var queueCallback in newQueue)
                        queueCallback(null);
                }
            });
        }

        private static void LoadObject<T>(string url, SpriteInfo spriteInfo, Action<UnityEngine.Object> callback)
            where T : UnityEngine.Object
        {
            // Only Sprite is handled. For any other T the callback never runs and the URL's queue
            // entry remains, so later requests for it only join that queue.
            if (typeof(T) == typeof(Sprite))
            {
                Sprite sprite = null;
                // The second action reads the sprite captured by the first; it stays null when
                // LoadSpriteFromUrl ends without calling back, as after the last failed attempt or
                // a stop of play mode.
                Coroutines.StartRemoteCoroutine(LoadSpriteFromUrl(url, spriteInfo,
                    sp => { sprite = sp; }), () => { callback?.Invoke(sprite); });
            }
            else
            {
                IxvotraLogger.Critical("Unknown  type to load");
            }
        }
        
        public static System.Collections.IEnumerator LoadSpriteFromUrl(string url, SpriteInfo spriteInfo, Action<Sprite> callback)
        {
            // Three tries in all: two failures and then a success make three requests, with 0.2 s
            // waits between them.
            var attempts = 3;
            while (true)
            {
                using (var request = UnityWebRequestTexture.GetTexture (url))
                {
                    // Timeout in seconds, applied to each attempt.
                    request.timeout = 15;
                    var wasPlaying = Application.isPlaying;
                    yield return request.SendWebRequest ();
                    
                    // Leaving play mode during the request ends the coroutine with no callback.
                    if (wasPlaying && !Application.isPlaying)
                        break;
                    
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        // A response code Loader.IsError accepts ends the attempts with null;
                        // other failures retry.
                        if (Loader.IsError(request.responseCode))
                        {
                            callback?.Invoke(null);
                            break;
                        }
                        
                        // Decremented before the check, so the third failure exits without
                        // invoking callback.
                        if (--attempts == 0)
                            break;
                        
                        IxvotraLogger.Debug("LoadSpriteFromUrl: " + request.error);
                        IxvotraLogger.Critical("LoadSpriteFromUrl: " + request.error, false);
                        yield return new WaitForSeconds(.2f);
                    }
                    else
                    {
                        // The bytes are written before decoding, so the file exists even when the
                        // texture comes back null.
                        if (!string.IsNullOrEmpty(spriteInfo.SaveToFilePath))
                            File.WriteAllBytes(spriteInfo.SaveToFilePath, request.downloadHandler.data);
                        
                        var texture = ((DownloadHandlerTexture) request.downloadHandler).texture;
                        if (texture == null)
                        {
                            callback?.Invoke(null);
                            break;
                        }
                        
                        // Clamp keeps edge pixels from sampling the opposite side of the texture.
                        texture.wrapMode = TextureWrapMode.Clamp;
                        // The sprite covers the whole texture with a centered pivot, no extrusion
                        // and a full-rectangle mesh.
                        var sprite = Sprite.Create(texture
                            , new Rect(0, 0, texture.width, texture.height)
                            , new Vector2(0.5f, 0.5f)
                            , spriteInfo.PixelsPerUnit
                            , 0
                            , SpriteMeshType.FullRect
                            , spriteInfo.Border);
                    
                        callback?.Invoke(sprite);
                        break;
                    }
                }
            }
        }
        
        #endregion
    }
}
