/*
 * Tests for conditions. Each test writes extra condition and event documents into a ContentCopy,
 * starts an SdkHost on that content, and checks three things: what CanPassCondition answers, what
 * subscribed listeners are told, and which conditional templates are active. Condition 5201, added
 * by WithLevelCondition, follows the profile's level. Setting Level re-evaluates everything that
 * depends on it and notifies subscribers before the setter returns. Time-based conditions are
 * moved with a ShiftedClock; the changes they cause arrive on the SDK's clock rather than from a
 * call, so those tests wait with RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.SmartObjects;
using Xunit;

namespace Elrolix.Tests
{
    public class ConditionsTests
    {
        /// <summary>Records what the conditions manager tells a listener, as "+data" / "-data".</summary>
        private sealed class Listener : IConditionsListener
        {
            public readonly List<string> Calls = new List<string>();

            public void ConditionPassed(object data) => Calls.Add("+" + data);

            public void ConditionFailed(object data) => Calls.Add("-" + data);
        }

        /// <summary>
        /// Looks the model up anew on every call, so after a restart it returns whatever the
        /// restarted host loaded.
        /// </summary>
        private static Logic Condition(string id) => DataManager.GetModelByIxvotraId<Logic>(id);

        /// <summary>
        /// Kept out of line so the strong reference read from UserData lives only in this call's
        /// frame; if inlined, it could sit in the test's frame and keep the data alive through the
        /// collection below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference WeakUserData() => new WeakReference(IxvotraProfileManager.UserData);

        /// <summary>
        /// Every call makes a new copy, which the caller disposes through its using declaration.
        /// </summary>
        private static ContentCopy WithLevelCondition()
        {
            // And 5006: the player's level is below 5.
            return new ContentCopy()
                .Add("SmartObjects.Conditions.ProfileFieldLong", ContentCopy.LevelBelow5)
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5006\", \"ixvotraIdConditions\": [\"5201\"]}");
        }

        [Fact]
        public void ConditionSubscribeTellsTheListenerWhenAConditionStartsAndStopsPassing()
        {
            using var content = WithLevelCondition();
            using var host = new SdkHost(contentDir: content.Dir);
            var listener = new Listener();

            // Delayed means there is no remembered result, so the first evaluation counts as a
            // change and is reported at once as +level.
            LiveOps.General.ConditionSubscribe(Condition("5006"), "level", listener, PassType.Delayed);
            Assert.Equal(new[] {"+level"}, listener.Calls);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5006")));

            LiveOps.Profile.GeneralInfo.Level = 5;
            // Level 5 is no longer below 5, so the listener is told that the condition stopped
            // passing.
            Assert.Equal(new[] {"+level", "-level"}, listener.Calls);
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5006")));

            LiveOps.General.ConditionUnsubscribe("level", listener);
            // Back below 5, the condition passes again, but the unsubscribed listener hears
            // nothing.
            LiveOps.Profile.GeneralInfo.Level = 1;
            Assert.Equal(2, listener.Calls.Count);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5006")));

            // Once unsubscribed, the condition keeps no hold on the user's data after a restart.
            var userData = WeakUserData();
            host.Restart();
            // Three rounds of collecting and running finalizers, so objects freed only after a
            // finalizer has run are gone as well.
            for (var i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // If it were still alive, something would be holding the user data from before the
            // restart.
            Assert.False(userData.IsAlive);
        }

        [Fact]
        public void AListenerStartingFromARememberedResultHearsOnlyChanges()
        {
            using var content = WithLevelCondition();
            using var host = new SdkHost(contentDir: content.Dir);
            var listener = new Listener();

            // Remembered as passing: the first evaluation (passing) is no change.
            LiveOps.General.ConditionSubscribe(Condition("5006"), "level", listener, PassType.True);
            Assert.Empty(listener.Calls);

            // Level 9 fails the condition, which is a change from the remembered pass.
            LiveOps.Profile.GeneralInfo.Level = 9;
            Assert.Equal(new[] {"-level"}, listener.Calls);
            // The condition still fails at 8, so nothing new is reported.
            LiveOps.Profile.GeneralInfo.Level = 8;
            Assert.Equal(new[] {"-level"}, listener.Calls);
            LiveOps.General.ConditionUnsubscribe("level", listener);
        }

        [Fact]
        public void SubscribeForConditionsGivesEveryTemplatesStateAtOnceThenEachChange()
        {
            // Event 4001 now depends on the level condition; 4002 keeps its own condition.
            using var content = WithLevelCondition()
                .Edit("SmartObjects.GameEvent", docs => ContentCopy.Doc(docs, "4001")["ixvotraIdCondition"] = "5006");
            using var host = new SdkHost(contentDir: content.Dir);
            var calls = new List<string>();
            ConditionalTemplatesManager.OnConditionChangedDelegate<GameEvent> callback =
                (gameEvent, passed) => calls.Add(gameEvent.IxvotraId + (passed ? "+" : "-"));

            // Passing true reports every template's current state right away; the later
            // subscription with false gets no such first calls.
            LiveOps.General.SubscribeForConditions(callback, true);
            // The calls are sorted, so the check does not depend on the order of the first calls.
            Assert.Equal(new[] {"4001+", "4002+"}, calls.OrderBy(c => c));
            // Highest priority first: 4001 has 10, 4002 has 5.
            Assert.Equal(new[] {"4001", "4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));

            calls.Clear();
            // Only 4001 depends on the level, so only 4001 is reported.
            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.Equal(new[] {"4001-"}, calls);
            Assert.Equal(new[] {"4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));

            LiveOps.General.UnsubscribeFromConditions(callback);
            LiveOps.Profile.GeneralInfo.Level = 1;
            // The removed callback hears nothing, yet the active list below still follows the
            // condition.
            Assert.Equal(new[] {"4001-"}, calls);
            Assert.Equal(new[] {"4001", "4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));

            // A callback that subscribes a type for the first time while a pass is told: the template is listed there once.
            LiveOps.General.SubscribeForConditions<GameEvent>((gameEvent, passed) =>
            {
                if (passed)
                    LiveOps.General.SubscribeForConditions<ConditionalTemplate>((model, modelPassed) => { }, false);
            }, false);
            // The level fails, then passes (where the inner subscription happens), then fails
            // again; if 4001 had been listed twice, one removal would leave it behind.
            LiveOps.Profile.GeneralInfo.Level = 5;
            LiveOps.Profile.GeneralInfo.Level = 1;
            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.DoesNotContain(LiveOps.General.GetAllActiveConditionalTemplates<ConditionalTemplate>(), m => m.IxvotraId == "4001");
        }

        [Fact]
        public void AndOrAndNotCombineTheResultsOfTheirChildren()
        {
            using var content = WithLevelCondition()
                .Add("SmartObjects.Conditions.Empty", "{\"ixvotraId\": \"5301\", \"pass\": false}")
                .Add("SmartObjects.Conditions.Not", "{\"ixvotraId\": \"5302\", \"ixvotraIdCondition\": \"5201\"}")
                .Add("SmartObjects.Conditions.Or", "{\"ixvotraId\": \"5303\", \"ixvotraIdConditions\": [\"5301\", \"5201\"]}")
                .Add("SmartObjects.Conditions.Or", "{\"ixvotraId\": \"5304\", \"ixvotraIdConditions\": []}")
                // A child id that resolves to nothing is skipped.
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5305\", \"ixvotraIdConditions\": [\"5302\", \"9999\"]}");
            using var host = new SdkHost(contentDir: content.Dir);

            // At the starting level, 5201 passes. The Or 5303 passes through that one child, the
            // And 5305 fails through its Not, and the Or 5304, which has no children, fails.
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5303")));
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5305")));
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5304")));
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5003")));

            // At level 5, 5201 fails, so the Or 5303 fails. The And 5305 now passes through its
            // Not alone, and the unknown 9999 does not count against it.
            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5303")));
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5305")));
        }

        [Fact]
        public void ARepeatingTimeRangePassesInsideEachWindowAndTellsItsListenerOnTheClock()
        {
            // A 100 s window that opened 50 s ago and comes back every 600 s.
            var now = (long) (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.TimeRage", $"{{\"ixvotraId\": \"5401\", \"start\": {{\"value\": {now - 50}}}, " +
                                                        $"\"finish\": {{\"value\": {now + 50}}}, \"repeat\": 600}}")
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5402\", \"ixvotraIdConditions\": [\"5401\"]}");
            // Using declarations are disposed in reverse order, so the host stops before the clock
            // is put back and before the content copy goes.
            using var clock = new ShiftedClock();
            using var host = new SdkHost(contentDir: content.Dir);
            var listener = new Listener();
            // Two subscribers of the one condition, both gone again, leave it on the clock for the next.
            LiveOps.General.ConditionSubscribe(Condition("5402"), "a", listener, PassType.True);
            LiveOps.General.ConditionSubscribe(Condition("5402"), "b", listener, PassType.True);
            LiveOps.General.ConditionUnsubscribe("a", listener);
            LiveOps.General.ConditionUnsubscribe("b", listener);

            // The clock is inside the window and there is no remembered result, so +window is
            // reported at once.
            LiveOps.General.ConditionSubscribe(Condition("5402"), "window", listener, PassType.Delayed);
            Assert.Equal(new[] {"+window"}, listener.Calls);
            // At the second the window opened it had its 100 s left.
            Assert.Equal(100, Condition("5402").GetSecondsLeftBeforeDeactivation(IxvotraProfileManager.UserData, DateTime.UnixEpoch.AddSeconds(now - 50)));

            // 100 s on, the clock is 50 s past the window's close; the change comes on the clock,
            // so the test waits for it.
            clock.Forward(100);
            SdkHost.RunUntil(() => listener.Calls.Count == 2);
            Assert.Equal("-window", listener.Calls[1]);

            // 600 s in total is one repeat, so the second window runs from now + 550 to now + 650.
            clock.Forward(500); // 50 s into the second window
            SdkHost.RunUntil(() => listener.Calls.Count == 3);
            Assert.Equal("+window", listener.Calls[2]);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5402")));
            LiveOps.General.ConditionUnsubscribe("window", listener);

            // 5001 comes with the default content and passes at the real time.
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5001")));
            clock.Forward(-10L * 365 * 24 * 3600); // before 2020, the start of the content's time range
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5001")));
        }

        [Fact]
        public void DayOfTheWeekAndOrAnswerTheSecondsFromTheDateTheyAreGiven()
        {
            // From 06:00 of tomorrow: event 4001 runs on every day but yesterday, event 4003 (an Or) on yesterday only.
            var now = DateTime.UtcNow;
            var today = now.Date.AddDays(1);
            // This takes DayOfWeek as a bit position: if the day before is a Wednesday, DayOfWeek
            // 3 gives bit 8.
            var yesterday = 1 << (int) today.AddDays(-1).DayOfWeek;
            // 127 sets all seven bits, so 127 - yesterday is every day but that one: with bit 8 it
            // is 119.
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.DayOfTheWeek", $"{{\"ixvotraId\": \"5501\", \"days\": {127 - yesterday}}}")
                .Add("SmartObjects.Conditions.DayOfTheWeek", $"{{\"ixvotraId\": \"5502\", \"days\": {yesterday}}}")
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5503\", \"ixvotraIdConditions\": [\"5501\"]}")
                .Add("SmartObjects.Conditions.Or", "{\"ixvotraId\": \"5504\", \"ixvotraIdConditions\": [\"5502\"]}")
                .Add("SmartObjects.GameEvent", "{\"ixvotraId\": \"4003\", \"ixvotraIdCondition\": \"5504\", \"FinishType\": 0}")
                .Edit("SmartObjects.GameEvent", docs => ContentCopy.Doc(docs, "4001")["ixvotraIdCondition"] = "5503");
            using var clock = new ShiftedClock();
            // The clock is moved before the host starts, so the SDK never sees the unshifted time.
            clock.Forward((today.AddHours(6) - now).TotalSeconds);
            using var host = new SdkHost(contentDir: content.Dir);
            var mostDays = DataManager.GetModelByIxvotraId<GameEvent>("4001");
            var oneDay = DataManager.GetModelByIxvotraId<GameEvent>("4003");
            // From 06:00 the day has 18 h left. The next five days are allowed too, and the sixth
            // is yesterday's weekday, where 5501 stops and 5502 starts.
            const int fiveDaysAnd18Hours = (5 * 24 + 18) * 3600;

            // 18 hours of today and the five days to yesterday's weekday; the Or is not running (-1).
            Assert.InRange(mostDays.GetSecondsLeftBeforeDeactivation(), fiveDaysAnd18Hours - 60, fiveDaysAnd18Hours);
            // The one-day event opens exactly when the other one closes, so the same span applies;
            // the 60 s of slack covers time spent since the clock was set.
            Assert.InRange(oneDay.GetSecondsBeforeActivation(), fiveDaysAnd18Hours - 60, fiveDaysAnd18Hours);
            Assert.Equal(-1, oneDay.GetSecondsLeftBeforeDeactivation());

            // Back at 20:00 five days on: at logout the event had more time left than the player was away, so it runs on.
            SdkHost.RunUntil(() => LiveOps.GameEvents.GetActiveEvents().Any(e => e.GameEvent == mostDays));
            var startTime = LiveOps.GameEvents.GetActiveEvents().Single(e => e.GameEvent == mostDays).StartTime;
            UnityEngine.EngineLoop.Quit();
            // 06:00 plus 14 h is 20:00 five days on, which is still before the day that 5501
            // excludes.
            clock.Forward((5 * 24 + 14) * 3600);
            // Restarting on the same data folder keeps what was saved at quit.
            host.Restart(UnityEngine.Application.persistentDataPath);
            // The model is fetched again so that the comparison uses the restarted host's model.
            mostDays = DataManager.GetModelByIxvotraId<GameEvent>("4001");
            SdkHost.RunUntil(() => LiveOps.GameEvents.GetActiveEvents().Any(e => e.GameEvent == mostDays));
            // The same start time means the event went on rather than starting anew.
            Assert.Equal(startTime, LiveOps.GameEvents.GetActiveEvents().Single(e => e.GameEvent == mostDays).StartTime);
        }
    }
}
