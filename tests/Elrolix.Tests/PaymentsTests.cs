/*
 * Tests payments through SdkHost's server and the store plugin: the product list and its fallback
 * to content, store purchases validated by the server, offers paid at the store, orders completed
 * from the backend, soft purchases paid from the inventory, and chain offer groups. A store
 * payment succeeds only after StorePlugin.PayNextPurchase queues a receipt, and the backend
 * accepts a receipt only after host.Server.MarkPaid; several tests do one without the other to
 * show both are needed. The helpers read item totals, the active offer or group with an id, and
 * store items by IxvotraId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Elrolix.API;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Stubs;
using Xunit;

namespace Elrolix.Tests
{
    public class PaymentsTests
    {
        /// <summary>
        /// Total of the item across all inventories; in these tests 2001 works as coins, 2002 as
        /// gems and 2003 as the sword.
        /// </summary>
        private static int Amount(string itemId) =>
            LiveOps.Profile.Inventories.GetTotalAmountOfItems(DataManager.GetModelByIxvotraId<Item>(itemId));

        /// <summary>
        /// FirstOrDefault, so null means the offer is not active right now; the group helper works
        /// the same way.
        /// </summary>
        private static OfferInfo Offer(string gameOfferId) =>
            LiveOps.GameOffers.GetActiveOffers().FirstOrDefault(o => o.GameOffer.IxvotraId == gameOfferId);

        private static OfferGroupInfo Group(string groupId) =>
            LiveOps.GameOffers.GetActiveOfferGroups().FirstOrDefault(o => o.GameOfferGroup.IxvotraId == groupId);

        private static StoreItem StoreItem(string id) => DataManager.GetModelByIxvotraId<StoreItem>(id);

        /// <summary>The events start their offers a frame after the profile is ready.</summary>
        private static void WaitForOffers()
        {
            SdkHost.RunUntil(() => Offer("1001") != null && Offer("1002") != null && Group("1101") != null);
        }

        [Fact]
        public void ProductsAreAskedFromTheServerAndFallBackToTheContentsProductsWhenItIsDown()
        {
            using var host = new SdkHost();
            // The cache is filled at start-up with the two products in content; ids are sorted so
            // list order is not under test.
            Assert.Equal(new[] {"offer_starter", "pack_small"},
                Storage.GetCachedProducts().Select(p => p.ProductId).OrderBy(id => id));

            // Dropping the cache forces GetProducts to ask the server again.
            Payments.InvalidateCache();
            var products = SdkHost.Await<ProductsResponseData>(cb => Payments.GetProducts(cb));
            Assert.True(products.Success, products.Error?.Message);
            var pack = products.Products.Single(p => p.ProductId == "pack_small");
            Assert.Equal(0.99f, pack.Price);
            Assert.Equal("com.example.g1.pack_small", pack.PlatformProductId);
            // Answered only once the store plugin filled in its listing.
            Assert.Equal("USD", pack.Meta?.IsoCurrencyCode);
            // Both lookups return the same instance the fetch produced, by product id or by
            // platform id, and an unknown id gives null.
            Assert.Same(pack, Payments.GetProductById("pack_small"));
            Assert.Same(pack, Payments.GetProductByPlatformId("com.example.g1.pack_small"));
            Assert.Null(Payments.GetProductById("no_such_product"));

            // A failed request is turned into a success with the products the content holds.
            host.Server.Stop();
            Payments.InvalidateCache();
            // Success with a non-null Error marks the fallback: the request failed, yet the two
            // products from content come back.
            var offline = SdkHost.Await<ProductsResponseData>(cb => Payments.GetProducts(cb));
            Assert.True(offline.Success);
            Assert.NotNull(offline.Error);
            Assert.Equal(2, offline.Products.Length);

            // A refetch while the store still loads the first fetch's listing: each caller is answered by its own,
            // also when the cache is dropped before the listing comes.
            var listings = new List<Action<bool>>();
            // The listing hook is replaced to hold each fetch's completion, so the test decides
            // when the store finishes loading each listing.
            DefaultSocial.UpdateProductsInfo = (_, loaded) => listings.Add(loaded);
            ProductsResponseData first = null, second = null;
            Payments.InvalidateCache();
            Payments.GetProducts(r => first = r);
            SdkHost.RunUntil(() => listings.Count == 1);
            Payments.InvalidateCache();
            Payments.GetProducts(r => second = r);
            SdkHost.RunUntil(() => listings.Count == 2);
            // Completing the first listing answers only the first caller, though its cache entry
            // was already dropped and a second fetch is pending.
            listings[0](true);
            Assert.NotNull(first);
            Assert.Null(second);
            // The cache is dropped once more before the second listing completes; the second
            // caller still gets its own, separate response.
            Payments.InvalidateCache();
            listings[1](true);
            Assert.NotNull(second);
            Assert.NotSame(first, second);
        }

        [Fact]
        public void AStorePurchaseIsRefusedUntilTheTestMarksTheReceiptPaidAndThenRewardsAndIsListed()
        {
            using var host = new SdkHost();
            var pack = StoreItem("3002");
            var payment = new PaymentInfo {ProductId = "pack_small", Receipt = "receipt-pack", Currency = "USD", Price = 0.99f};

            // The receipt is not marked paid yet, so server validation fails.
            var unpaid = SdkHost.Await<PurchaseProductResponseData>(cb => Payments.ValidatePurchase(payment, cb));
            Assert.False(unpaid.Success);
            // ItemWasPurchased validates the payment as well; when refused it grants nothing and
            // records no purchase.
            var refused = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.Store.ItemWasPurchased(pack, payment, cb));
            Assert.False(refused.Success);
            Assert.Equal(0, Amount("2001"));
            Assert.Equal(0, LiveOps.Profile.GetPaymentsInfo().Purchases.Count);
            // An empty purchase list still comes back as a success.
            var none = SdkHost.Await<PurchasesResponseData>(cb => Payments.GetPurchases(Constants.PurchaseStatusFilter.All, cb));
            Assert.True(none.Success, none.Error?.Message);
            Assert.Empty(none.Purchases);

            // After MarkPaid the same payment validates: store item 3002 grants 500 of 2001 and is
            // recorded once with its item and product id.
            host.Server.MarkPaid("receipt-pack");
            var paid = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.Store.ItemWasPurchased(pack, payment, cb));
            Assert.True(paid.Success, paid.Error?.Message);
            Assert.Equal(0.99f, paid.Data.PriceUSD);
            Assert.Equal(500, Amount("2001"));
            Assert.Equal(1, LiveOps.Profile.GetPaymentsInfo().Purchases.Count);
            var record = LiveOps.Profile.GetPaymentsInfo().Purchases[0];
            Assert.Equal("3002", record.Item);
            Assert.Equal("pack_small", record.ProductId);
            Assert.True(LiveOps.Profile.GetPaymentsInfo().WasItemPurchased("3002"));

            var listed = SdkHost.Await<PurchasesResponseData>(cb => Payments.GetPurchases(Constants.PurchaseStatusFilter.Completed, cb));
            // The completed listing holds one purchase whose only item is the product id.
            Assert.Equal("pack_small", Assert.Single(listed.Purchases).Items.Single());
        }

        [Fact]
        public void AHardOfferPurchaseRewardsOnlyWhenPaidOnTheStoreAndAtTheBackendAndEndsTheOfferAtItsLimit()
        {
            using var host = new SdkHost();
            WaitForOffers();
            var starter = Offer("1001");
            Assert.Equal("offer_starter", starter.ProductId);

            // No store payment at all, then a store payment the backend does not know as paid.
            var notPaid = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.GameOffers.PurchaseOffer(starter, cb));
            // With no receipt queued on the store plugin the purchase fails.
            Assert.False(notPaid.Success);
            // This receipt pays at the store but the backend has not marked it paid, so nothing is
            // granted, PurchasesCount stays 0 and the offer stays active.
            StorePlugin.PayNextPurchase("receipt-starter");
            var notValidated = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.GameOffers.PurchaseOffer(starter, cb));
            Assert.False(notValidated.Success);
            Assert.Equal(0, Amount("2002"));
            Assert.Equal(0, starter.PurchasesCount);
            Assert.NotNull(Offer("1001"));

            host.Server.MarkPaid("receipt-starter");
            StorePlugin.PayNextPurchase("receipt-starter");
            // With both steps in place the offer grants 50 of 2002 and one 2003 and is recorded at
            // its 2.99 price.
            var bought = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.GameOffers.PurchaseOffer(starter, cb));
            Assert.True(bought.Success, bought.Error?.Message);
            Assert.Equal(50, Amount("2002"));
            Assert.Equal(1, Amount("2003"));
            var payments = LiveOps.Profile.GetPaymentsInfo();
            Assert.Equal(1, payments.Purchases.Count);
            var record = payments.Purchases[0];
            Assert.Equal("1001", record.Item);
            Assert.Equal(2.99f, record.PriceUSD);
            // TotalSpend is compared to three decimal places, as it is not held exactly as the
            // literal 2.99.
            Assert.Equal(2.99, payments.TotalSpend, 3);
            // TimeSincePurchase is reset to 0 by the purchase.
            Assert.Equal(0, LiveOps.Profile.GeneralInfo.TimeSincePurchase);
            // Limit 1: bought once, the offer ends.
            Assert.Null(Offer("1001"));
        }

        [Fact]
        public void ABackendOrderOfAnOfferGroupsItemIsCompletedWithTheItemsReward()
        {
            using var host = new SdkHost();
            WaitForOffers();
            var reported = new List<PaymentInfo>();
            // The handler is added here and removed in finally, so it does not stay on the static
            // event after this test.
            InternalEvents.SmartObjects.PurchaseRawDelegate onPurchase = (payment, _) => reported.Add(payment);
            InternalEvents.SmartObjects.NewRawPurchaseEvent += onPurchase;
            try
            {
                // Bought with no callback: the order is made at the backend and the purchase still reported.
                host.Server.MarkPaid("receipt-order");
                StorePlugin.PayNextPurchase("receipt-order");
                // A null callback is accepted; the purchase is still reported through the raw
                // purchase event.
                Payments.PurchaseProduct("pack_small", null);
                SdkHost.RunUntil(() => reported.Count == 1);
                Assert.Equal("pack_small", reported[0].ProductId);
            }
            finally
            {
                InternalEvents.SmartObjects.NewRawPurchaseEvent -= onPurchase;
            }
            // The order is completed at the backend, yet nothing is granted locally until
            // CompletePurchase runs.
            var order = SdkHost.Await<PurchasesResponseData>(cb => Payments.GetPurchases(Constants.PurchaseStatusFilter.Completed, cb)).Purchases.Single();
            Assert.Equal(0, Amount("2001"));

            // With no store hook to complete it the game is told so; the store plugin's hook lands group 1101's item 3002.
            var complete = DefaultSocial.ActionCompleteUnknownPurchase;
            DefaultSocial.ActionCompleteUnknownPurchase = null;
            // Without the hook the completion fails; the callback's other arguments are ignored
            // here.
            var unhandled = SdkHost.Await<PurchaseProductResponseData>(cb => Payments.CompletePurchase(order, (r, _, _, _, _) => cb(r)));
            Assert.False(unhandled.Success);
            DefaultSocial.ActionCompleteUnknownPurchase = complete;
            OfferGroupInfo group = null;
            // With the hook back the order resolves to group 1101's item 3002: 500 of 2001 are
            // granted and 3002 is recorded as the purchase.
            var completed = SdkHost.Await<PurchaseProductResponseData>(cb => Payments.CompletePurchase(order, (r, _, _, g, _) => { group = g; cb(r); }));
            Assert.True(completed.Success, completed.Error?.Message);
            Assert.Equal("1101", group.GameOfferGroup.IxvotraId);
            Assert.Equal(500, Amount("2001"));
            Assert.Equal("3002", LiveOps.Profile.GetPaymentsInfo().Purchases[0].Item);
        }

        [Fact]
        public void SoftPurchasesPayFromTheInventoryAndAreRefusedWhenItIsShort()
        {
            using var host = new SdkHost();
            WaitForOffers();
            var swordDeal = Offer("1002");
            var group = Group("1101");
            var swordItem = StoreItem("3001");

            // Offer 1002: 100 coins for a sword.
            Assert.False(LiveOps.GameOffers.OfferWasPurchasedSoft(swordDeal));
            Assert.Equal(0, Amount("2003"));
            Assert.Equal(0, swordDeal.PurchasesCount);
            // With 250 coins the deal takes 100 and grants one sword: 250 minus 100 leaves 150.
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2001"), 250);
            Assert.True(LiveOps.GameOffers.OfferWasPurchasedSoft(swordDeal));
            Assert.Equal(150, Amount("2001"));
            Assert.Equal(1, Amount("2003"));
            Assert.Equal(1, swordDeal.PurchasesCount);
            // Limit 0 never runs out.
            Assert.Same(swordDeal, Offer("1002"));

            // Store item 3001, the same price, bought directly; the callback form answers too.
            var bought = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.Store.PurchaseStoreItem(swordItem, cb));
            Assert.True(bought.Success, bought.Error?.Message);
            Assert.Equal(50, Amount("2001"));
            Assert.Equal(2, Amount("2003"));
            // Only 50 coins are left, so the callback form and ItemWasPurchasedSoft both refuse
            // and the amounts stay put.
            var shortOfCoins = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.Store.PurchaseStoreItem(swordItem, cb));
            Assert.False(shortOfCoins.Success);
            Assert.False(LiveOps.Store.ItemWasPurchasedSoft(swordItem));
            Assert.Equal(50, Amount("2001"));
            Assert.Equal(2, Amount("2003"));

            // Group item 3004: 20 gems for 200 coins.
            var gemsDeal = StoreItem("3004");
            Assert.False(LiveOps.GameOffers.OfferWasPurchasedSoft(group, gemsDeal));
            // With 20 gems the group item takes them all and grants 200 coins: gems go to 0 and
            // coins from 50 to 250; the group records the item and stays active.
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2002"), 20);
            Assert.True(LiveOps.GameOffers.OfferWasPurchasedSoft(group, gemsDeal));
            Assert.Equal(0, Amount("2002"));
            Assert.Equal(250, Amount("2001"));
            Assert.True(group.WasItemPurchased(gemsDeal));
            Assert.NotNull(Group("1101"));

            // A price paid in the store is never handed out by the soft calls.
            Assert.False(LiveOps.GameOffers.OfferWasPurchasedSoft(Offer("1001")));
            Assert.False(LiveOps.GameOffers.OfferWasPurchasedSoft(group, StoreItem("3002")));
            Assert.False(LiveOps.Store.ItemWasPurchasedSoft(StoreItem("3002")));
            Assert.Equal(0, Amount("2002"));
            Assert.Equal(250, Amount("2001"));
            Assert.NotNull(Offer("1001"));

            // Soft purchases are not in Purchases but can be looked up by item id; 3001's record
            // has no attachment named x.
            var payments = LiveOps.Profile.GetPaymentsInfo();
            Assert.Equal(0, payments.Purchases.Count);
            Assert.NotNull(payments.GetSoftPurchaseByItemId("1002"));
            Assert.False(payments.GetSoftPurchaseByItemId("3001").HasAttachment("x"));
            Assert.NotNull(payments.GetSoftPurchaseByItemId("3004"));
        }

        [Fact]
        public void AChainGroupSellsItsItemsInOrderOnceEachAndEndsWhenNoneIsLeft()
        {
            // Group 1101 becomes a chain selling 3004 first and then 3001.
            using var content = new ContentCopy().Edit("SmartObjects.GameOfferGroup", docs =>
            {
                var group = ContentCopy.Doc(docs, "1101");
                group["type"] = (int) OfferGroupType.ChainDeals;
                group["ixvotraIdStoreItems"] = new JsonArray("3004", "3001");
            });
            using var host = new SdkHost(contentDir: content.Dir);
            SdkHost.RunUntil(() => Group("1101") != null);
            var group = Group("1101");
            var gemsDeal = StoreItem("3004");
            var swordItem = StoreItem("3001");
            // 100 coins and 40 gems cover both items, so only the chain order decides what may be
            // bought.
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2001"), 100);
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2002"), 40);

            // 3001 comes second in the chain, so it cannot be bought first; the purchase fails and
            // the coins stay at 100.
            Assert.False(group.CanPurchase(swordItem));
            var outOfOrder = SdkHost.Await<PurchaseProductResponseData>(cb => LiveOps.GameOffers.PurchaseOffer(group, swordItem, cb));
            Assert.False(outOfOrder.Success);
            Assert.Equal(100, Amount("2001"));

            // 3004 sells only once: the second try fails, leaving 20 gems, and coins are 100 plus
            // 200, 300; the same group object stays active.
            Assert.True(LiveOps.GameOffers.OfferWasPurchasedSoft(group, gemsDeal));
            Assert.False(LiveOps.GameOffers.OfferWasPurchasedSoft(group, gemsDeal));
            Assert.Equal(20, Amount("2002"));
            Assert.Equal(300, Amount("2001"));
            Assert.Same(group, Group("1101"));

            // Buying 3001, the last item, for 100 coins leaves nothing to sell, so
            // CanPurchaseAgain is false and the group is no longer active.
            Assert.True(LiveOps.GameOffers.OfferWasPurchasedSoft(group, swordItem));
            Assert.Equal(1, Amount("2003"));
            Assert.False(group.CanPurchaseAgain);
            Assert.Null(Group("1101"));
        }
    }
}
