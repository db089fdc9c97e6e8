/*
 * Store slot that offers its item with an extra multiplier until the user has bought that item. It
 * listens for any new purchase and for changes to the store resource multiplier, and reports a
 * slot update when either could change what it offers.
 */
namespace Elrolix.Models.LiveOps.Store
{
	public class SlotMultiplier : Slot
	{
		[Newtonsoft.Json.JsonPropertyAttribute("multiplier")]
		public readonly global::System.Int32 Multiplier;

		public override Elrolix.Models.SmartObjects.StoreItem GetStoreItem()
		{
			var storeItem = base.GetStoreItem();
			// Keeps the base item when it already has a multiplier or was bought before. Otherwise
			// it returns a clone built with this slot's Multiplier.
			return storeItem.HasMultiplier() ||
			       GetUserData().Profile.Payments.WasItemPurchased(storeItem.IxvotraId)
				? storeItem
				: StoreItem.Clone(Multiplier);
		}

		private void CheckPurchase(Elrolix.Server.UserData userData,
			Elrolix.Data.SmartObjects.PurchaseBase purchase)
		{
			CheckItemAfterThePurchase(purchase.Item);
		}

		private void CheckItemAfterThePurchase(string itemId)
		{
			if (base.GetStoreItem().IxvotraId == itemId)
			{
				OnSlotUpdated();
			}
		}

		private void OnStoreResourcesMultiplierChanged(float multiplier)
		{
			OnSlotUpdated();
		}

		/// <summary>
		/// Each Subscribe must be paired with Unsubscribe using the same handlers, or purchase and
		/// multiplier handlers stay attached and keep firing OnSlotUpdated.
		/// </summary>
		internal override void Subscribe(global::System.Action onUpdate)
		{
			base.Subscribe(onUpdate);
			GetUserData().SmartManager.SubscribeNewAnyPurchase(CheckPurchase);
			InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent += OnStoreResourcesMultiplierChanged;
		}

		internal override void Unsubscribe(global::System.Action onUpdate)
		{
			base.Unsubscribe(onUpdate);
			GetUserData().SmartManager.UnsubscribeNewAnyPurchase(CheckPurchase);
			InternalEvents.SmartObjects.StoreResourcesMultiplierChangedEvent -= OnStoreResourcesMultiplierChanged;
		}
	}
}
