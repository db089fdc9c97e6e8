/*
 * Gives a slot's store item a multiplied copy until that item has been bought. Refreshes the slot
 * when a purchase of its item arrives with a multiplier.
 */
using System;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;
using Newtonsoft.Json;

namespace Elrolix.Models.LiveOps.Store
{
    public class SlotLogicMultiplier : SlotLogicBase
    {
        [JsonProperty("multiplier")] public readonly float Multiplier;

        public override void CheckStoreItemForOverload(ref SmartObjects.StoreItem storeItem)
        {
            // An item that already has a multiplier, or that the player has bought before, is left
            // as it is. Otherwise the caller's reference is swapped for a clone built with
            // Multiplier.
            if (storeItem.HasMultiplier() || GetUserData().Profile.Payments.WasItemPurchased(storeItem.IxvotraId))
                return;
            storeItem = storeItem.Clone(Multiplier);
        }

        private void CheckPurchase(UserData userData, PurchaseBase purchase)
        {
            // Only purchases with a multiplier of at least 1.0001 count, so a multiplier of
            // exactly 1 is ignored.
            if (purchase.Multiplier >= 1.0001f)
                CheckItemAfterThePurchase(purchase.Item);
        }

        private void CheckItemAfterThePurchase(string itemId)
        {
            if (GetStoreItemId() == itemId)
                parentSlot.OnSlotUpdated();
        }

        private void OnStoreResourcesMultiplierChanged(float multiplier)
        {
            parentSlot.OnSlotUpdated();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GetUserData().SmartManager.SubscribeNewAnyPurchase(CheckPurchase);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            var userData = GetUserData();
            if (userData?.SmartManager != null)
                userData.SmartManager.UnsubscribeNewAnyPurchase(CheckPurchase);
        }
    }
}
