/*
 * Covers the default store: its page and slots, the purchase limits of period and cooldown slots,
 * and the resources multiplier. BuyPackPaid marks a receipt paid on the test server and tells the
 * store plugin stub to complete the next purchase with it, then buys store item 3002. ShiftedClock
 * moves the SDK's clock forward, so daily limits and cooldowns can be crossed without waiting.
 * Coins reads the inventory total of item 2001 to observe rewards. Restarts reuse the persistent
 * data path so saved profile state, such as the multiplier, is read back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.LiveOps.Store;
using Elrolix.Models.SmartObjects;
using Elrolix.Stubs;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Total of item 2001 across all of the profile's inventories.
        /// </summary>
        private static int Coins() =>
            LiveOps.Profile.Inventories.GetTotalAmountOfItems(DataManager.GetModelByIxvotraId<Item>("2001"));

        private static StoreItem StoreItem(string id) => DataManager.GetModelByIxvotraId<StoreItem>(id);

        /// <summary>
        /// Single throws if no active slot on the default store's pages has the id, or if more than
        /// one has it.
        /// </summary>
        private static Slot Slot(string id) =>
            LiveOps.Store.DefaultStore.ActivePages.SelectMany(p => p.ActiveSlots).Single(s => s.IxvotraId == id);

        /// <summary>The clock to noon of the next day, so a test does not cross a day boundary by itself.</summary>
        private static void ToNextNoon(ShiftedClock clock) =>
            clock.Forward((IxvotraTime.GetServerDate().Date.AddDays(1).AddHours(12) - IxvotraTime.GetServerDate()).TotalSeconds);

        private static void BuyPackPaid(SdkHost host, string receipt)
        {
            // The server learns the receipt first; then the stub is told to pay with it; only then
            // is the purchase started.
            host.Server.MarkPaid(receipt);
            StorePlugin.PayNextPurchase(receipt);
            var response = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.Store.PurchaseStoreItem(StoreItem("3002"), cb));
            Assert.True(response.Success, response.Error?.Message);
        }

        [Fact]
        public void TheDefaultStoreShowsItsPageWithItsSlotsAlsoAfterAContentUpdate()
        {
            // A content copy is needed because the test later adds a new dictionary version to its
            // files.
            using var content = new ContentCopy();
            LoaderResponseData update = null;
            using var host = new SdkHost(cfg => cfg.OnContentUpdateCallback = data => update = data, content.Dir);
            var store = LiveOps.Store.DefaultStore;

            Assert.Equal("3901", store.IxvotraId);
            var page = Assert.Single(store.ActivePages);
            Assert.Equal("3801", page.IxvotraId);
            Assert.Equal(new[] {"3701", "3702"}, page.ActiveSlots.Select(s => s.IxvotraId));
            // The first slot is period-limited and the second has a cooldown, each bound to its
            // own store item.
            Assert.IsType<SlotPeriod>(page.ActiveSlots[0]);
            Assert.Equal("3002", page.ActiveSlots[0].GetStoreItem().IxvotraId);
            Assert.IsType<SlotCooldown>(page.ActiveSlots[1]);
            Assert.Equal("3001", page.ActiveSlots[1].GetStoreItem().IxvotraId);
            Assert.All(page.ActiveSlots, slot => Assert.True(slot.IsAvailable()));
            Assert.Equal(1f, LiveOps.Store.GetResourcesMultiplier());

            // A content update gives the store a new config with its page; the old one is cleared, so
            // only the new page tells of a change.
            var main = Path.Combine(content.Dir, "entities/g1/main");
            // Version 2 is a copy of version 1. Bumping the dictionary version and expiring the
            // timers makes the SDK fetch it as an update.
            File.Copy(Path.Combine(main, "SmartObjects.SmartConfig_v1.json"), Path.Combine(main, "SmartObjects.SmartConfig_v2.json"));
            ContentTests.SetDictionaryVersion(content.Dir, "SmartObjects.SmartConfig", 2, 2);
            ContentTests.ExpireSdkTimers();
            SdkHost.RunUntil(() => update != null);
            var newPage = Assert.Single(LiveOps.Store.DefaultStore.ActivePages);
            // The update built a new page object in place of the old one.
            Assert.NotSame(page, newPage);
            var updated = new List<Page>();
            InternalEvents.Store.StorePageDelegate onUpdated = (s, p) => updated.Add(p);
            InternalEvents.Store.StorePageUpdatedEvent += onUpdated;
            // Changing the multiplier updates the store page, and only the new page raises the
            // event.
            IxvotraProfileManager.UserData.ActivateMultiplier(2f);
            SdkHost.RunUntil(() => updated.Contains(newPage));
            InternalEvents.Store.StorePageUpdatedEvent -= onUpdated;
            Assert.Equal(new[] {newPage}, updated);
        }

        [Fact]
        public void APeriodSlotClosesAtItsDailyLimitAndOpensTheNextDay()
        {
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            // Starting at noon leaves 12 hours until the day ends, which the remaining-time check
            // below relies on.
            ToNextNoon(clock);
            var slot = (SlotPeriod) Slot("3701");

            BuyPackPaid(host, "pack-1");
            BuyPackPaid(host, "pack-2");
            Assert.True(slot.IsAvailable());
            Assert.Equal(0, slot.GetSecondsLeftUntilAvailable());
            BuyPackPaid(host, "pack-3");
            // Three purchases of 3002 at 500 coins each give 1500.
            Assert.Equal(1500, Coins());
            Assert.Equal(3, slot.GetPurchasesDoneCount());
            Assert.False(slot.IsAvailable());
            // The third purchase reaches the daily limit, so the slot is closed until the day
            // ends, about 12 hours. The 60-second margin allows for time passing during the test.
            Assert.InRange(slot.GetSecondsLeftUntilAvailable(), 12 * 3600 - 60, 12 * 3600);

            // The next day resets the purchase count to 0 and reopens the slot.
            ToNextNoon(clock);
            Assert.Equal(0, slot.GetPurchasesDoneCount());
            Assert.True(slot.IsAvailable());
        }

        [Fact]
        public void ACooldownSlotOpensAgainOnlyAfterItsCooldown()
        {
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            var slot = Slot("3702");
            // Gives the coins needed for the soft purchase of 3001.
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2001"), 100);

            Assert.True(LiveOps.Store.ItemWasPurchasedSoft(StoreItem("3001")));
            Assert.False(slot.IsAvailable());
            // The cooldown is an hour; the 10-second range allows for time passing.
            Assert.InRange(slot.GetSecondsLeftUntilAvailable(), 3590, 3600);

            // 3590 seconds, then 11 more, gives 3601 in total, just past the hour.
            clock.Forward(3590);
            Assert.False(slot.IsAvailable());
            clock.Forward(11);
            Assert.True(slot.IsAvailable());
            Assert.Equal(0, slot.GetSecondsLeftUntilAvailable());
        }

        [Fact]
        public void TheResourcesMultiplierScalesTheMultipliedStoreItemsOnceAndIsKeptInTheProfile()
        {
            using var host = new SdkHost();
            var page = LiveOps.Store.DefaultStore.ActivePages.Single();
            var pageUpdates = 0;
            page.OnStorePageUpdatedEvent += (store, updated) => pageUpdates++;

            // As the ActivateMultiplier script node does.
            IxvotraProfileManager.UserData.ActivateMultiplier(2f);
            Assert.Equal(2f, LiveOps.Store.GetResourcesMultiplier());
            // Item 3002 is scaled from its base 500 to 1000, while 3001 is not multiplied and
            // stays at 1.
            Assert.Equal(1000, StoreItem("3002").Reward.Items[0].Count);
            Assert.Equal(1, StoreItem("3001").Reward.Items[0].Count);
            SdkHost.RunUntil(() => pageUpdates > 0);

            BuyPackPaid(host, "pack-doubled");
            // A single doubled pack gives 1000 coins.
            Assert.Equal(1000, Coins());
            // The purchase record keeps the multiplier that was in force.
            Assert.Equal(2f, LiveOps.Profile.GetPaymentsInfo().Purchases[0].Multiplier);

            // A new multiplier replaces the old one instead of compounding it; below 1 is refused.
            IxvotraProfileManager.UserData.ActivateMultiplier(3f);
            // 3 replaces 2 rather than compounding it: 500 × 3 = 1500, not 3000.
            Assert.Equal(1500, StoreItem("3002").Reward.Items[0].Count);
            IxvotraProfileManager.UserData.ActivateMultiplier(0.5f);
            // 0.5 is below 1, so it is refused and 3 stays.
            Assert.Equal(3f, LiveOps.Store.GetResourcesMultiplier());

            // Kept in the profile and applied again at the next start.
            EngineLoop.Quit();
            host.Restart(Application.persistentDataPath);
            Assert.Equal(3f, LiveOps.Store.GetResourcesMultiplier());
            Assert.Equal(1500, StoreItem("3002").Reward.Items[0].Count);

            // Resetting returns the multiplier to 1 and item 3002 to its base 500.
            IxvotraProfileManager.UserData.ResetMultiplier();
            Assert.Equal(1f, LiveOps.Store.GetResourcesMultiplier());
            Assert.Equal(500, StoreItem("3002").Reward.Items[0].Count);
        }
    }
}
