/*
 * Tests of visual scripts run from content: each test writes a script document for id 8001, and
 * sometimes 8002, into a ContentCopy with the nested Script builder, starts an SdkHost on it and
 * watches profile fields, active offers and groups, the saved ScriptsState and the
 * ScriptWasCompleted event. Several tests quit the engine, wait until the profile files on disk
 * show the expected state and restart the host, to check that a saved script resumes from its
 * saved node states instead of running finished nodes again. Each test adds its completion handler
 * before the host starts and removes it in finally, so a failed assertion does not leave it
 * attached for later tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Elrolix.Data.SmartObjects;
using Elrolix.VisualScripting;
using Elrolix.VisualScripting.Nodes;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// Id that the profile read, write and wait nodes use to name the profile object; a Path
        /// such as GeneralInfo.Level then picks the field.
        /// </summary>
        private const string Profile = "SmartObjects.IxvotraProfile";

        /// <summary>
        /// Every active group with that id, as an array so a test can check there is exactly one.
        /// </summary>
        private static OfferGroupInfo[] Groups(string id) =>
            LiveOps.GameOffers.GetActiveOfferGroups().Where(g => g.GameOfferGroup.IxvotraId == id).ToArray();

        /// <summary>
        /// The same for offers, which catches a second activation after a resume.
        /// </summary>
        private static OfferInfo[] Offers(string id) =>
            LiveOps.GameOffers.GetActiveOffers().Where(o => o.GameOffer.IxvotraId == id).ToArray();

        /// <summary>
        /// A copy of the script states saved in the live profile, taken at call time.
        /// </summary>
        private static List<ScriptInstance> SavedScripts() => IxvotraProfileManager.Profile.ScriptsState.States.ToList();

        /// <summary>
        /// Saved state of one node of the only saved script; Single throws when no script or more
        /// than one is saved.
        /// </summary>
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

        /// <summary>
        /// The welcome script, blocked on the end of its group, is saved with the profile, survives
        /// a quit and restart with the same instance and completes by Exit once the group is
        /// deactivated; level 4 is set before the quit so that n9 takes Exit rather than Low.
        /// </summary>
        [Fact]
        public void TheWelcomeEventsScriptWaitsForItsGroupAcrossARestartAndThenCompletes()
        {
            using var content = new ContentCopy();
            // Replaces the content's document for script 8001 with the welcome script.
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), WelcomeScript());
            // Each completion as instance id, script id and exit name.
            var completed = new List<(string Instance, string Script, string Exit)>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add((i, s, e));
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost(contentDir: content.Dir);
                // n8 activates group 1101 as the last step before the wait, so an active group
                // means the script has reached its waiting point.
                SdkHost.RunUntil(() => Groups("1101").Length == 1);
                var saved = SavedScripts().Single();
                Assert.Equal("8001", saved.ScriptId);
                // Event 4002 refers to its script by instance id, which must match the saved
                // state.
                Assert.Equal(saved.InstanceId, LiveOps.GameEvents.GetActiveEvents().Single(e => e.GameEvent.IxvotraId == "4002").ScriptInstance);
                Assert.Single(Offers("1002"));
                // Counter 5 > 3 took the True branch, so offer 1002 was activated and the profile
                // write was made.
                Assert.Equal("welcomed", LiveOps.Profile.GeneralInfo.CustomId);
                // Finished nodes are saved as exited; the offer and group nodes as waiting (exit without clean-up).
                Assert.Equal(new[] {State.Exit, State.Exit, State.Exit, State.ExitWithoutCleanUp, State.ExitWithoutCleanUp},
                    new[] {"n1", "n5", "n7", "n6", "n8"}.Select(SavedNode));

                // The game moves on, then closes; the script's state goes to disk with the profile.
                LiveOps.Profile.GeneralInfo.CustomId = "changed";
                LiveOps.Profile.GeneralInfo.Level = 4;
                // Folder of the profile's smart-object files for this user, one file per profile
                // part.
                var folder = Storage.GetSmartObjectPath(Auth.GetUserId()) + "/IxvotraProfile/";
                EngineLoop.Quit();
                // Waits until both the game's change and the script state are on disk, so the
                // restart loads them.
                SdkHost.RunUntil(() => File.ReadAllText(folder + "GeneralInfo").Contains("changed")
                                       && File.ReadAllText(folder + "ScriptsState").Contains(saved.InstanceId));
                // Restarts on the same persistent data path, so the saved profile and scripts are
                // loaded back.
                host.Restart(Application.persistentDataPath);

                // Shows the error message if the restart failed.
                Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                // The resumed script keeps its instance id and does not start as a new instance.
                Assert.Equal(saved.InstanceId, SavedScripts().Single().InstanceId);
                // Ten frames give a resumed script time to rerun nodes before the checks below, if
                // it were going to.
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();
                // Resuming re-ran no finished node: no second offer or group, the profile value stays the game's.
                Assert.Single(Offers("1002"));
                Assert.Equal("changed", LiveOps.Profile.GeneralInfo.CustomId);
                Assert.Empty(completed);

                // Ending the group fires n8's Ended port into n9, and level 4 > 3 takes the True
                // link to the script's Exit.
                Assert.True(LiveOps.GameOffers.DeactivateOffer(Groups("1101").Single()));
                SdkHost.RunUntil(() => completed.Count > 0);

                Assert.Equal(new[] {(saved.InstanceId, "8001", "Exit")}, completed);
                // A completed script is removed from the saved states.
                Assert.Empty(SavedScripts());
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>
        /// Two auto-started waits (no linked enter): level above 3 writes "level" to the profile; tutorial step
        /// above 2 ends the script. Before the restart the script gains a third wait, level above 4, which
        /// activates offer 1002.
        /// </summary>
        [Fact]
        public void AWaitThatFiredIsNotResumedAndOneStillWaitingIsAfterARestart()
        {
            // Nothing is linked into the Enter of n2 or n4, so neither is reached from n1, and
            // n1's own Exit leads nowhere.
            var script = new Script()
                .Node("n1", NodeType.Log, new[] {"Exit"}, ("Value", "waiting"))
                .Node("n2", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 3)})
                .Node("n3", NodeType.SetProfileValue, new[] {"Exit"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.CustomId"), ("Value", "level")})
                .Node("n4", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.TutorialStep"), ("Value", 2)})
                .Link("s-Enter", "n1-Enter").Link("n2-Event", "n3-Enter").Link("n4-Event", "s-Exit");
            // Both documents of this test are written with the single exit Exit, the one that n4
            // leads to.
            using var content = new ContentCopy();
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), script.Json("Exit"));
            var completed = new List<string>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add(e);
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost(contentDir: content.Dir);
                // Waits until the saved state lists n4, so both waits are running before the level
                // changes.
                SdkHost.RunUntil(() => SavedScripts().Count == 1 && SavedScripts()[0].State.Nodes.ContainsKey("n4"));

                // Level 4 passes n2's threshold of 3; n2 fires Event into n3, which writes
                // "level".
                LiveOps.Profile.GeneralInfo.Level = 4;
                SdkHost.RunUntil(() => LiveOps.Profile.GeneralInfo.CustomId == "level");
                // A wait that fired is saved as Exit, one still waiting as ExitWithoutCleanUp.
                Assert.Equal(State.Exit, SavedNode("n2"));
                Assert.Equal(State.ExitWithoutCleanUp, SavedNode("n4"));

                // Changed by the game, so any rerun of n3 after the restart would show as "level"
                // again.
                LiveOps.Profile.GeneralInfo.CustomId = "game";
                var folder = Storage.GetSmartObjectPath(Auth.GetUserId()) + "/IxvotraProfile/";
                EngineLoop.Quit();
                SdkHost.RunUntil(() => File.ReadAllText(folder + "GeneralInfo").Contains("game"));
                // Extends the same builder; Json deep-clones its arrays, so the document already
                // written is unchanged and the next one holds n5 and n6 as well.
                script.Node("n5", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                        new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 4)})
                    .Node("n6", NodeType.ActivateOffer, new[] {"Exit", "Purchased", "Ended"}, new[] {("Id", (object) "1002"), ("Discount", 0)})
                    .Link("n5-Event", "n6-Enter");
                // Version 2 is declared in the versions list and its document is written as the
                // _v2 file, so after the restart the script contains the n5 wait too.
                var versions = System.IO.Path.Combine(content.Dir, "entities/g1/main/custom/VisualScripting/versions.json");
                // Replaces only this exact text for version 1 and v2 1.
                File.WriteAllText(versions, File.ReadAllText(versions).Replace("\"version\": 1, \"v2\": 1", "\"version\": 2, \"v2\": 2"));
                File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path.Replace("_v1", "_v2")), script.Json("Exit"));
                host.Restart(Application.persistentDataPath);
                // Ten frames give any resumed or newly started wait the chance to fire before the
                // check below.
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();

                // The level still passes, so a resumed (or newly auto-started) n2 would fire again.
                Assert.Equal("game", LiveOps.Profile.GeneralInfo.CustomId);
                // The new n5 waits, and fires once when the level passes.
                LiveOps.Profile.GeneralInfo.Level = 5;
                // Level 5 > 4 fires n5, which activates offer 1002; Single below shows it fired
                // only once.
                SdkHost.RunUntil(() => Offers("1002").Length > 0);
                Assert.Single(Offers("1002"));
                // n4 is still waiting, so the script has not completed.
                Assert.Empty(completed);
                // Step 3 > 2 fires n4's Event into the script's Exit.
                LiveOps.Profile.GeneralInfo.TutorialStep = 3;
                SdkHost.RunUntil(() => completed.Count > 0);
                Assert.Equal(new[] {"Exit"}, completed);
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>Called by the function node of the script below.</summary>
        public static NodeRunFunctionReturnType Repeat(int count, string item) =>
            new NodeRunFunctionReturnType(new Dictionary<string, object> {["result"] = string.Concat(Enumerable.Repeat(item, count))});

        /// <summary>
        /// One run: a ForEach over a list holding list ["x"] twice keeps its first item in an object variable and,
        /// after the loop, writes that list's size to the level; a function node is fed Item, Count for
        /// Repeat(count, item) and writes its "result" to the custom id through its Result port; a model node on the
        /// null traffic source with a parameter that has no output, one on the level whose parameter is no full path,
        /// and a switch whose value is empty lead to a write of the traffic campaign.
        /// </summary>
        [Fact]
        public void ObjectVariablesFunctionInputsAndOutputsNullModelFieldsAndAnEmptySwitchCarryTheGraphOn()
        {
            // Id form used by the model nodes for a profile field: the profile id and the field
            // path, each in angle brackets, joined by a bar.
            string Field(string path) => $"<{Profile}>|<GeneralInfo.{path}>";
            // Trace: n3 adds "x" to n2's list; n4 and n5 add that same list to n1's list twice; n6
            // walks n1's list and its body leads through n7 to n8, which stores the item in
            // v-item, and both items are the one ["x"] list, so its size is 1 either way; after
            // the loop n9 writes that size to the level. Then n12 runs Repeat, n13 writes its
            // result, and n14, n15 and n17 lead through n17's Exit to n16.
            var script = new Script()
                .Add("n1", NodeType.ListCreate, new[] {"Enter"}, new[] {"Exit"}, new (string, object)[0], new[] {"List"})
                .Add("n2", NodeType.ListCreate, new[] {"Enter"}, new[] {"Exit"}, new (string, object)[0], new[] {"List"})
                .Node("n3", NodeType.ListAddItem, new[] {"Exit"}, new[] {("List", (object) ""), ("Item", "x"), ("Index", -1)})
                .Node("n4", NodeType.ListAddItem, new[] {"Exit"}, new[] {("List", (object) ""), ("Item", ""), ("Index", -1)})
                .Node("n5", NodeType.ListAddItem, new[] {"Exit"}, new[] {("List", (object) ""), ("Item", ""), ("Index", -1)})
                .Add("n6", NodeType.ListForEach, new[] {"Enter"}, new[] {"Exit", "Body"}, new[] {("List", (object) "")}, new[] {"Item"})
                .Node("n7", NodeType.CallsCounter, new[] {"Exit"}, ("Count", 1))
                .Node("n8", NodeType.SetObjectVariable, new[] {"Exit"}, new[] {("INTERNAL_VARIABLE_ID", (object) "v-item"), ("Value", "")})
                .Node("n9", NodeType.SetProfileValue, new[] {"Exit"}, new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 0)})
                .Data("n10", NodeType.ListGetSize, "Count", ("List", ""))
                .Data("n11", NodeType.GetObjectVariable, "Value", ("INTERNAL_VARIABLE_ID", "v-item"))
                .Node("n12", NodeType.RunFunction, new[] {"Exit"},
                    new[] {("Path", (object) "Elrolix.Tests.ScriptTests.Repeat"), ("Item", "ab"), ("Count", 2)})
                .Node("n13", NodeType.SetProfileValue, new[] {"Exit"}, new[] {("Id", (object) Profile), ("Path", "GeneralInfo.CustomId"), ("Value", "")})
                .Node("n14", NodeType.GetModel, new[] {"Exit"}, new[] {("Id", (object) Field("TrafficSource")), ("Param_1", Field("Level"))})
                .Add("n15", NodeType.GetModel, new[] {"Enter"}, new[] {"Exit"}, new[] {("Id", (object) Field("Level")), ("Param_1", "Level")}, new[] {"Result", "Output_1"})
                .Node("n16", NodeType.SetProfileValue, new[] {"Exit"}, new[] {("Id", (object) Profile), ("Path", "GeneralInfo.TrafficCampaign"), ("Value", "reached")})
                .Node("n17", NodeType.ConditionSwitch, new[] {"Exit", "Exit_1"}, new[] {("Value", (object) null), ("Case_1", 1)})
                .Link("s-Enter", "n1-Enter").Link("n1-Exit", "n2-Enter").Link("n2-Exit", "n3-Enter").Link("n3-List", "n2-List")
                .Link("n3-Exit", "n4-Enter").Link("n4-List", "n1-List").Link("n4-Item", "n2-List")
                .Link("n4-Exit", "n5-Enter").Link("n5-List", "n1-List").Link("n5-Item", "n2-List")
                .Link("n5-Exit", "n6-Enter").Link("n6-List", "n1-List").Link("n6-Body", "n7-Enter")
                .Link("n7-Exit", "n8-Enter").Link("n8-Value", "n6-Item")
                .Link("n6-Exit", "n9-Enter").Link("n9-Value", "n10-Count").Link("n10-List", "n11-Value")
                .Link("n9-Exit", "n12-Enter").Link("n12-Exit", "n13-Enter").Link("n13-Value", "n12-Result")
                .Link("n13-Exit", "n14-Enter").Link("n14-Exit", "n15-Enter").Link("n15-Exit", "n17-Enter").Link("n17-Exit", "n16-Enter");
            using var content = new ContentCopy();
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), script.Json("Exit"));
            using var host = new SdkHost(contentDir: content.Dir);
            // Waits until n9, the first node after the loop, appears in the saved state; the
            // frames after it let the rest of the graph run.
            SdkHost.RunUntil(() => SavedScripts().Count == 1 && SavedScripts()[0].State.Nodes.ContainsKey("n9"));
            for (var i = 0; i < 10; i++)
                EngineLoop.RunFrame();

            // 1 is the size of the ["x"] list held in v-item.
            Assert.Equal(1, LiveOps.Profile.GeneralInfo.Level);
            // Repeat(2, "ab") returns "abab", which the Result port carries into n13.
            Assert.Equal("abab", LiveOps.Profile.GeneralInfo.CustomId);
            // n14 only reads the traffic source, which stays null.
            Assert.Null(LiveOps.Profile.GeneralInfo.TrafficSource);
            // Reaching n16 shows the graph went on past both model nodes and the switch with an
            // empty value.
            Assert.Equal("reached", LiveOps.Profile.GeneralInfo.TrafficCampaign);
        }

        /// <summary>
        /// Script 8001 runs script 8002 in a node and, in parallel, waits for the level to pass 4; it ends when the
        /// tutorial step passes 2. Script 8002 sets the level to 5 when it is stopped, so the level wait fires while
        /// the nodes are being stopped, once as the script ends and once as the scripts are reset.
        /// </summary>
        [Fact]
        public void ANodeThatExitsWhileTheScriptStopsItsNodesLeavesTheRestStopped()
        {
            // n1 sends control down both of its ports, so n2 runs script 8002 while n3 waits on
            // the level; n4 has no entry link and ends the script when the tutorial step passes 2.
            var outer = new Script()
                .Node("n1", NodeType.Parallel, new[] {"First", "Second"})
                .Node("n2", NodeType.Custom, new[] {"Exit"}, ("INTERNAL_SCRIPT_ID", "8002"))
                .Node("n3", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 4)})
                .Node("n4", NodeType.FieldNumberWaitGreater, new[] {"Exit", "Event"},
                    new[] {("Id", (object) Profile), ("Path", "GeneralInfo.TutorialStep"), ("Value", 2)})
                .Link("s-Enter", "n1-Enter").Link("n1-First", "n2-Enter").Link("n1-Second", "n3-Enter").Link("n4-Event", "s-Exit");
            // i1 fires Event when script 8002 is about to exit, and i2 then sets the level to 5,
            // above n3's threshold of 4.
            var inner = new Script("8002")
                .Node("i1", NodeType.OnScriptWillExit, new[] {"Exit", "Event"})
                .Node("i2", NodeType.SetProfileValue, new[] {"Exit"}, new[] {("Id", (object) Profile), ("Path", "GeneralInfo.Level"), ("Value", 5)})
                .Link("i1-Event", "i2-Enter");
            using var content = new ContentCopy();
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path), outer.Json("Exit"));
            // The 8002 document sits beside the 8001 one under the same name pattern.
            File.WriteAllText(System.IO.Path.Combine(content.Dir, Script.Path.Replace("8001", "8002")), inner.Json("Exit"));
            var versions = System.IO.Path.Combine(content.Dir, "entities/g1/main/custom/VisualScripting/versions.json");
            // Adds an entry for 8002 after the existing one in the versions list; this relies on
            // the exact text "v2": 1 } being in the file.
            File.WriteAllText(versions, File.ReadAllText(versions).Replace("\"v2\": 1 }", "\"v2\": 1 }, { \"id\": \"8002\", \"version\": 1, \"v2\": 1 }"));
            var completed = new List<string>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add(e);
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost(contentDir: content.Dir);
                // Waits until n3 is saved, so both parallel branches are running.
                SdkHost.RunUntil(() => SavedScripts().Count == 1 && SavedScripts()[0].State.Nodes.ContainsKey("n3"));

                // Step 3 ends 8001 through n4; stopping its nodes stops 8002, whose exit hook sets
                // level 5 while n3 is being stopped.
                LiveOps.Profile.GeneralInfo.TutorialStep = 3;
                SdkHost.RunUntil(() => completed.Count > 0);
                // Only one completion, by Exit: n3 firing during the stop did not add another.
                Assert.Equal(new[] {"Exit"}, completed);
                // This level was written by 8002's exit hook.
                Assert.Equal(5, LiveOps.Profile.GeneralInfo.Level);
                Assert.Empty(SavedScripts());

                // Both fields go back to 0, so the waits of the next run start unmet.
                LiveOps.Profile.GeneralInfo.TutorialStep = 0;
                LiveOps.Profile.GeneralInfo.Level = 0;
                // Starts 8001 again directly, with null arguments.
                LiveOps.General.GetScriptById("8001").Run(null, null);
                SdkHost.RunUntil(() => SavedScripts().Count == 1 && SavedScripts()[0].State.Nodes.ContainsKey("n3"));
                // This time ResetScripts stops the nodes, and 8002's hook again sets the level to
                // 5 during the stop.
                LiveOps.Profile.ResetScripts();
                Assert.Empty(SavedScripts());
                // Level 5 shows the hook ran during the reset, and still no saved state was left
                // behind.
                Assert.Equal(5, LiveOps.Profile.GeneralInfo.Level);
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>
        /// On the default content, ResetScripts drops the state of the running script, and the end
        /// of its group no longer completes it.
        /// </summary>
        [Fact]
        public void ResetScriptsStopsTheRunningScriptAndForgetsIt()
        {
            var completed = new List<string>();
            ExternalEvents.VisualScripting.ScriptWasCompletedDelegate onCompleted = (i, s, e) => completed.Add(i);
            ExternalEvents.VisualScripting.ScriptWasCompletedEvent += onCompleted;
            try
            {
                using var host = new SdkHost();
                // An active group 1101 means the default script is waiting on it.
                SdkHost.RunUntil(() => Groups("1101").Length == 1);
                Assert.Single(SavedScripts());

                LiveOps.Profile.ResetScripts();

                Assert.Empty(SavedScripts());
                // Its group wait was stopped too: the group's end no longer reaches the script.
                Assert.True(LiveOps.GameOffers.DeactivateOffer(Groups("1101").Single()));
                // Ten frames give a script that is still listening time to complete.
                for (var i = 0; i < 10; i++)
                    EngineLoop.RunFrame();
                // No completion, so the script was stopped and not left waiting.
                Assert.Empty(completed);
            }
            finally
            {
                ExternalEvents.VisualScripting.ScriptWasCompletedEvent -= onCompleted;
            }
        }

        /// <summary>Writes a VisualScripting.ScriptNode document (id 8001 unless given, format of protocol.md 5.4).</summary>
        private sealed class Script
        {
            /// <summary>
            /// Path within the content copy of the version 1 document of script 8001; the tests
            /// derive the 8002 and version 2 paths from it by text replace.
            /// </summary>
            public const string Path = "entities/g1/main/custom/VisualScripting/VisualScripting.ScriptNode/8001_v1.json";

            /// <summary>
            /// Nodes and links are collected by Add and Link; Json deep-clones them, so the builder
            /// can still be extended after a document has been written.
            /// </summary>
            private readonly string _id;
            private readonly JsonArray _nodes = new JsonArray();
            private readonly JsonArray _links = new JsonArray();

            /// <summary>
            /// Defaults to 8001, the id that Path uses.
            /// </summary>
            public Script(string id = "8001")
            {
                _id = id;
            }

            /// <summary>A flow node with one "Enter" port; port ids are "&lt;node&gt;-&lt;port name&gt;".</summary>
            public Script Node(string id, NodeType type, string[] exits, params (string Name, object Value)[] inputs)
            {
                // Every flow node gets a single output named Result; other outputs need Add.
                return Add(id, type, new[] {"Enter"}, exits, inputs, new[] {"Result"});
            }

            /// <summary>A data node: no enter or exit, one output.</summary>
            public Script Data(string id, NodeType type, string output, params (string Name, object Value)[] inputs)
            {
                // Empty enter and exit lists, so only its one output is linked to.
                return Add(id, type, new string[0], new string[0], inputs, new[] {output});
            }

            /// <summary>"from" is fed by (or flows into) "to"; script ports are "s-&lt;name&gt;".</summary>
            public Script Link(string from, string to)
            {
                // "input" holds the from side and "output" the to side; for data the consumer
                // comes first, as in n5-Value to n4-Result.
                _links.Add(new JsonObject {["input"] = from, ["output"] = to});
                return this;
            }

            /// <summary>
            /// Builds the script document: the script's own ports under owner s, no inputs or
            /// outputs, the variables v-counter and v-item used by the tests, and copies of the
            /// nodes and links; the exits given become the script's exits, whose names the
            /// completion event reports.
            /// </summary>
            public string Json(params string[] exits)
            {
                return new JsonObject
                {
                    ["id"] = _id, ["name"] = _id,
                    ["enter"] = Ports("s", new[] {"Enter"}), ["exit"] = Ports("s", exits),
                    ["input"] = new JsonArray(), ["output"] = new JsonArray(),
                    ["variables"] = new JsonArray {new JsonObject {["id"] = "v-counter", ["name"] = "counter", ["defaultValue"] = "0"},
                        new JsonObject {["id"] = "v-item", ["name"] = "item", ["defaultValue"] = ""}},
                    ["nodes"] = _nodes.DeepClone(), ["links"] = _links.DeepClone(),
                }.ToJsonString();
            }

            /// <summary>
            /// Appends one node; every port id is the node id, a dash and the port name, which is
            /// the form Link refers to.
            /// </summary>
            public Script Add(string id, NodeType type, string[] enters, string[] exits, (string Name, object Value)[] inputs, string[] outputs)
            {
                // Each value is serialized as object, so System.Text.Json writes its runtime type,
                // and parsed back into a JsonNode; strings, numbers and booleans become JSON
                // values, and null becomes a JSON null.
                var input = new JsonArray();
                foreach (var (name, value) in inputs)
                    input.Add(new JsonObject {["id"] = id + "-" + name, ["name"] = name, ["value"] = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(value))});
                // name is the enum member's name and type its integer value.
                _nodes.Add(new JsonObject
                {
                    ["id"] = id, ["name"] = type.ToString(), ["type"] = (int) type, ["meta"] = "",
                    ["enter"] = Ports(id, enters), ["exit"] = Ports(id, exits), ["input"] = input, ["output"] = Ports(id, outputs),
                });
                return this;
            }

            /// <summary>
            /// One object per name, with id owner-name; an empty names array gives an empty array.
            /// </summary>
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
