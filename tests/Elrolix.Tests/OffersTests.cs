/*
 * Checks when live-ops events and their offers start and end: at init, when an event's condition
 * flips, when an offer's or an event's time runs out (also across a restart), and on manual
 * deactivation. The three helpers report whether an event, offer or offer group with the given
 * IxvotraId is among LiveOps' active ones. Tests that change content build a ContentCopy and pass
 * its Dir to SdkHost; time tests create a ShiftedClock before the host and move it with Forward.
 * Offers show up frames after init, so each test waits with RunUntil before reading them.
 */
using System.Linq;
using Elrolix.Models.SmartObjects;
using Xunit;

namespace Elrolix.Tests
{
    public class OffersTests
    {
        private static bool IsEventActive(string id) => LiveOps.GameEvents.GetActiveEvents().Any(e => e.GameEvent.IxvotraId == id);

        private static bool IsOfferActive(string id) => LiveOps.GameOffers.GetActiveOffers().Any(o => o.GameOffer.IxvotraId == id);

        private static bool IsGroupActive(string id) => LiveOps.GameOffers.GetActiveOfferGroups().Any(g => g.GameOfferGroup.IxvotraId == id);

        [Fact]
        public void InitStartsTheEventsWhoseConditionsPassWithTheOffersTheyActivate()
        {
            using var host = new SdkHost();
            // An event's offer comes a frame after the event; the group comes from event 4002's script.
            SdkHost.RunUntil(() => IsOfferActive("1001") && IsGroupActive("1101"));

            var events = LiveOps.GameEvents.GetActiveEvents();
            // Ids are sorted before comparing, so the order GetActiveEvents returns does not
            // matter; with the default content exactly these two events run.
            Assert.Equal(new[] {"4001", "4002"}, events.Select(e => e.GameEvent.IxvotraId).OrderBy(id => id));
            var starter = LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1001");
            Assert.Equal("4001", starter.GameEvent.IxvotraId);
            // The event holds the instance id of the offer it started, and the offer points back
            // at its event.
            Assert.Equal(starter.InstanceId, events.Single(e => e.GameEvent.IxvotraId == "4001").OfferInstanceId);
            Assert.Equal("offer_starter", starter.ProductId);
            Assert.Equal(2.99f, starter.PriceElrolix);
        }

        [Fact]
        public void AConditionsEventEndsWithItsConditionAndTakesItsOfferAlongWhileAScriptEventStays()
        {
            // Both events now run while the level is below 5.
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.ProfileFieldLong", ContentCopy.LevelBelow5)
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5006\", \"ixvotraIdConditions\": [\"5201\"]}")
                .Edit("SmartObjects.GameEvent", docs =>
                {
                    // Both events now use condition 5006, the And added above, which passes while
                    // the level is below 5.
                    ContentCopy.Doc(docs, "4001")["ixvotraIdCondition"] = "5006";
                    ContentCopy.Doc(docs, "4002")["ixvotraIdCondition"] = "5006";
                });
            using var host = new SdkHost(contentDir: content.Dir);
            SdkHost.RunUntil(() => IsOfferActive("1001"));
            // The instance id is kept to show later that reactivation makes a new offer instance
            // instead of reviving this one.
            var firstOffer = LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1001").InstanceId;

            // Level 5 fails the condition, so 4001 ends and its offer with it.
            LiveOps.Profile.GeneralInfo.Level = 5;
            SdkHost.RunUntil(() => !IsEventActive("4001"));
            Assert.False(IsOfferActive("1001"));
            Assert.True(IsEventActive("4002")); // FinishType FromScript: its condition does not end it

            // Back to level 1 the condition passes again, so 4001 restarts and starts a fresh
            // offer.
            LiveOps.Profile.GeneralInfo.Level = 1;
            SdkHost.RunUntil(() => IsOfferActive("1001"));
            Assert.True(IsEventActive("4001"));
            Assert.NotEqual(firstOffer, LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1001").InstanceId);
        }

        [Fact]
        public void AnOfferEndsWhenItsDurationHasPassedAndItsEventStays()
        {
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            SdkHost.RunUntil(() => IsOfferActive("1001") && IsOfferActive("1002"));
            // Duration is in seconds, the unit Forward takes below.
            var duration = DataManager.GetModelByIxvotraId<GameOffer>("1002").Duration;

            // Sixty seconds before the end the offer must still be active; a fixed 20 frames are
            // pumped because there is no change to wait for.
            clock.Forward(duration - 60);
            for (var i = 0; i < 20; i++)
                UnityEngine.EngineLoop.RunFrame();
            Assert.True(IsOfferActive("1002"));

            // 61 more seconds puts the clock one second past the duration, so 1002 ends while 1001
            // and group 1101 go on.
            clock.Forward(61);
            SdkHost.RunUntil(() => !IsOfferActive("1002"));
            Assert.True(IsOfferActive("1001"));
            Assert.True(IsGroupActive("1101"));

            // 172800 seconds, two days, ends 1001 and the group as well, yet event 4001 stays
            // active.
            clock.Forward(172800);
            SdkHost.RunUntil(() => !IsOfferActive("1001") && !IsGroupActive("1101"));
            Assert.True(IsEventActive("4001"));
        }

        [Fact]
        public void ADurationEventEndsWhenItsTimeIsUpThoughItsConditionStillPasses()
        {
            using var content = new ContentCopy().Edit("SmartObjects.GameEvent", docs =>
            {
                // FinishType 1 with Duration 600 turns 4001 into an event that ends after 600
                // seconds whatever its condition says.
                ContentCopy.Doc(docs, "4001")["FinishType"] = 1;
                ContentCopy.Doc(docs, "4001")["Duration"] = 600;
            });
            using var clock = new ShiftedClock();
            using var host = new SdkHost(contentDir: content.Dir);
            SdkHost.RunUntil(() => IsOfferActive("1001"));
            var offer = LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1001").InstanceId;

            // Logged out with 600 s left and back 400 s later: the event runs on with its offer.
            UnityEngine.EngineLoop.Quit();
            clock.Forward(400);
            // Restart reuses the persistent data path, so the saved start of the event carries
            // over the quit; getting the same offer instance back shows it was restored, not
            // started anew.
            host.Restart(UnityEngine.Application.persistentDataPath);
            SdkHost.RunUntil(() => IsOfferActive("1001"));
            Assert.Equal(offer, LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1001").InstanceId);

            // 400 plus 201 is 601 seconds, one past the 600 duration, so the event ends though its
            // condition still passes.
            clock.Forward(201);
            SdkHost.RunUntil(() => !IsEventActive("4001"));
            Assert.False(IsOfferActive("1001"));
            // Twenty more frames show the event does not start again once its time is up.
            for (var i = 0; i < 20; i++)
                UnityEngine.EngineLoop.RunFrame();
            Assert.False(IsEventActive("4001"));
        }

        [Fact]
        public void DeactivatingAnOfferRemovesItOnce()
        {
            using var host = new SdkHost();
            SdkHost.RunUntil(() => IsOfferActive("1002"));
            var offer = LiveOps.GameOffers.GetActiveOffers().Single(o => o.GameOffer.IxvotraId == "1002");

            // DeactivateOffer returns true when it removes the offer; the second call, by instance
            // id, finds nothing and returns false.
            Assert.True(LiveOps.GameOffers.DeactivateOffer(offer));
            Assert.False(IsOfferActive("1002"));
            Assert.False(LiveOps.GameOffers.DeactivateOffer(offer.InstanceId));
        }
    }
}
