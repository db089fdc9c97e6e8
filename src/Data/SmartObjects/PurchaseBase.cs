/*
 * Holds one purchase record: a time, an item string, a session, a multiplier and an optional array
 * of attachment strings, which is serialized under the short key "a". The Time, Item and
 * Multiplier setters push any changed value to the storage cache at the object's path. Session can
 * only be read, and the cache callback sets it directly into its field.
 */
using System;

namespace Elrolix.Data.SmartObjects
{
	public class PurchaseBase : BaseData
	{
		#region Variables
		[Newtonsoft.Json.JsonProperty] protected int time;
		[Newtonsoft.Json.JsonProperty] protected string item;
		[Newtonsoft.Json.JsonProperty] protected int session;
		[Newtonsoft.Json.JsonProperty] protected float multiplier;
		[Newtonsoft.Json.JsonProperty("a")] private string[] attachments;
		#endregion

		#region Properties
		[Newtonsoft.Json.JsonIgnore] public string[] AttachmentsRaw { get => attachments; protected set => attachments = value; }
		[Newtonsoft.Json.JsonIgnore] public int Time
		{
			get => time;
			private set
			{
				// The cache is written only when UpdateValue reports a change, so assigning the
				// same value again writes nothing.
				if (UpdateValue(ref time, value, false))
					_cache.UpdateStorageValue(_path + nameof(Time), time);
			}
		}
		[Newtonsoft.Json.JsonIgnore] public string Item
		{
			get => item;
			private set
			{
				if (UpdateValue(ref item, value, false))
					_cache.UpdateStorageValue(_path + nameof(Item), item);
			}
		}
		[Newtonsoft.Json.JsonIgnore] public float Multiplier
		{
			get => multiplier;
			set
			{
				if (UpdateValue(ref multiplier, value, false))
					_cache.UpdateStorageValue(_path + nameof(Multiplier), multiplier);
			}
		}
		[Newtonsoft.Json.JsonIgnore] public int Session => session;
		#endregion
		
		#region Methods
		protected override void InitParams()
		{
			base.InitParams();
		}

		public bool HasAttachment(string attachment)
		{
			// A missing attachment array counts as empty, and a match needs an exact,
			// case-sensitive comparison.
			var attachments = AttachmentsRaw ?? Array.Empty<string>();
			for (var i = 0; i < attachments.Length; i++)
			{
				var a = attachments[i];
				if (string.Equals(a, attachment))
					return true;
			}
			return false;
		}

		protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache(path, cache);

			AddCachedItem(path + nameof(Time), time, newValue => Time = Utils.ToInt(newValue), cache);
			AddCachedItem(path + nameof(Item), item, newValue => Item = (string)newValue, cache);
			// Session has no setter, so this callback writes the field directly and skips the
			// cache update that the other setters make.
			AddCachedItem(path + nameof(Session), session, newValue => session = Utils.ToInt(newValue), cache);
			AddCachedItem(path + nameof(Multiplier), multiplier, newValue => Multiplier = Convert.ToSingle(newValue), cache);
		}
		#endregion
	}
}
