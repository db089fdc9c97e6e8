using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Elrolix.Analytics;
using Elrolix.API;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class AnalyticsTests
    {
        /// <summary>The batches the server got for the signed-in user.</summary>
        private static JsonObject[] Batches(SdkHost host) =>
            host.Server.AnalyticsBatches.Where(b => (string) b["user_id"] == Auth.GetUserId()).ToArray();

        private static IEnumerable<JsonNode> Events(SdkHost host) =>
            Batches(host).SelectMany(b => b["events"].AsArray());

        /// <summary>
        /// An earlier test may have torn the engine down while an analytics batch of its user (the
        /// same id, "1", on every fresh server) was on its way, which a running game never does; that
        /// queue would wait for the answer for good. Each such batch is settled as a failed send,
        /// which puts it back at the front of its queue.
        /// </summary>
        private static void SettleBatchesCutOffByEarlierTests()
        {
            var queues = (IList) typeof(EventsManager).GetField("_importantInfos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var queue in queues)
                queue.GetType().GetMethod("ResponseReceived").Invoke(queue, new object[] {new ApiError(500, "cut off"), null});
        }

        /// <summary>
        /// Moves the clock past the analytics timer's 10 s until the next batch arrives; a tick that
        /// comes while the last batch is still unanswered sends nothing.
        /// </summary>
        private static void AwaitNextBatchFromTheTimer(SdkHost host, ShiftedClock clock)
        {
            var expected = Batches(host).Length + 1;
            SdkHost.RunUntil(() =>
            {
                clock.Forward(10);
                var watch = Stopwatch.StartNew();
                while (Batches(host).Length < expected && watch.ElapsedMilliseconds < 300)
                    EngineLoop.RunFrame();
                return Batches(host).Length == expected;
            });
        }

        [Fact]
        public void TheSessionStartAndAGameEventReachTheServerWhenTheGameIsPaused()
        {
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            SettleBatchesCutOffByEarlierTests();

            LiveOps.Analytics.SendEvent("level_up", new Dictionary<string, object> {{"level", 3}});
            EngineLoop.Pause(true);
            // The pause sends at once; should earlier events fill that batch, the timer sends the rest.
            bool Arrived() => Events(host).SkipWhile(e => (string) e["name"] != "level_up")
                .Any(e => (string) e["name"] == "Global.SessionFinish");
            SdkHost.RunUntil(() => Batches(host).Length > 0);
            while (!Arrived())
                AwaitNextBatchFromTheTimer(host, clock);

            var events = Events(host).ToList();
            // A queue opened for the signed-in user starts with a session start of its own, with no parameters.
            var sessionStart = events.Last(e => (string) e["name"] == "Global.SessionStart" && e["params"] != null);
            Assert.Equal("en", (string) sessionStart["params"]["Local"]);
            var levelUp = events.Single(e => (string) e["name"] == "level_up");
            Assert.Equal(3, (int) levelUp["params"]["level"]);
            Assert.True(events.IndexOf(sessionStart) < events.IndexOf(levelUp));
            Assert.Contains(events, e => (string) e["name"] == "SO.EventStart" && (int) e["params"]["Id"] == 4001);
            var batch = Batches(host).Last();
            Assert.Equal("g1", (string) batch["game_id"]);
            Assert.Equal("pk", (string) batch["public_key"]);
            Assert.Equal((int) Constants.Platform.AndroidGooglePlay, (int) batch["platform"]);
        }

        [Fact]
        public void EventsGoOutAtMost100ABatchOneBatchAtATimeAndTheNewestPast200AreDroppedAndCounted()
        {
            using var clock = new ShiftedClock();
            using var host = new SdkHost();
            SettleBatchesCutOffByEarlierTests();
            // Let the start's own events (offers, the event script) be queued first.
            SdkHost.RunUntil(() => LiveOps.GameOffers.GetActiveOfferGroups().Length > 0);
            for (var i = 0; i < 20; i++)
                EngineLoop.RunFrame();
            for (var i = 0; i < 350; i++)
                LiveOps.Analytics.SendEvent("e" + i);

            // The pause sends the first batch; the analytics timer sends the others.
            EngineLoop.Pause(true);
            SdkHost.RunUntil(() => Batches(host).Length == 1);
            AwaitNextBatchFromTheTimer(host, clock);
            AwaitNextBatchFromTheTimer(host, clock);
            clock.Forward(10);
            for (var i = 0; i < 30; i++)
                EngineLoop.RunFrame();

            var batches = Batches(host);
            Assert.Equal(3, batches.Length);
            Assert.All(batches, b => Assert.Equal(100, b["events"].AsArray().Count));
            var received = Events(host).Select(e => (string) e["name"]).Where(n => n.StartsWith("e")).ToList();
            // Oldest first and in order; once the first batch was answered the queue kept its
            // oldest 200, so the newest events (the session finish among them) were dropped and
            // counted in the next batch.
            Assert.Equal(Enumerable.Range(0, received.Count).Select(i => "e" + i), received);
            Assert.True(received.Count < 350);
            Assert.Equal(350 - received.Count + 1, (int) batches[1]["undelivered_events_count"]);
            Assert.Equal(0, (int) batches[2]["undelivered_events_count"]);
        }
    }
}
