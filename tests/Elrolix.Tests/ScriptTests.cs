using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Elrolix.Data.SmartObjects;
using Elrolix.VisualScripting;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class ScriptTests
    {
        private const string Profile = "SmartObjects.IxvotraProfile";

        private static OfferGroupInfo[] Groups(string id) =>
            LiveOps.GameOffers.GetActiveOfferGroups().Where(g => g.GameOfferGroup.IxvotraId == id).ToArray();

        private static OfferInfo[] Offers(string id) =>
            LiveOps.GameOffers.GetActiveOffers().Where(o => o.GameOffer.IxvotraId == id).ToArray();

        private static List<ScriptInstance> SavedScripts() => IxvotraProfileManager.Profile.ScriptsState.States.ToList();

        private static State SavedNode(string nodeId) => SavedScripts().Single().State.Nodes[nodeId].State;

        /// <summary>
        /// Content 8001 plus a profile write and a branch on a profile read: the welcome event's script logs, sets its counter to 5, takes
        /// the "counter > 3" branch, activates offer 1002, writes "welcomed" to the profile, activates group 1101 and
        /// waits for the group to end; then it leaves by "Exit" when the profile's level is above 3, else by "Low".
        /// </summary>
        private static string WelcomeScript() => new Script()
            .Node("n1", NodeType.Log, new[] {"Exit"}, ("Value", "welcome event started"))
            .Node("n2", NodeType.SetNumberVariable, new[] {"Exit"}, new[] {("INTERNAL_VARIABLE_ID", (object) "v-counter"), ("Value", 5)})
            .Data("n3", NodeType.GetNumberVariable, "Value", ("INTERNAL_VARIABLE_ID", "v-counter"))
            .Data("n4", NodeType.NumberCompareGreater, "Result", ("A", 0), ("B", 3))
            .Node("n5", NodeType.ConditionIf, new[] {"True", "False"}, ("Value", false))
            .Node("n6", NodeType.ActivateOffer, new[] {"Exit", "Purchased", "Ended"}, new[] {("Id", (object) "1002"), ("Discount", 0)})
            .Node("n7", NodeType.SetProfileValue, new[] {"Exit"}, new[] {("Id", (object) Profile), ("Path", "GeneralInfo.CustomId"), ("Value", "welcomed")})
            .Node("n8", NodeType.ActivateOfferGroup, new[] {"Exit", "Purchased", "Ended"}, ("Id", "1101"))
            .Node("n9", NodeType.ConditionIf, new[] {"True", "False"}, ("Value", false))
            .Data("n10", NodeType.NumberCompareGreater, "Result", ("A", 0), ("B", 3))
            .Data("n11", NodeType.GetProfileValue, "Result", ("Id", Profile), ("Path", "GeneralInfo.Level"))
            .Node("n12", NodeType.Log, new[] {"Exit"}, ("Value", "counter not above 3, no offer"))
            .Link("s-Enter", "n1-Enter").Link("n1-Exit", "n2-Enter").Link("n2-Exit", "n5-Enter")
            .Link("n5-Value", "n4-Result").Link("n4-A", "n3-Value")
            .Link("n5-True", "n6-Enter").Link("n5-False", "n12-Enter").Link("n12-Exit", "s-Exit")
            .Link("n6-Exit", "n7-Enter").Link("n7-Exit", "n8-Enter").Link("n8-Ended", "n9-Enter")
            .Link("n9-Value", "n10-Result").Link("n10-A", "n11-Result")
            .Link("n9-True", "s-Exit").Link("n9-False", "s-Low")
            .Json("Exit", "Low");

        [Fact]
        public void TheWelcomeEventsScriptWaitsForItsGroupAcrossARestartAndThenCompletes()
        {
            using var content = new ContentCopy();
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), WelcomeScript());
            var completed = new List<(string Instance, string Script, string Exit)>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add((i, s, e));
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost(contentDir: content.Dir);
                SdkHost.RunUntil(() => Groups("1101").Length == 1);
                var saved = SavedScripts().Single();
                Assert.Equal("8001", saved.ScriptId);
                Assert.Equal(saved.InstanceId, LiveOps.GameEvents.GetActiveEvents().Single(e => e.GameEvent.IxvotraId == "4002").ScriptInstance);
                Assert.Single(Offers("1002"));
                Assert.Equal("welcomed", LiveOps.Profile.GeneralInfo.CustomId);
                // Finished nodes are saved as exited; the offer and group nodes as waiting (exit without clean-up).
                Assert.Equal(new[] {State.Exit, State.Exit, State.Exit, State.ExitWithoutCleanUp, State.ExitWithoutCleanUp},
                    new[] {"n1", "n5", "n7", "n6", "n8"}.Select(SavedNode));

                // The game moves on, then closes; the script's state goes to disk with the profile.
                LiveOps.Profile.GeneralInfo.CustomId = "changed";
                LiveOps.Profile.GeneralInfo.Level = 4;
                var folder = Storage.GetSmartObjectPath(Auth.GetUserId()) + "/IxvotraProfile/";
                EngineLoop.Quit();
                SdkHost.RunUntil(() => File.ReadAllText(folder + "GeneralInfo").Contains("changed")
                                       && File.ReadAllText(folder + "ScriptsState").Contains(saved.InstanceId));
                host.Restart(Application.persistentDataPath);

                Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                Assert.Equal(saved.InstanceId, SavedScripts().Single().InstanceId);
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();
                // Resuming re-ran no finished node: no second offer or group, the profile value stays the game's.
                Assert.Single(Offers("1002"));
                Assert.Equal("changed", LiveOps.Profile.GeneralInfo.CustomId);
                Assert.Empty(completed);

                Assert.True(LiveOps.GameOffers.DeactivateOffer(Groups("1101").Single()));
                SdkHost.RunUntil(() => completed.Count > 0);

                Assert.Equal(new[] {(saved.InstanceId, "8001", "Exit")}, completed);
                Assert.Empty(SavedScripts());
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>
        /// Two auto-started waits (no linked enter): level above 3 writes "level" to the profile; tutorial step
        /// above 2 ends the script.
        /// </summary>
        [Fact]
        public void AWaitThatFiredIsNotResumedAndOneStillWaitingIsAfterARestart()
        {
            var script = new Script()
                .Node("n1", NodeType.Log, new[] {"Exit"}, ("Value", "waiting"))
                .Node("n2", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 3)})
                .Node("n3", NodeType.SetProfileValue, new[] {"Exit"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.CustomId"), ("Value", "level")})
                .Node("n4", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.TutorialStep"), ("Value", 2)})
                .Link("s-Enter", "n1-Enter").Link("n2-Event", "n3-Enter").Link("n4-Event", "s-Exit")
                .Json("Exit");
            using var content = new ContentCopy();
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), script);
            var completed = new List<string>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add(e);
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost(contentDir: content.Dir);
                SdkHost.RunUntil(() => SavedScripts().Count == 1 && SavedScripts()[0].State.Nodes.ContainsKey("n4"));

                LiveOps.Profile.GeneralInfo.Level = 4;
                SdkHost.RunUntil(() => LiveOps.Profile.GeneralInfo.CustomId == "level");
                Assert.Equal(State.Exit, SavedNode("n2"));
                Assert.Equal(State.ExitWithoutCleanUp, SavedNode("n4"));

                LiveOps.Profile.GeneralInfo.CustomId = "game";
                var folder = Storage.GetSmartObjectPath(Auth.GetUserId()) + "/IxvotraProfile/";
                EngineLoop.Quit();
                SdkHost.RunUntil(() => File.ReadAllText(folder + "GeneralInfo").Contains("game"));
                host.Restart(Application.persistentDataPath);
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();

                // The level still passes, so a resumed (or newly auto-started) n2 would fire again.
                Assert.Equal("game", LiveOps.Profile.GeneralInfo.CustomId);
                Assert.Empty(completed);
                LiveOps.Profile.GeneralInfo.TutorialStep = 3;
                SdkHost.RunUntil(() => completed.Count > 0);
                Assert.Equal(new[] {"Exit"}, completed);
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        [Fact]
        public void ResetScriptsStopsTheRunningScriptAndForgetsIt()
        {
            var completed = new List<string>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add(i);
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost();
                SdkHost.RunUntil(() => Groups("1101").Length == 1);
                Assert.Single(SavedScripts());

                LiveOps.Profile.ResetScripts();

                Assert.Empty(SavedScripts());
                // Its group wait was stopped too: the group's end no longer reaches the script.
                Assert.True(LiveOps.GameOffers.DeactivateOffer(Groups("1101").Single()));
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();
                Assert.Empty(completed);
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>Writes a VisualScripting.ScriptNode document (id 8001, format of protocol.md 5.4).</summary>
        private sealed class Script
        {
            public const string Path = "entities/g1/main/custom/VisualScripting/VisualScripting.ScriptNode/8001_v1.json";

            private readonly JsonArray _nodes = new JsonArray();
            private readonly JsonArray _links = new JsonArray();

            /// <summary>A flow node with one "Enter" port; port ids are "&lt;node&gt;-&lt;port name&gt;".</summary>
            public Script Node(string id, NodeType type, string[] exits, params (string Name, object Value)[] inputs)
            {
                return Add(id, type, new[] {"Enter"}, exits, inputs, new[] {"Result"});
            }

            /// <summary>A data node: no enter or exit, one output.</summary>
            public Script Data(string id, NodeType type, string output, params (string Name, object Value)[] inputs)
            {
                return Add(id, type, new string[0], new string[0], inputs, new[] {output});
            }

            /// <summary>"from" is fed by (or flows into) "to"; script ports are "s-&lt;name&gt;".</summary>
            public Script Link(string from, string to)
            {
                _links.Add(new JsonObject {["input"] = from, ["output"] = to});
                return this;
            }

            public string Json(params string[] exits)
            {
                return new JsonObject
                {
                    ["id"] = "8001", ["name"] = "8001",
                    ["enter"] = Ports("s", new[] {"Enter"}), ["exit"] = Ports("s", exits),
                    ["input"] = new JsonArray(), ["output"] = new JsonArray(),
                    ["variables"] = new JsonArray {new JsonObject {["id"] = "v-counter", ["name"] = "counter", ["defaultValue"] = "0"}},
                    ["nodes"] = _nodes, ["links"] = _links,
                }.ToJsonString();
            }

            private Script Add(string id, NodeType type, string[] enters, string[] exits, (string Name, object Value)[] inputs, string[] outputs)
            {
                var input = new JsonArray();
                foreach (var (name, value) in inputs)
                    input.Add(new JsonObject {["id"] = id + "-" + name, ["name"] = name, ["value"] = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(value))});
                _nodes.Add(new JsonObject
                {
                    ["id"] = id, ["name"] = type.ToString(), ["type"] = (int) type, ["meta"] = "",
                    ["enter"] = Ports(id, enters), ["exit"] = Ports(id, exits), ["input"] = input, ["output"] = Ports(id, outputs),
                });
                return this;
            }

            private static JsonArray Ports(string owner, string[] names)
            {
                var ports = new JsonArray();
                foreach (var name in names)
                    ports.Add(new JsonObject {["id"] = owner + "-" + name, ["name"] = name});
                return ports;
            }
        }
    }
}
