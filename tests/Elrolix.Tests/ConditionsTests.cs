using System;
using System.Collections.Generic;
using System.Linq;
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

        private static Logic Condition(string id) => DataManager.GetModelByIxvotraId<Logic>(id);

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

            LiveOps.General.ConditionSubscribe(Condition("5006"), "level", listener, PassType.Delayed);
            Assert.Equal(new[] {"+level"}, listener.Calls);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5006")));

            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.Equal(new[] {"+level", "-level"}, listener.Calls);
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5006")));

            LiveOps.General.ConditionUnsubscribe("level", listener);
            LiveOps.Profile.GeneralInfo.Level = 1;
            Assert.Equal(2, listener.Calls.Count);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5006")));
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

            LiveOps.Profile.GeneralInfo.Level = 9;
            Assert.Equal(new[] {"-level"}, listener.Calls);
            LiveOps.Profile.GeneralInfo.Level = 8;
            Assert.Equal(new[] {"-level"}, listener.Calls);
            LiveOps.General.ConditionUnsubscribe("level", listener);
        }

        [Fact]
        public void SubscribeForConditionsGivesEveryTemplatesStateAtOnceThenEachChange()
        {
            using var content = WithLevelCondition()
                .Edit("SmartObjects.GameEvent", docs => ContentCopy.Doc(docs, "4001")["ixvotraIdCondition"] = "5006");
            using var host = new SdkHost(contentDir: content.Dir);
            var calls = new List<string>();
            ConditionalTemplatesManager.OnConditionChangedDelegate<GameEvent> callback =
                (gameEvent, passed) => calls.Add(gameEvent.IxvotraId + (passed ? "+" : "-"));

            LiveOps.General.SubscribeForConditions(callback, true);
            Assert.Equal(new[] {"4001+", "4002+"}, calls.OrderBy(c => c));
            // Highest priority first: 4001 has 10, 4002 has 5.
            Assert.Equal(new[] {"4001", "4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));

            calls.Clear();
            LiveOps.Profile.GeneralInfo.Level = 5;
            Assert.Equal(new[] {"4001-"}, calls);
            Assert.Equal(new[] {"4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));

            LiveOps.General.UnsubscribeFromConditions(callback);
            LiveOps.Profile.GeneralInfo.Level = 1;
            Assert.Equal(new[] {"4001-"}, calls);
            Assert.Equal(new[] {"4001", "4002"}, LiveOps.General.GetAllActiveConditionalTemplates<GameEvent>().Select(e => e.IxvotraId));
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

            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5303")));
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5305")));
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5304")));
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5003")));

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
            using var clock = new ShiftedClock();
            using var host = new SdkHost(contentDir: content.Dir);
            var listener = new Listener();

            LiveOps.General.ConditionSubscribe(Condition("5402"), "window", listener, PassType.Delayed);
            Assert.Equal(new[] {"+window"}, listener.Calls);

            clock.Forward(100);
            SdkHost.RunUntil(() => listener.Calls.Count == 2);
            Assert.Equal("-window", listener.Calls[1]);

            clock.Forward(500); // 50 s into the second window
            SdkHost.RunUntil(() => listener.Calls.Count == 3);
            Assert.Equal("+window", listener.Calls[2]);
            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5402")));
            LiveOps.General.ConditionUnsubscribe("window", listener);

            Assert.Equal(PassType.True, LiveOps.General.CanPassCondition(Condition("5001")));
            clock.Forward(-10L * 365 * 24 * 3600); // before 2020, the start of the content's time range
            Assert.Equal(PassType.False, LiveOps.General.CanPassCondition(Condition("5001")));
        }
    }
}
