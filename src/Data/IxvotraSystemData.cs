/*
 * Keeps a small JSON-serialized record whose public properties wrap private fields and mark the
 * data dirty when they change. Changing Version also stamps Update with the server time, and
 * ProfileId is also mirrored into the storage cache.
 */
using Elrolix.Data;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;
using System;

namespace Elrolix.Data
{
	public class IxvotraSystemData : BaseData
	{
		[JsonProperty("version")]
		private int version;
		[JsonProperty("update")]
		private int update;
		[JsonIgnore]
		public int Version
		{
			get => version;
			internal set
			{
				// Returning on an equal value leaves Update and the dirty state untouched. A real
				// change sets Update first, and Update's own setter may call SetDirty too.
				if (version == value) return;
				version = value;
				Update = (int)IxvotraTime.GetServerTime();
				SetDirty();
			}
		}
		[JsonIgnore]
		public int Update
		{
			get => update;
			private set
			{
				if (update == value) return;
				update = value;
				SetDirty();
			}
		}

		[JsonProperty("lastSession")]
		private int lastSession;
		[JsonIgnore]
		public int LastSession => lastSession;
		
		[JsonProperty("profileId")]
		private string profileId = null;
		[JsonIgnore]
		public string ProfileId
		{
			get => profileId;
			internal set
			{
				if (this.UpdateValue(ref profileId, value, false))
					_cache.UpdateStorageValue(_path + "ProfileId", profileId);
			}
		}

		[JsonProperty("force")]
		bool forceUse = false;
		[JsonIgnore]
		public bool ForceUse
		{
			get => forceUse;
			set
			{
				if (forceUse == value) return;
				forceUse = value;
				SetDirty(false);
			}
		}
		
		[JsonIgnore]
		public bool Removed { get; internal set; }
		
		protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache(path, cache);
			
			AddCachedItem(path + "ProfileId", profileId,
				(newValue) => { ProfileId = (string)newValue; }, cache);

			// lastSession takes the update value held when the cache is filled, so LastSession
			// keeps that value after later Version changes move Update.
			lastSession = update;
		}
	}
}
