/*
 * Records a purchase paid in soft currency. It adds a price string to the PurchaseBase fields and
 * registers that price with the storage cache under path plus "Price". The Price setter pushes
 * each real change back to the cache.
 */
using Elrolix.Data;
using Elrolix.Models;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
	public class SoftPurchase : PurchaseBase 
	{
		[ JsonProperty ] 
		private string price;

		[ JsonIgnore ]
		public string Price
		{ 
			get => price;
			set
			{
				// Returns early when UpdateValue reports no change, so the cache is written only
				// for a new value.
				if (!UpdateValue (ref price, value, false))
					return;

				_cache.UpdateStorageValue (_path + "Price", price); 
			} 
		}

		protected override void InitParams()
		{
			base.InitParams();
		}
		
		internal static SoftPurchase Instantiate (UserData userData, string price, BaseModel item, int session, string[] attachments)
		{
			// Fields are set directly rather than through the Price setter, so no cache write
			// happens here; a null item stores a null id.
			var res = new SoftPurchase
			{
				price = price,
				time = (int) IxvotraTime.GetServerTime(),
				item = item?.IxvotraId,
				session = session,				
				multiplier = StoreItem.GetItemPurchaseMultiplier(userData, item),
				AttachmentsRaw = attachments,
			};
			res.Init ();
			return res;
		}
		
		protected override void AddAllParamsToCache (string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache (path, cache);
			
			// The callback routes updates coming from the cache through the Price setter.
			AddCachedItem (path + "Price", price, 
				newValue => Price = (string) newValue, 
				cache);
		}
	}
}
