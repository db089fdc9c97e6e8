/*
 * Tests of the player profile and the features it holds: each test starts an SdkHost, sometimes
 * over an edited ContentCopy and a ShiftedClock, drives the engine loop and checks what
 * LiveOps.Profile, LiveOps.DailyBonus and the ads revenue report. Small helpers find the active
 * offer, group or event by content id, and WaitForOffers holds a test back until offers 1001 and
 * 1002 and group 1101 are active, since several tests change them. Persistence is checked by
 * quitting the engine and starting a second host on the same data folder. Time rules are checked
 * by moving the shifted clock forward to the next noon, one day at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.SmartObjects;
using UnityEngine;
using Xunit;
using RewardStatus = Elrolix.LiveOps.DailyBonus.RewardStatus;

namespace Elrolix.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Total of item 2001 over the inventories of whichever profile is loaded when called, so
        /// after a restart it reads the new profile.
        /// </summary>
        private static int Coins() =>
            LiveOps.Profile.Inventories.GetTotalAmountOfItems(DataManager.GetModelByIxvotraId<Item>("2001"));

        /// <summary>
        /// First active offer whose content id matches, or null while none is active; the tests
        /// poll it through RunUntil.
        /// </summary>
        private static OfferInfo Offer(string gameOfferId) =>
            LiveOps.GameOffers.GetActiveOffers().FirstOrDefault(o => o.GameOffer.IxvotraId == gameOfferId);

        /// <summary>
        /// The same lookup for offer groups, null until the group is active.
        /// </summary>
        private static OfferGroupInfo Group(string groupId) =>
            LiveOps.GameOffers.GetActiveOfferGroups().FirstOrDefault(o => o.GameOfferGroup.IxvotraId == groupId);

        /// <summary>
        /// The same lookup for game events; a different EventInfo object after a reset means the
        /// event was started again.
        /// </summary>
        private static EventInfo Event(string gameEventId) =>
            LiveOps.GameEvents.GetActiveEvents().FirstOrDefault(e => e.GameEvent.IxvotraId == gameEventId);

        /// <summary>
        /// All three must be non-null at once, so a test that reads or changes them does not race
        /// the start of the content.
        /// </summary>
        private static void WaitForOffers() =>
            SdkHost.RunUntil(() => Offer("1001") != null && Offer("1002") != null && Group("1101") != null);

        /// <summary>
        /// One status per daily reward in content order, as an array so Assert.Equal compares it
        /// element by element.
        /// </summary>
        private static RewardStatus[] Statuses() =>
            LiveOps.DailyBonus.GetAllRewards().Select(r => r.Status).ToArray();

        /// <summary>The clock to noon of the next day, so a test does not cross a day boundary by itself.</summary>
        private static void ToNextNoon(ShiftedClock clock) =>
            clock.Forward((IxvotraTime.GetServerDate().Date.AddDays(1).AddHours(12) - IxvotraTime.GetServerDate()).TotalSeconds);

        /// <summary>
        /// Fields set in one session must survive an engine quit and be read back by a new host on
        /// the same folder, with the session counter raised and the new-user flag cleared.
        /// </summary>
        [Fact]
        public void GeneralAndAdsInfoAreSavedInTheDataFolderAndLoadedBackByTheNextStart()
        {
            // A new temp folder means the first host finds no saved profile, which is why Session
            // is 1 and IsNewUser is true.
            var dataDir = Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            string deviceId;
            using (new SdkHost(dataDir: dataDir))
            {
                Assert.Equal(1, LiveOps.Profile.GeneralInfo.Session);
                Assert.True(LiveOps.Profile.GeneralInfo.IsNewUser);
                Assert.Equal(Auth.GetUserId(), LiveOps.Profile.GeneralInfo.ProfileId);
                // Kept so the second start can be checked to reuse this device id rather than make
                // a new one.
                deviceId = LiveOps.Profile.GeneralInfo.DeviceId;
                Assert.False(string.IsNullOrEmpty(deviceId));

                LiveOps.Profile.GeneralInfo.Level = 7;
                LiveOps.Profile.GeneralInfo.TutorialStep = 3;
                LiveOps.Profile.GeneralInfo.TrafficSource = "ads";
                LiveOps.Profile.GeneralInfo.CustomId = "player-7";
                LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 45;
                // The engine's quit writes the profile to the data folder.
                EngineLoop.Quit();
            }

            // The second host on the same dataDir must load what the quit wrote.
            using (new SdkHost(dataDir: dataDir))
            {
                Assert.Equal(7, LiveOps.Profile.GeneralInfo.Level);
                Assert.Equal(3, LiveOps.Profile.GeneralInfo.TutorialStep);
                Assert.Equal("ads", LiveOps.Profile.GeneralInfo.TrafficSource);
                Assert.Equal("player-7", LiveOps.Profile.GeneralInfo.CustomId);
                Assert.Equal(45, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
                Assert.Equal(deviceId, LiveOps.Profile.GeneralInfo.DeviceId);
                // Session counts starts: 1 on the first host and 2 here.
                Assert.Equal(2, LiveOps.Profile.GeneralInfo.Session);
                Assert.False(LiveOps.Profile.GeneralInfo.IsNewUser);
            }
        }

        /// <summary>
        /// Restart must put a new profile object in place, and the copy saved to cloud storage
        /// before it must not be loaded into that new profile.
        /// </summary>
        [Fact]
        public void RestartEmptiesTheProfileAndLoadsAFreshOneThatTheCloudCopyDoesNotReplace()
        {
            using var host = new SdkHost();
            WaitForOffers();
            LiveOps.Profile.GeneralInfo.Level = 9;
            // 100 of item 2001, so Coins() reading 0 after the restart shows the old inventory did
            // not come back.
            LiveOps.Profile.Inventories.AddItems(DataManager.GetModelByIxvotraId<Item>("2001"), 100);
            // Pausing saves the profile to the cloud as well.
            EngineLoop.Pause(true);
            // Unpaused at once; the cloud save begun by the pause is awaited on the next line.
            EngineLoop.Pause(false);
            // Polls cloud storage until the generalInfo document holds level 9, so the cloud copy
            // exists before the restart; the null-conditional chain turns a missing document into
            // false and the polling goes on.
            SdkHost.RunUntil(() => SdkHost.Await<LoadResponseData<string>>(cb => Storage.Load("IxvotraProfile", "generalInfo", cb))
                .Data?.Value?.Contains("\"level\":9") == true);
            // Kept to prove below that Restart swapped in a different profile object.
            var oldProfile = IxvotraProfileManager.Profile;

            // Counts callback calls; the final check that it is still 1 after the content starts
            // again shows the callback ran once.
            var restarted = 0;
            LiveOps.Profile.Restart(() => restarted++);
            SdkHost.RunUntil(() => restarted > 0);

            Assert.NotSame(oldProfile, IxvotraProfileManager.Profile);
            // Level 0, no coins, session 1 and the new-user flag together show the fresh profile
            // is the one in use and not the cloud copy with level 9.
            Assert.Equal(0, LiveOps.Profile.GeneralInfo.Level);
            Assert.Equal(0, Coins());
            Assert.Equal(1, LiveOps.Profile.GeneralInfo.Session);
            Assert.True(LiveOps.Profile.GeneralInfo.IsNewUser);
            // The fresh profile runs the content again.
            WaitForOffers();
            Assert.Equal(1, restarted);
        }

        /// <summary>
        /// Both offers must be started again from their conditions, with new instances for the
        /// event and the offer that were already running.
        /// </summary>
        [Fact]
        public void ResetGameEventsAndOffersStartsThemAgainFromTheirConditions()
        {
            using var host = new SdkHost();
            WaitForOffers();
            var starterEvent = Event("4001");
            var starter = Offer("1001");
            // Deactivated first, so its return after the reset shows its conditions were evaluated
            // again.
            LiveOps.GameOffers.DeactivateOffer(Offer("1002"));

            LiveOps.Profile.ResetGameEventsAndOffers();

            SdkHost.RunUntil(() => Offer("1001") != null && Offer("1002") != null);
            // A different EventInfo object and a new offer instance id show the old instances were
            // discarded and not kept.
            Assert.NotSame(starterEvent, Event("4001"));
            Assert.NotEqual(starter.InstanceId, Offer("1001").InstanceId);
            // Two events and one group afterwards, so the reset leaves no old instances beside the
            // restarted ones.
            Assert.Equal(2, LiveOps.GameEvents.GetActiveEvents().Length);
            Assert.Single(LiveOps.GameOffers.GetActiveOfferGroups());
        }

        /// <summary>
        /// ResetScripts must empty the saved script states of the live profile.
        /// </summary>
        [Fact]
        public void ResetScriptsDropsTheRunningScripts()
        {
            using var host = new SdkHost();
            WaitForOffers();
            // The list object is held here, so the count check below requires that this same list
            // is emptied in place.
            var states = IxvotraProfileManager.Profile.ScriptsState.States;
            // Script 8001 waits for its offer group to end.
            Assert.Equal(1, states.Count);

            LiveOps.Profile.ResetScripts();

            Assert.Equal(0, states.Count);
            // The event that ran it stays.
            Assert.NotNull(Event("4002"));
        }

        /// <summary>
        /// Passing the current profile to SetProfile starts its play-time count; the first change
        /// must be a step of exactly one.
        /// </summary>
        [Fact]
        public void SetProfileCountsThePlayTimeOncePerSecond()
        {
            using var host = new SdkHost();
            IxvotraProfileManager.UserData.SetProfile(IxvotraProfileManager.Profile);
            var playTime = IxvotraProfileManager.Profile.GeneralInfo.PlayTime;

            // Waits for the first change only, then checks it was +1 and not a larger jump.
            SdkHost.RunUntil(() => IxvotraProfileManager.Profile.GeneralInfo.PlayTime != playTime);
            Assert.Equal(playTime + 1, IxvotraProfileManager.Profile.GeneralInfo.PlayTime);
        }

        /// <summary>
        /// Bonus 4501 has three rewards: one claim a day in order, a skipped day keeps the
        /// progress, number 4 is the bonus reward, and after it the sequence starts at 1 again.
        /// </summary>
        [Fact]
        public void TheDailyBonusGivesOneRewardADayInOrderAndStartsOverOnceAllAreCollected()
        {
            // Using declarations dispose in reverse order, so the host is disposed before the
            // clock.
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            // Starting at noon leaves 12 hours until the next day, which the range check below
            // relies on.
            ToNextNoon(clock);
            var bonus = DataManager.GetModelByIxvotraId<Models.LiveOps.DailyBonus>("4501");

            Assert.Equal(new[] {RewardStatus.Available, RewardStatus.Locked, RewardStatus.Locked}, Statuses());
            // Zero seconds means the first reward can be claimed now.
            Assert.Equal(0, LiveOps.DailyBonus.GetSecondsTillTheNextReward());
            Assert.Same(bonus.Rewards[0], LiveOps.DailyBonus.ClaimNextReward());
            Assert.False(LiveOps.DailyBonus.CanClaimNextReward());
            // A second claim on the same day returns null instead of the next reward.
            Assert.Null(LiveOps.DailyBonus.ClaimNextReward());
            Assert.Equal(new[] {RewardStatus.Claimed, RewardStatus.Locked, RewardStatus.Locked}, Statuses());
            // Claimed at noon, so the next day is 12 × 3600 = 43200 seconds away, with one minute
            // allowed for time that passes during the test.
            Assert.InRange(LiveOps.DailyBonus.GetSecondsTillTheNextReward(), 12 * 3600 - 60, 12 * 3600);

            // A skipped day does not reset this type of bonus.
            ToNextNoon(clock);
            // Two day changes in a row skip one day, yet only reward 2 opens and reward 1 stays
            // claimed.
            ToNextNoon(clock);
            Assert.Equal(new[] {RewardStatus.Claimed, RewardStatus.Available, RewardStatus.Locked}, Statuses());
            Assert.Same(bonus.Rewards[1], LiveOps.DailyBonus.ClaimNextReward());
            ToNextNoon(clock);
            Assert.Same(bonus.Rewards[2], LiveOps.DailyBonus.ClaimNextReward());

            // After the last reward comes the bonus reward, also once the day change is checked.
            var available = 0;
            // Stores the day number passed with the availability event; 0 means it has not been
            // raised yet.
            InternalEvents.DailyBonus.DailyRewardDelegate onAvailable = (reward, day) => available = day;
            InternalEvents.DailyBonus.DailyRewardAvailableEvent += onAvailable;
            ToNextNoon(clock);
            // The event comes from the day-change check, so frames must run after the clock moves.
            SdkHost.RunUntil(() => available > 0);
            // Removed at once so the handler does not outlive this part of the test.
            InternalEvents.DailyBonus.DailyRewardAvailableEvent -= onAvailable;
            // Three rewards make day 4 the turn of the bonus reward.
            Assert.Equal(4, available);
            Assert.True(LiveOps.DailyBonus.IsNextRewardBonus());
            Assert.Equal(new[] {RewardStatus.Claimed, RewardStatus.Claimed, RewardStatus.Claimed}, Statuses());
            Assert.Same(bonus.BonusReward, LiveOps.DailyBonus.ClaimNextReward());
            // After the bonus the next number is 5, one past it, until the next day's check sets
            // it back to 1.
            Assert.Equal(5, LiveOps.DailyBonus.GetNextRewardNumber());

            // Everything collected: the next day starts it over.
            ToNextNoon(clock);
            // Polled because the start-over also happens in the day-change check.
            SdkHost.RunUntil(() => LiveOps.DailyBonus.GetNextRewardNumber() == 1);
            Assert.Equal(new[] {RewardStatus.Available, RewardStatus.Locked, RewardStatus.Locked}, Statuses());
        }

        /// <summary>
        /// A SkipToReset bonus follows admin days, so with admin time 6 hours ahead, missing one
        /// admin day sends it back to reward 1 even within one server day.
        /// </summary>
        [Fact]
        public void ASkipToResetBonusStartsOverWhenAnAdminDayIsMissed()
        {
            // Content copy in which only the type of bonus 4501 is changed, to SkipToReset.
            using var content = new ContentCopy().Edit("LiveOps.DailyBonus",
                docs => ContentCopy.Doc(docs, "4501")["type"] = (int) Models.LiveOps.DailyBonusType.SkipToReset);
            // Admin time runs 6 hours ahead: server noon is 18:00 admin time.
            var settings = Path.Combine(content.Dir, "settings/g1/settings.json");
            // A plain text replace, which changes the offset only when the settings file holds
            // exactly this spelling.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"gameTimeOffset\": 0", "\"gameTimeOffset\": 6"));
            using var clock = new ShiftedClock();
            using var host = new SdkHost(contentDir: content.Dir);
            ToNextNoon(clock);

            LiveOps.DailyBonus.ClaimNextReward();
            ToNextNoon(clock);
            LiveOps.DailyBonus.ClaimNextReward();
            // Two claims on two days in a row: reward 3 is next.
            Assert.Equal(3, LiveOps.DailyBonus.GetNextRewardNumber());

            // Server noon is 18:00 admin time, so this is the admin day right after the one of the
            // last claim and nothing has been missed yet.
            ToNextNoon(clock);
            // Waits until the profile has taken in the current admin day, so the check below comes
            // after the day change was handled.
            SdkHost.RunUntil(() => IxvotraProfileManager.Profile.GeneralInfo.CurrentDay == IxvotraTime.GetAdminDay());
            Assert.Equal(3, LiveOps.DailyBonus.GetNextRewardNumber());
            // The next admin day begins at 18:00 server time, within the same server day.
            clock.Forward(6.5 * 3600);
            // 6.5 hours past server noon is 18:30 server time, which is 00:30 admin time of the
            // next admin day; the previous admin day passed with no claim, so the bonus goes back
            // to 1.
            SdkHost.RunUntil(() => LiveOps.DailyBonus.GetNextRewardNumber() == 1);
            Assert.True(LiveOps.DailyBonus.CanClaimNextReward());
        }

        /// <summary>
        /// After Controller.CleanUp no profile is loaded, and the daily bonus then returns null
        /// instead of a reward list.
        /// </summary>
        [Fact]
        public void TheDailyBonusRewardsAreNullWhileNoProfileIsLoaded()
        {
            Controller.CleanUp();
            Assert.Null(LiveOps.DailyBonus.GetAllRewards());
        }

        /// <summary>
        /// Records each callback in order: true for passed, false for failed.
        /// </summary>
        private sealed class Listener : IConditionsListener
        {
            public readonly List<bool> Results = new List<bool>();
            public void ConditionPassed(object data) => Results.Add(true);
            public void ConditionFailed(object data) => Results.Add(false);
        }

        /// <summary>
        /// Revenue passed to TrackRevenue adds up in AdsInfo and feeds a revenue condition that
        /// looks back one day.
        /// </summary>
        [Fact]
        public void AdRevenueIsAddedToAdsInfoAndReachesARevenueCondition()
        {
            using var content = new ContentCopy()
                // Ad revenue of the last day >= 0.7.
                .Add("SmartObjects.Conditions.Revenue",
                    "{\"ixvotraId\": \"5301\", \"type\": 2, \"value\": 0.7, \"comparison\": 2, \"days\": 1}")
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5302\", \"ixvotraIdConditions\": [\"5301\"]}");
            using var clock = new ShiftedClock();
            using var host = new SdkHost(contentDir: content.Dir);
            // And-condition 5302 wraps revenue condition 5301, so the listener hears about the
            // revenue through the And.
            var condition = DataManager.GetModelByIxvotraId<Logic>("5302");
            var listener = new Listener();
            LiveOps.General.ConditionSubscribe(condition, this, listener, PassType.False);

            // 0.5 alone is below the 0.7 threshold, so no callback yet.
            LiveOps.Ads.TrackRevenue(LiveOps.Ads.AdType.Rewarded, 0.5, "chest");
            Assert.Empty(listener.Results);
            // 0.5 + 0.25 = 0.75 reaches 0.7 with both ad types counted together, which gives
            // exactly one passed callback.
            LiveOps.Ads.TrackRevenue(LiveOps.Ads.AdType.Interstitial, 0.25, "level_end");
            Assert.Equal(new[] {true}, listener.Results);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(condition));
            // Compared to 6 decimal places because the sums are doubles.
            Assert.Equal(0.75, LiveOps.Profile.AdsInfo.RevenueTotal, 6);
            Assert.Equal(0.75, LiveOps.Profile.AdsInfo.RevenueToday, 6);

            // Two days on: today's revenue starts over, the total stays, the one-day window is empty.
            clock.Forward(2 * IxvotraTime.SECONDS_IN_A_DAY);
            // Polled because today's revenue is cleared by the day-change check.
            SdkHost.RunUntil(() => LiveOps.Profile.AdsInfo.RevenueToday == 0);
            Assert.Equal(0.75, LiveOps.Profile.AdsInfo.RevenueTotal, 6);
            // The 0.75 is two days old and outside the one-day window, so the condition fails even
            // though the total is unchanged.
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(condition));
            // Removed with the same owner and listener that were used to subscribe.
            LiveOps.General.ConditionUnsubscribe(this, listener);
        }
    }
}
