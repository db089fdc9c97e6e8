/*
 * Queues analytics events per user record, keeps them in a JSON cache file and posts them to the
 * analytics endpoint in batches of at most 100. SendEvent picks the record for the signed-in user,
 * or the last record when nobody is signed in. When that record changes, it queues session finish
 * and start events, then appends the caller's event. A timer drives Update, which asks each record
 * to post one batch. A record stays busy until ResponseReceived puts the batch back or drops it
 * and rewrites the cache. Idle records that are not current are removed from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elrolix.API;
using Elrolix.Dictionaries;
using Elrolix.Server;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Analytics
{
	internal class EventsManager
	{
		private const int EVENTS_UPDATE_TIME = 10;
		private const int MAX_EVENTS_TO_BATCH = 100;
		/// <summary>
		/// This cap is applied only when the cache is written. Events beyond it are cut from the
		/// queue tail and survive only as a count in UndeliveredEventsCount.
		/// </summary>
		private const int MAX_EVENTS_TO_SAVE = 200;

		public const string NAME_SESSION_START = "Global.SessionStart";
		public const string NAME_SESSION_FINISH = "Global.SessionFinish";
		
		private const string PRM_LENGTH = "Length";

		private static readonly string CACHE_PATH_FOLDER = Application.persistentDataPath + "/Elrolix/Analytics/";
		private static readonly string CACHE_PATH = CACHE_PATH_FOLDER + "Cache";

		/// <summary>
		/// Holds one queue of events for a user id and device id. The fields without JsonIgnore are
		/// what the cache file stores and restores.
		/// </summary>
		private class ImportantInfo
		{
			public int UndeliveredEventsCount;
			public string UserId;

			public string DeviceId;

			[JsonIgnore] public bool AnyChangesAfterSavingToCache;
			[JsonIgnore] public bool AnyEventsToSend => EventsQueue.Count > 0;
			/// <summary>
			/// Holds the batch that is currently posted. While it is non-empty, no other batch is
			/// sent for this record.
			/// </summary>
			[JsonIgnore] private readonly List<AEventInfo> _eventsInProgress;
			public readonly List<AEventInfo> EventsQueue = new List<AEventInfo>();

			public ImportantInfo()
			{
				_eventsInProgress = new List<AEventInfo>();
			}

			/// <summary>
			/// Takes events from the front, so their order is kept: with 250 queued, 100 move and
			/// 150 stay.
			/// </summary>
			public void MoveEventsToTheList(List<AEventInfo> list)
			{
				var eventsToMove = Math.Min(EventsQueue.Count, MAX_EVENTS_TO_BATCH);
				for (var i = 0; i < eventsToMove; i++)
					list.Add(EventsQueue[i]);

				EventsQueue.RemoveRange(0, eventsToMove);
			}

			public void AddEvent(AEventInfo eventInfo)
			{
				EventsQueue.Add(eventInfo);
				AnyChangesAfterSavingToCache = true;
			}

			/// <summary>
			/// Callback of the post started in Update. A null error or an error with code 0 counts
			/// as delivered.
			/// </summary>
			public void ResponseReceived(ApiError error, string response)
			{
				if (error == null || error.GetCode() == 0)
				{
					UndeliveredEventsCount = 0;
					AnyChangesAfterSavingToCache = true;
				}
				else
				{
					// Puts the failed batch back in front of events queued meanwhile: 100 in
					// flight plus 20 new gives 120 queued, with the failed ones first.
					EventsQueue.InsertRange(0, _eventsInProgress);
				}

				_eventsInProgress.Clear();


				// The cache is rewritten only here, so events added between responses reach the
				// file on the next response.
				if (AnyChangesAfterSavingToCache)
				{
					AnyChangesAfterSavingToCache = false;

					// Skips writing an empty queue again when the last file written already held
					// none. The flag is static and shared by every record, and all records write
					// to the same path.
					if (!EventsManager._lastSavedEmptyList || AnyEventsToSend)
					{
						LimitEventsCount();

						var jsonString = JsonConvert.SerializeObject(this);
						FileHelper.SaveToFilePath(CACHE_PATH, jsonString);

						EventsManager._lastSavedEmptyList = !AnyEventsToSend;
					}
				}
			}

			private void LimitEventsCount()
			{
				if (EventsQueue.Count > MAX_EVENTS_TO_SAVE)
				{
					// With 230 queued, left is 30: the 30 newest events are removed and the
					// undelivered count grows by 30.
					var left = EventsQueue.Count - MAX_EVENTS_TO_SAVE;
					EventsQueue.RemoveRange(MAX_EVENTS_TO_SAVE, left);
					UndeliveredEventsCount += left;
				}
			}

			/// <summary>
			/// Returns true while a batch is in flight or events are waiting, which keeps the
			/// record in the list.
			/// </summary>
			public bool Update()
			{
				if (IsSendInProgress())
					return true;

				if (AnyEventsToSend)
				{
					// Without a session method, or while it reports a negative duration, nothing
					// is posted and the events stay queued.
					var sessionDuration = _getSessionMethod?.Invoke() ?? -1;
					if (sessionDuration < 0)
						return true;

					MoveEventsToTheList(_eventsInProgress);
					
					var branch = Storage.GetActiveBranch();

					var data = new Dictionary<string, object>
					{
						{"game_id", _appConfig.ApiGameId},
						{"env", (int) _appConfig.Environment},
						{"branch_id", branch?.Id},
						{"public_key", _appConfig.PublicKey},
						{"undelivered_events_count", UndeliveredEventsCount},
						{"events", _eventsInProgress},
						{"deploy_version", Storage.GetDeployVersion()},
						{"session_id", _sessionGuid},
						{"session", sessionDuration},
						{"platform", (int) _appConfig.Platform},
						{"engine_version", UnityUtils.GetEngineVersion()},
						{"device_id", DeviceId},
						{"version", Application.version},

						{"app_platform", Application.platform.ToString()},
						{"app_platform_code", (int) Application.platform},
						{"unity_version", Application.unityVersion},
						{"deviceName", SystemInfo.deviceName},
						{"deviceModel", SystemInfo.deviceModel},
						{"device_name", SystemInfo.deviceName},
						{"device_model", SystemInfo.deviceModel},

					};

					if(!string.IsNullOrEmpty(UserId))
						data.Add("user_id", UserId);

					// Manager._config must already be set, which Manager.Init does, before the
					// first batch is posted.
					new ElrolixApiRequest(
						"v2.1/event/aggregated_event", 
						data,
						Manager._config, 
						ResponseReceived, 
						RequestType.ANALYTICS).Post();

					return true;
				}

				return false;
			}

			private bool IsSendInProgress()
			{
				return _eventsInProgress.Count != 0;
			}
		}


		private static readonly List<ImportantInfo> _importantInfos;
		private static BaseAppConfig _appConfig;
		private static bool _lastSavedEmptyList;
		private static string _sessionGuid;

		/// <summary>
		/// Runs on every Controller.Init, right after ElrolixTimer.Init has made its timers afresh,
		/// so the 10-second send timer is subscribed here each time.
		/// </summary>
		public static void Init(BaseAppConfig appConfig)
		{
			_appConfig = appConfig;
			_sessionGuid = Guid.NewGuid().ToString();
			ElrolixTimer.SubscribeForTimer(EVENTS_UPDATE_TIME, Update);
		}

		public static void SetGetSessionMethod(Func<int> method)
		{
			_getSessionMethod = method;
		}

		/// <summary>
		/// Runs on first use of the type: restores the cached queue before any event is added.
		/// </summary>
		static EventsManager()
		{
			var importantInfo = LoadCache();
			_importantInfos = new List<ImportantInfo>
			{
				importantInfo,
			};

			if (string.IsNullOrEmpty(importantInfo.UserId))
				importantInfo.UserId = Auth.GetUserId();

			if (string.IsNullOrEmpty(importantInfo.DeviceId))
				importantInfo.DeviceId = UnityUtils.GetUniqId();
		}

		/// <summary>
		/// Calls Update at once instead of waiting for the next timer tick, so the finish event is
		/// posted if its record is idle.
		/// </summary>
		public static void SessionFinished(AEventInfo eventInfo)
		{
			SendEvent(eventInfo);
			Update();
		}

		/// <summary>
		/// A missing, empty or unparsable cache yields a fresh empty record. A parse error is
		/// logged, not thrown.
		/// </summary>
		private static ImportantInfo LoadCache()
		{
			FileHelper.CheckFolder(CACHE_PATH_FOLDER);
			var jsonString = FileHelper.LoadFromFilePath(CACHE_PATH);
			if (!string.IsNullOrEmpty(jsonString))
			{
				try
				{
					var file = JsonConvert.DeserializeObject<ImportantInfo>(jsonString);
					if (file != null)
						return file;
				}
				catch (Exception e)
				{
					IxvotraLogger.Critical("LoadCache failed " + e.Message);
				}
			}

			return new ImportantInfo();
		}

		public static void SendEvent(AEventInfo eventInfo)
		{
			var info = GetFirstOrDefaultInfo();
			UpdateCurrentInfo(info);
			info.AddEvent(eventInfo);
		}

		/// <summary>
		/// On the first event the chosen record simply becomes current. On a later switch, the old
		/// record gets a SessionFinish with the current session length and the new one gets a
		/// SessionStart, both ahead of the caller's event.
		/// </summary>
		private static void UpdateCurrentInfo(ImportantInfo info)
		{
			if (_currentInfo == null)
			{
				_currentInfo = info;
				return;
			}

			if (_currentInfo != info)
			{
				_currentInfo.AddEvent(new AEventInfo(NAME_SESSION_FINISH, new Dictionary<string, object>
				{
					{PRM_LENGTH, UnityHandler.GetCurrentSessionDuration()},
				}));
				_currentInfo = info;
				_currentInfo.AddEvent(new AEventInfo(NAME_SESSION_START));
			}
		}

		/// <summary>
		/// When signed in, reuses the first record with that user id or with no user id (claiming
		/// it); otherwise it adds a new record with a fresh device id.
		/// </summary>
		private static ImportantInfo GetFirstOrDefaultInfo()
		{
			if (Auth.IsAuthorized())
			{
				var userId = Auth.GetUserId();

				ImportantInfo info;
				foreach (var importantInfo in _importantInfos)
				{
					if (importantInfo.UserId == userId || string.IsNullOrEmpty(importantInfo.UserId))
					{
						importantInfo.UserId = userId;

						if (string.IsNullOrEmpty(importantInfo.DeviceId))
							importantInfo.DeviceId = UnityUtils.GetUniqId();

						return importantInfo;
					}
				}

				info = new ImportantInfo
				{
					UserId = userId,
					DeviceId = UnityUtils.GetUniqId(),
				};
				_importantInfos.Add(info);
				return info;
			}

			return _importantInfos[_importantInfos.Count - 1];
		}

		private static void Update()
		{
			// A negative session duration pauses sending for all records, and none are removed.
			if (_getSessionMethod != null && _getSessionMethod.Invoke() < 0)
				return;

			for (var i = _importantInfos.Count - 1; i >= 0; i--)
			{
				var sendingInProgress = _importantInfos[i].Update();
				// The current record is kept even when idle, so later events keep landing in it.
				if (!sendingInProgress && _importantInfos[i] != _currentInfo)
					_importantInfos.RemoveAt(i);
			}
		}

		#region Session

		private static Func<int> _getSessionMethod;
		private static EventsManager.ImportantInfo _currentInfo;

		#endregion
	}
}
