/*
 * Holds the state shared by all synced objects whatever their type: the sync type, the collection
 * name, the user id the object is loaded for, and the pause flag used while a cloud conflict is
 * resolved. The constructor subscribes to SmartStorage.ChangeUserIdEvent, and Clear is the only
 * place that removes that handler. Between those two calls, a rename of the loaded user id reaches
 * the subclass through UserIdWasChanged. Static helpers decide whether local and cloud saves are
 * allowed, and they read files and prepare folders.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Data
{
	internal abstract class SmartObjectInfoBase
	{
		protected readonly Constants.DataSynchType _synchType;
		protected readonly string _collectionName;
		protected string _loadedUserId;

		public string CollectionName => _collectionName;
		public string LoadedUserId => _loadedUserId;

		public abstract bool Equals(ParentBaseData baseData);

		public virtual ParentBaseData GetSmartObject()
		{
			return null;
		}
		
		public abstract void Update();
		public abstract void ForceSave(bool cloud);
		
		/// <summary>
		/// True while a cloud conflict is in progress; IsConflictInProgress reports it, and
		/// LoadAndRestoreCloudSaves clears it.
		/// </summary>
		protected bool _cloudUpdatesPaused;

		protected SmartObjectInfoBase(Constants.DataSynchType synchType, string userId, string collectionName)
		{
			_collectionName = collectionName;
			_synchType = synchType;
			_loadedUserId = userId;
			SmartStorage.ChangeUserIdEvent += ChangeUserId;
		}

		public virtual void Clear()
		{
			SmartStorage.ChangeUserIdEvent -= ChangeUserId;
		}
		
		private void ChangeUserId(string oldUserId, string newUserId)
		{
			// Events for other users are ignored, so infos loaded for different users do not
			// disturb each other.
			if (_loadedUserId != oldUserId) return;
			
			_loadedUserId = newUserId;

			UserIdWasChanged();
		}

		protected virtual void UserIdWasChanged()
		{
			
		}
		
		public static bool CanSaveLocal(Constants.DataSynchType synchType)
		{
			return synchType == Constants.DataSynchType.OnlyLocal ||
			       synchType == Constants.DataSynchType.LocalAndCloud;
		}
		
		protected bool CanSaveLocal()
		{
			return CanSaveLocal(_synchType);
		}
		
		public static bool CanSaveInCloud(Constants.DataSynchType synchType)
		{
			// Cloud saves also need play mode and an authorized user, so the result can change at
			// run time even for a fixed sync type.
			return (synchType == Constants.DataSynchType.OnlyCloud ||
			        synchType == Constants.DataSynchType.LocalAndCloud) &&
			        Application.isPlaying && Auth.IsAuthorized();
		}
		
		public bool CanSaveInCloud()
		{
			return CanSaveInCloud(_synchType);
		}
		
		public static string LoadLocalDataAtPath(string path)
		{
			// Returns null when the file is missing or reading fails, and callers treat both as no
			// data.
			if (!File.Exists(path)) return null;

			string value = null;
			try
			{
				using (var f = new StreamReader(path, true))
					value = f.ReadToEnd();
			}
			catch (Exception e)
			{
				IxvotraLogger.Critical("Failed to load SmartData " + path
				                                                + ", reason " + e.Message, true);
			}

			return value;
		}
		
		internal static string GetSaveFolder(string userId, string collectionName)
		{
			// Creates the folder as a side effect, so callers can write into it directly.
			var path = Storage.GetSmartObjectPath(userId) + "/" + collectionName;
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			return path;
		}

		public void SetCloudUpdateOnPause(bool pause)
		{
			_cloudUpdatesPaused = pause;
		}

		public virtual void LoadAndRestoreCloudSaves(Action<bool> readyCallback)
		{
			SetCloudUpdateOnPause(false);
		}

		public bool IsConflictInProgress()
		{
			return _cloudUpdatesPaused;
		}
	}
}
