/*
 * Tracks the purchases made within one offer group and decides, according to the group's type,
 * which of its store items may still be bought. The group and each bought item are kept only as id
 * strings, and each read resolves them to models through DataManager. OfferWasPurchase appends an
 * OfferGroupStoreItemPurchase to the purchased list, and CanPurchase, CanPurchaseAgain and
 * WasItemPurchased all check against that list.
 */
namespace Elrolix.Data.SmartObjects
{
	public class OfferGroupStoreItemPurchase: BaseData
	{
#region Variables
		[Newtonsoft.Json.JsonProperty] private string ixvotraIdStoreItem;
#endregion

#region Properties
		[Newtonsoft.Json.JsonIgnore] public Models.SmartObjects.StoreItem StoreItem
		{
			get => DataManager.GetModelByIxvotraId<Models.SmartObjects.StoreItem>(ixvotraIdStoreItem);
			private set
			{
				// The comparison is between resolved models, so assigning the model already stored
				// changes neither the id nor the dirty state.
				if (StoreItem == value)
					return;

				ixvotraIdStoreItem = value?.IxvotraId;
				SetDirty(false);
			}
		}
#endregion

#region Static and Const
		public static OfferGroupStoreItemPurchase Instantiate(Models.SmartObjects.StoreItem storeItem)
		{
			var data = new OfferGroupStoreItemPurchase {StoreItem = storeItem};
			data.Init();
			return data;
		}
#endregion

#region Methods

		protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache(path, cache);
			// Registers the item under the path plus the property name, with a callback that casts
			// the cached value back to a StoreItem and assigns it through the private setter.
			AddCachedItem(path + nameof(StoreItem), StoreItem, newValue => StoreItem = newValue as Models.SmartObjects.StoreItem, cache);
		}

#endregion
	}

	public class OfferGroupInfo : OfferBase
	{
#region Variables
		[Newtonsoft.Json.JsonProperty] private string ixvotraIdGameOfferGroup;
		[Newtonsoft.Json.JsonProperty] [Newtonsoft.Json.JsonConverter(typeof(SmartListConverter<OfferGroupStoreItemPurchase>))] private SmartList<OfferGroupStoreItemPurchase> purchasedItems;
#endregion

#region Properties
		[Newtonsoft.Json.JsonIgnore] private SmartList<OfferGroupStoreItemPurchase> PurchasedItems => purchasedItems;

		[Newtonsoft.Json.JsonIgnore] public Models.SmartObjects.GameOfferGroup GameOfferGroup
		{
			get => DataManager.GetModelByIxvotraId<Models.SmartObjects.GameOfferGroup>(ixvotraIdGameOfferGroup);
			set
			{
				if (GameOfferGroup == value)
					return;

				ixvotraIdGameOfferGroup = value?.IxvotraId;
				SetDirty(false);
			}
		}
#endregion

#region Static and Const
		public static OfferGroupInfo Instantiate(int session)
		{
			var data = Instantiate<OfferGroupInfo>(session);
			data.Init();
			return data;
		}
#endregion

#region Methods
		protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
		{
			base.AddAllParamsToCache(path, cache);
			AddCachedItem(path + nameof(GameOfferGroup), GameOfferGroup, newValue => GameOfferGroup = newValue as Models.SmartObjects.GameOfferGroup, cache);
		}

		protected override int GetOfferDuration() 
			=> GameOfferGroup.Duration;

		[Newtonsoft.Json.JsonIgnore] public int GameOfferGroupIntIxvotraId => Utils.GetIntIxvotraId(ixvotraIdGameOfferGroup);
		[Newtonsoft.Json.JsonIgnore] public string GameOfferGroupIxvotraId => ixvotraIdGameOfferGroup;

		[Newtonsoft.Json.JsonIgnore] public bool CanPurchaseAgain
		{
			get
			{
				// Returns true as soon as any item in the group passes CanPurchase, so a group
				// with no store items gives false.
				for (var i = 0; i < GameOfferGroup.StoreItems.Length; i++)
				{
					if (CanPurchase(GameOfferGroup.StoreItems[i]))
						return true;
				}
				return false;
			}
		}

		internal void OfferWasPurchase(Models.SmartObjects.StoreItem storeItem) 
			=> PurchasedItems.Add(OfferGroupStoreItemPurchase.Instantiate(storeItem));

		public bool CanPurchase(Models.SmartObjects.StoreItem storeItem)
		{
			// Group types not listed here fall back to allowing the purchase, the same as Default.
			switch (GameOfferGroup.Type)
			{
				case Models.SmartObjects.OfferGroupType.Default:
					return true;
				case Models.SmartObjects.OfferGroupType.ChainDeals:
					return CanPurchaseNextChainItem(storeItem);
				case Models.SmartObjects.OfferGroupType.OnePurchase:
					// A recorded purchase of any item in the group closes the whole group.
					return PurchasedItems.Count == 0;
				case Models.SmartObjects.OfferGroupType.OnceForEach:
					return !HavePurchaseItem(storeItem);
				default:
					return true;
			}
		}

		/// <summary>
		/// Under the chain rule, an item can be bought only if it has not been bought yet and every
		/// item before it in the group's order has been. With items A, B and C and only A bought, B
		/// returns true, while C stops at B and returns false. An item that is not in the group
		/// returns false.
		/// </summary>
		private bool CanPurchaseNextChainItem(Models.SmartObjects.StoreItem storeItem)
		{
			if (HavePurchaseItem(storeItem))
				return false;

			for (var i = 0; i < GameOfferGroup.StoreItems.Length; i++)
			{
				var item = GameOfferGroup.StoreItems[i];
				if (item == storeItem)
					return true;
				if (!HavePurchaseItem(item))
					return false;
			}

			return false;
		}

		public bool WasItemPurchased(Models.SmartObjects.StoreItem storeItem) 
			=> HavePurchaseItem(storeItem);

		private bool HavePurchaseItem(Models.SmartObjects.StoreItem storeItem)
		{
			// Scans the list one entry at a time, comparing resolved models, so the cost grows
			// with the number of purchases.
			foreach (var item in PurchasedItems)
			{
				if (item.StoreItem == storeItem)
					return true;
			}
			return false;
		}

		protected override void InitParams()
		{
			base.InitParams();
			ValidateData(ref purchasedItems);
		}
#endregion
	}
}
