/*
 * Keeps one typed profile object in step with per-property files on disk and with a cloud
 * collection. Loading builds a JSON object from stored per-property strings, either local files or
 * cloud key/value pairs, and passes it to SetSmartObject. SetSmartObject keeps the current copy
 * unless the incoming one has a higher IxvotraSystem.Version, and attaches a watcher that performs
 * the actual writes. Changes reported by the object call SetDirty, which marks the local and cloud
 * status. Update then saves each side once its delay since that side's last save has passed.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Data
{
	/// <summary>
	/// TSmartType must derive from ParentBaseData and have a parameterless constructor; SmartObject
	/// stays null until a constructor or load method calls SetSmartObject.
	/// </summary>
	internal class SmartObjectInfo <TSmartType> : SmartObjectInfoBase
		where TSmartType : ParentBaseData, new()
	{
		private DateTime _lastLocalUpdateTime;
		private DateTime _lastCloudUpdateTime;
		private SmartObjectStatus _statusLocal;
		private SmartObjectStatus _statusCloud;

		public TSmartType SmartObject;
		private SmartObjectWatcher _watcher;
		
		private int _cloudRequestId = 0;

		public SmartObjectInfo (TSmartType smartObject, 
			Constants.DataSynchType synchType, 
			string userId, 
			string collectionName)
			: base(synchType, userId, collectionName)
		{
			SetSmartObject(smartObject);
		}

		public SmartObjectInfo(Constants.DataSynchType synchType, 
			string userId,
			string collectionName) 
			: base(synchType, userId, collectionName)
		{
		}

		public override void Clear()
		{
			base.Clear();
			// Requires an object to have been set, since SmartObject is dereferenced here.
			SmartObject.IxvotraSystem.Removed = true;
		}

		public override ParentBaseData GetSmartObject()
		{
			return SmartObject;
		}

		public void LoadLocalSmartObjectInfo()
		{
			// Every property, including non-public and static ones, is tried as a file name in the
			// save folder.
			PropertyInfo[] properties = typeof(TSmartType).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			bool first = true;
			string savePath = GetSaveFolder(_loadedUserId, _collectionName);
			bool haveLocalChanges = false;
			foreach (PropertyInfo p in properties)
			{
				string key = p.Name;
				string path = SmartObjectWatcher.GetPropertyPath(savePath, key);
				string value = LoadLocalDataAtPath(path);
				// Missing or unreadable files give null and are skipped, so those properties keep
				// the defaults from deserialization.
				if (string.IsNullOrEmpty(value)) continue;
				haveLocalChanges = true; 
				key = char.ToLower(key[0], CultureInfo.InvariantCulture) + key.Substring(1);
				builder.Append(first ? string.Empty : ",");
				first = false;
				builder.Append(key + ":" + value);
			}
			
			builder.Append("}");

			TSmartType t = null;
			try
			{
				t = JsonConvert.DeserializeObject<TSmartType>(builder.ToString());
			}
			catch (Exception e)
			{
				// A parse failure replaces the whole object with an empty one rather than a
				// partial one.
				IxvotraLogger.Critical("Failed to parse data " + builder + " ; " + e.Message, true);
				t = JsonConvert.DeserializeObject<TSmartType>("{}");
			}
			
			// PrepareNewProfile runs only if at least one file was read; with no files, the object
			// stays as deserialized from {}.
			if (haveLocalChanges && t.IsNewProfile())
				t.PrepareNewProfile();
			
			t.IxvotraSystem.ProfileId = _loadedUserId;
			
			SetSmartObject(t);
		}

		public void CreateEmptySmartObjectInfo()
		{
			var t = JsonConvert.DeserializeObject<TSmartType>("{}");
			SetSmartObject(t);
		}

		public override void LoadAndRestoreCloudSaves(Action<bool> readyCallback)
		{
			// Runs only while cloud updates are paused for a conflict; otherwise it reports false
			// at once.
			if (!_cloudUpdatesPaused)
			{
				readyCallback?.Invoke(false);
				return;
			}

			// Clears the pause first, so SaveInCloud is no longer blocked once the cloud copy has
			// been merged.
			base.LoadAndRestoreCloudSaves(readyCallback);
			
			LoadCloudSmartObjectInfo((wasUpdated, _) =>
			{
				// True only when the cloud copy replaced the current object.
				readyCallback?.Invoke(wasUpdated);
			});
		}

		public void LoadCloudSmartObjectInfo(Action<bool, ResponseData> readyCallback)
		{
			// Captured now, so a user-id change during the request does not relabel the loaded
			// data.
			var userId = _loadedUserId;
			Storage.Load<string>(_collectionName, response =>
			{
				bool loaded = false;
				// A missing or empty response leaves the current object untouched and reports
				// false.
				if (response.Data?.Length > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append("{");
					var first = true;
					foreach (var v in response.Data)
					{
						builder.Append(first ? string.Empty : ",");
						first = false;
						// Values are spliced in as raw JSON under the keys Storage returns, in the
						// same form as the local load builds from files.
						builder.Append(v.Key 
							+ ":" + v.Value);
					}
					builder.Append("}");
				
					TSmartType t = JsonConvert.DeserializeObject<TSmartType>(builder.ToString());
					t.IxvotraSystem.ProfileId = userId;
					if (t.IsNewProfile())
						t.PrepareNewProfile();
					loaded = SetSmartObject(t);
				}

				readyCallback?.Invoke(loaded, response);
			});
		}

		internal void MakeNewSmartObjectInfo(string userId)
		{
			var t = JsonConvert.DeserializeObject<TSmartType>("{}");
			t.PrepareNewProfile();
			t.IxvotraSystem.ProfileId = userId;
			SetSmartObject(t);
		}
		
		private bool SetSmartObject(TSmartType smartObject)
		{
			// Returns true only when the given object became current, whether as the first object
			// or as the winner of the version check.
			bool needToSaveCurrent = false;
			if (SmartObject != null)
			{
				var currentSystem = SmartObject.IxvotraSystem;
				var anotherSystem = smartObject.IxvotraSystem;
				// The current object wins ties and wins when forced; for example, current 5
				// against incoming 5 keeps the current object and pushes all of its keys to the
				// cloud, without resetting status or rebuilding the watcher.
				if (currentSystem.Version >= anotherSystem.Version
				    || SmartObject.IsForceUseProfile())
				{
					SmartObject.MarkAsUsed(anotherSystem.Version);
					ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyCloud);
					return false;
				}
				
				// The old object must stop reporting to SetDirty before it is replaced, or its
				// changes would still mark this info dirty.
				SmartObject.UnsubscribeFromChanges(SetDirty);
				SmartObject = smartObject;
				// The incoming object wins, e.g. current 5 against incoming 7, and is marked used
				// with the old version 5.
				SmartObject.MarkAsUsed(currentSystem.Version);
				needToSaveCurrent = true;
			}
			else
				SmartObject = smartObject;

			// A newly set object counts as saved on both sides, so both delays restart from now.
			_lastLocalUpdateTime = _lastCloudUpdateTime = DateTime.UtcNow;
			_statusCloud = _statusLocal = SmartObjectStatus.Synched;
			
			SmartObject.SubscribeForChanges(SetDirty);
			
			string saveFolder = GetSaveFolder(_loadedUserId, _collectionName);
			_watcher = new SmartObjectWatcher(SmartObject, saveFolder, _collectionName);

			// After replacing an older object, every key is written to disk so the local files
			// match the winner.
			if (needToSaveCurrent)
				ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyLocal);

			return SmartObject == smartObject;
		}

		public override void ForceSave(bool cloud)
		{
			// Saves at once, skipping the delays, but only sides with pending changes, and the
			// cloud side only when asked.
			if (_statusLocal == SmartObjectStatus.Dirty
			    || _statusLocal == SmartObjectStatus.DirtyButCanWait)
				SaveLocal();
			
			if (!cloud) return;
			if (_statusCloud == SmartObjectStatus.Dirty 
			    || _statusCloud == SmartObjectStatus.DirtyButCanWait)
				SaveInCloud();
		}

		protected override void UserIdWasChanged()
		{
			base.UserIdWasChanged();

			// Moves the file paths and ProfileId to the new user, then pushes every key to the
			// cloud under that user.
			_watcher.ChangeUserId(_loadedUserId);
			
			ForceSaveAllWithoutChecks(Constants.DataSynchType.OnlyCloud);
		}

		public void ForceSaveAllWithoutChecks(Constants.DataSynchType type)
		{
			// Writes every key regardless of dirty flags; any other enum value throws.
			switch (type)
			{
				case Constants.DataSynchType.OnlyLocal:
					SaveLocal(true);
					break;
				case Constants.DataSynchType.OnlyCloud:
					SaveInCloud(true);
					break;
				case Constants.DataSynchType.LocalAndCloud:
					SaveLocal(true);
					SaveInCloud(true);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}
		
		public override void Update()
		{
			TryToSaveLocal();
			TryToSaveInCloud();
		}

		private void TryToSaveLocal()
		{
			if (!CanSaveLocal())
				return;
			
			if (_statusLocal != SmartObjectStatus.Dirty 
			    && _statusLocal != SmartObjectStatus.DirtyButCanWait) 
				return;
			
			// A local save happens only once CACHE_SAVE_DELAY seconds have passed since the last
			// local save, so bursts of changes go out in one write.
			var diff = DateTime.UtcNow - _lastLocalUpdateTime;
			if (diff.TotalSeconds < Constants.CACHE_SAVE_DELAY)
				return;

			SaveLocal();
		}

		private void SaveLocal(bool saveAllKeys = false)
		{
			try
			{
				SmartObject.LocalSaveStarted();
				
				// Every local save raises the version by one; SetSmartObject compares this version
				// when choosing between copies.
				SmartObject.IxvotraSystem.Version++;
				_watcher.SaveLocal(saveAllKeys);
				_statusLocal = SmartObjectStatus.Synched;
				_lastLocalUpdateTime = DateTime.UtcNow;
				
				SmartObject.LocalSaveFinished();
			}
			catch (Exception e)
			{
				// A failure is logged and leaves the local status unchanged, so a later Update
				// retries.
				IxvotraLogger.Critical("Failed to save Locally: " + e, true);
			}
		}
		
		private void TryToSaveInCloud()
		{
			if (!CanSaveInCloud())
				return;
			
			if (_statusCloud != SmartObjectStatus.Dirty 
			    && _statusCloud != SmartObjectStatus.DirtyButCanWait) 
				return;
			
			var time = DateTime.UtcNow;
			// Urgent changes wait STORAGE_DELAY and can-wait changes wait
			// STORAGE_DELAY_NOT_URGENT, both counted from the last cloud save or reply.
			int maxWaitSeconds = _statusCloud == SmartObjectStatus.Dirty ? 
				Constants.STORAGE_DELAY :
				Constants.STORAGE_DELAY_NOT_URGENT;
			var diff = time - _lastCloudUpdateTime;
			if (diff.TotalSeconds < maxWaitSeconds)
				return;

			SaveInCloud();
		}

		private void SaveInCloud(bool saveAllKeys = false)
		{
			try
			{
				// No cloud writes happen while a conflict is being resolved.
				if (_cloudUpdatesPaused) return;

				if (!CanSaveInCloud()) return;

				// Skips the save when the signed-in user no longer owns this object, so its data
				// is not written under another user.
				if (Auth.GetUserId() != SmartObject.IxvotraSystem.ProfileId)
				{
					IxvotraLogger.Debug("UserId Was Changed - don't synch " + Auth.GetUserId() 
					                                                     + " vs " + SmartObject.IxvotraSystem.ProfileId);
					return;
				}
				
				SmartObject.CloudSaveStarted();
				// With LocalAndCloud, SaveLocal already raised the version, so only cloud-only
				// objects raise it here.
				if (_synchType == Constants.DataSynchType.OnlyCloud)
					SmartObject.IxvotraSystem.Version++;
				_lastCloudUpdateTime = DateTime.UtcNow;
				_statusCloud = SmartObjectStatus.Synching;
				// Only the newest request, with no change made since it began, may set Synched, so
				// a reply cannot hide a later change; a failed one leaves it Dirty for a retry.
				var requestId = ++_cloudRequestId;
				_watcher.SaveInCloud(saveAllKeys, delegate (string error)
				{
					if (string.IsNullOrEmpty(error))
					{
						if (requestId == _cloudRequestId && _statusCloud == SmartObjectStatus.Synching)
							_statusCloud = SmartObjectStatus.Synched;
						
						SmartObject.MarkAsUsed(-1);
						SmartObject.LastSuccessCloudSave = (int) IxvotraTime.GetServerTime();
					}
					else
					{
						if (requestId == _cloudRequestId && _statusCloud == SmartObjectStatus.Synching)
							_statusCloud = SmartObjectStatus.Dirty;
						SmartObject.LastFailedCloudSave = (int) IxvotraTime.GetServerTime();
						IxvotraLogger.Critical("Cloud Save Error " + error
						                                        + " ;user = " + SmartObject.IxvotraSystem.ProfileId, false);
					}

					// The reply time restarts the cloud delay, so a failed save is retried only
					// after the wait passes again.
					_lastCloudUpdateTime = DateTime.UtcNow;
					
					SmartObject.CloudSaveFinished();
				});
			}
			catch (Exception e)
			{
				IxvotraLogger.Critical("Failed to save in Cloud: " + e, true);
			}
		}

		private void SetDirty(bool canWait)
		{
			// Local always becomes Dirty; the cloud side is never lowered from Dirty to
			// DirtyButCanWait, so an urgent change stays urgent until it is saved.
			_statusLocal = SmartObjectStatus.Dirty;
			if (_statusCloud != SmartObjectStatus.Dirty)
				_statusCloud = canWait? 
					SmartObjectStatus.DirtyButCanWait :
					SmartObjectStatus.Dirty;
		}

		public override bool Equals(ParentBaseData baseData)
		{
			// Compares by reference with the held object.
			return SmartObject == baseData;
		}
	}
}
