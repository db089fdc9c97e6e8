/*
 * Writes the top-level BaseData properties of one profile object to disk and to a cloud
 * collection, each property as its own file or key. The constructor finds these children once and
 * subscribes to each one's change event, which sets that child's local and cloud dirty flags. The
 * save methods then send only dirty children unless they are told to send all. Local writes run on
 * background threads, and cloud writes are grouped into size-limited batches sent one after
 * another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Data
{
	internal class SmartObjectWatcher
	{
		/// <summary>
		/// Caps both a single value and a whole batch, measured in characters of the serialized
		/// strings.
		/// </summary>
		private const int MAX_SEND_SIZE = 98000; // 98kB

		private class ChildInfo
		{
			public BaseData Data;

			public bool IsSavingLocal;
			public bool IsDirtyLocal;
			public bool IsDirtyCloud;
			/// <summary>
			/// Counts the writes started for this child; a background write goes ahead only if it
			/// is still the newest.
			/// </summary>
			public int LocalWrites;
			
			public string SavePath;
			public PropertyInfo PropertyInfo;

			private string _jsonKey;
			public string JsonKey
			{
				get
				{
					// Lowers the first letter, e.g. Coins becomes coins, which matches the keys
					// the loader builds.
					if (string.IsNullOrEmpty(_jsonKey))
						_jsonKey = char.ToLower(PropertyInfo.Name[0], CultureInfo.InvariantCulture) + PropertyInfo.Name.Substring(1);
					return _jsonKey;
				}
			}

			public void SetDirty(bool canWait)
			{
				// canWait is ignored here: any change marks both sides dirty.
				IsDirtyLocal = true;
				IsDirtyCloud = true;
			}
		}

		private readonly List<ChildInfo> _children;
		private ParentBaseData _smartObject;
		
		private readonly string _collectionName;
		
		public SmartObjectWatcher(ParentBaseData smartObject, string saveFolder, string collectionName)
		{
			_smartObject = smartObject;
			var properties = smartObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			_children = new List<ChildInfo>(properties.Length);
			_collectionName = collectionName;
			foreach (var p in properties)
			{
				// Properties whose value is null or not a BaseData are not watched, and the
				// instance read here is the one saved later.
				if (!(p.GetValue(smartObject, null) is BaseData data))
					continue;

				var child = new ChildInfo()
				{
					Data = data,
					SavePath = GetPropertyPath(saveFolder, p.Name),
					PropertyInfo = p
				};
					
				_children.Add(child);
				data.SubscribeForChanges(child.SetDirty);
			}
		}

		public void ChangeUserId(string userId)
		{
			// Also retags the object's ProfileId and rebuilds every child's path under the new
			// user's folder.
			_smartObject.IxvotraSystem.ProfileId = userId;
			var saveFolder = SmartObjectInfoBase.GetSaveFolder(userId, _collectionName);
			foreach (var child in _children)
			{
				child.SavePath = GetPropertyPath(saveFolder, child.PropertyInfo.Name);
			}
		}

		public static string GetPropertyPath(string saveFolder, string pName)
		{
			return saveFolder + "/" + pName;
		}

		public void PrintChanges()
		{
			string str = string.Empty;
			foreach (var child in _children)
			{
				if (!child.IsDirtyLocal)
					continue;

				PropertyInfo p = child.PropertyInfo;
				var serializedValue = JsonConvert.SerializeObject(child.Data);

				str += string.Format("{0} ({1}); ", p.Name, serializedValue.Length);
			}
			IxvotraLogger.Debug("UPDTED " + str);
		}
		
		public void SaveLocal(bool saveAllKeys)
		{
			foreach (var child in _children)
			{
				// A child whose newest write is still running or has failed is written again.
				if (!child.IsDirtyLocal && !saveAllKeys && !child.IsSavingLocal)
					continue;

				var data = child.Data;
				var path = child.SavePath;
				var serializedValue = JsonConvert.SerializeObject(data);
				child.IsSavingLocal = true;
				var write = ++child.LocalWrites;
				if (Application.platform == RuntimePlatform.WebGLPlayer)
				{
					// On WebGL the write runs inline, and IsSavingLocal stays true if it fails.
					child.IsSavingLocal = !SaveSerializedData(path, serializedValue);
				} 
				else 
				{
					try
					{
						// Writes run on a new thread off the main loop; WebGL has no threads so it
						// writes inline, as does the fallback if the thread cannot start. Writes of
						// one child take turns, and one that a newer write follows is dropped.
						var t = new System.Threading.Thread(() =>
						{
							lock (child)
								if (write == child.LocalWrites)
									child.IsSavingLocal = !SaveSerializedData(path, serializedValue);
						});
						t.Start();
					}
					catch (Exception)
					{
						lock (child)
							child.IsSavingLocal = !SaveSerializedData(path, serializedValue);
					}
				}

				// Cleared once the write is started, not when it finishes; IsSavingLocal carries
				// the pending state instead.
				child.IsDirtyLocal = false;
			}
		}

		private bool SaveSerializedData(string path, string serializedValue)
		{
			try
			{
				var sw = new StreamWriter(path, false);
				sw.Write(serializedValue);
				sw.Close();
				return true;
			}
			catch (Exception e)
			{
				IxvotraLogger.Warning("Failed to save SmartData " + path
																 + ", reason " + e.Message);
				return false;
			}
		}

		public void SaveInCloud(bool saveAllKeys, Action<string> onComplete)
		{
			List<List<SaveSeveralRequestData>> dataToSave = new List<List<SaveSeveralRequestData>>();

			int cur = 0;
			List<SaveSeveralRequestData> list = null;
			foreach (var child in _children)
			{
				if (!child.IsDirtyCloud && !saveAllKeys)
					continue;

				var key = child.JsonKey;
				var value = JsonConvert.SerializeObject(child.Data);
				int size = value.Length;
				// A value over the limit is skipped and keeps its cloud dirty flag, so it is tried
				// again on every save.
				if (size > MAX_SEND_SIZE)
				{
					IxvotraLogger.Warning("Failed to save data " + _collectionName
																	 + "->" + key
																	 + ", reason: size > " + MAX_SEND_SIZE);
					continue;
				}
				
				var data = new SaveSeveralRequestData()
				{
					key = key,
					value = value,
				};

				// Example with sizes 60000, 50000 and 30000: 60000 opens batch one; 60000+50000
				// exceeds 98000, so 50000 opens batch two; 30000 then joins batch two for a total
				// of 80000.
				if (list == null || cur + size > MAX_SEND_SIZE)
				{
					list = new List<SaveSeveralRequestData>();
					dataToSave.Add(list);
					list.Add(data);
					cur = size;
				}
				else
				{
					list.Add(data);
					cur += size;
				}
				// Cleared before sending; a failed batch sets the flag again in the reply handler.
				child.IsDirtyCloud = false;
			}

			if (dataToSave.Count > 0)
			{
				string error = string.Empty;

				// Batches go out one at a time, each starting from the previous reply, and
				// onComplete runs once after the last.
				void Save(int index)
				{
					var listToSave = dataToSave[index];
					Storage.Save(_collectionName, listToSave, response =>
					{
						if (!response.Success)
						{
							// Only the children whose keys were in the failed batch become dirty
							// again.
							foreach (var child in _children)
							{
								var key = child.JsonKey;
								foreach (var data in listToSave)
								{
									if (key == data.key)
									{
										child.IsDirtyCloud = true;
									}
								}
							}
						}

						// Errors from all batches are joined; onComplete gets an empty string if
						// none occurred, and null when there was nothing to send.
						if (response.Error != null)
							error = error
									+ response.Error?.Code
									+ ": " + response.Error?.Message + "; ";

						if (dataToSave.Count > index + 1)
							Save(index + 1);
						else
						{
							onComplete?.Invoke(error);
						}
					});
				}
				
				Save(0);
			}
			else
				onComplete?.Invoke(null);
		}

	}
}
