/*
 * Tests how the SDK gets, stores and serves its content, running a full SdkHost against a
 * StandInServer over a content folder. Helpers copy the default content into temp folders so a
 * test can edit versions.json or dictionary files. Another helper builds a bundled Resources
 * folder for the offline and pre-init paths, and another makes the SDK's pending timers end so
 * periodic checks run at once. Tests set the static Callbacks.OnNetworkDownloadStarted,
 * Resources.Folder, Application.version and the localization manager. Each test restores them in a
 * finally block, because these statics outlive the host and would carry into later tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Elrolix.Data.SmartObjects;
using Elrolix.Dictionaries;
using Elrolix.Models.SmartObjects;
using Elrolix.Stubs;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Reads a file of the default content as text, so a test can compare what the SDK stores
        /// or serves with exactly what the server sends.
        /// </summary>
        private static string ServerFile(string relativePath) =>
            File.ReadAllText(Path.Combine(StandInServer.DefaultContentDir, relativePath));

        private static string CopyContent()
        {
            // A fresh temp folder per call, so edits in one test never reach the shared default
            // content or another test.
            var dir = Directory.CreateTempSubdirectory("elrolix-content-").FullName;
            CopyFolder(StandInServer.DefaultContentDir, dir);
            return dir;
        }

        private static void CopyFolder(string from, string to)
        {
            // Walks every file in every subfolder and recreates its relative path under the
            // target; the true argument of File.Copy replaces a file of the same name already
            // there.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                // The target's folder is created first, since File.Copy does not create missing
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>The files the offline and pre-init paths read from the bundled Resources (protocol.md 3.3).</summary>
        private static string BundleResources()
        {
            var resources = Directory.CreateTempSubdirectory("elrolix-resources-").FullName;
            var main = Path.Combine(StandInServer.DefaultContentDir, "entities/g1/main");
            File.Copy(Path.Combine(main, "versions.json"), Path.Combine(resources, "g1_versions.json"));
            // Each dictionary is taken as versions.json lists it: the file
            // "{name}_v{version}.json" is copied as "g1_{name}.json", so SmartObjects.Item at
            // version 1 comes from SmartObjects.Item_v1.json.
            foreach (var dictionary in JsonNode.Parse(File.ReadAllText(Path.Combine(main, "versions.json")))["dictionaries"].AsArray())
                File.Copy(Path.Combine(main, $"{dictionary["name"]}_v{dictionary["version"]}.json"),
                    Path.Combine(resources, $"g1_{dictionary["name"]}.json"));
            // Only English and Russian are bundled, which is why the offline test expects exactly
            // two languages.
            foreach (var code in new[] {"en", "ru"})
                File.Copy(Path.Combine(StandInServer.DefaultContentDir, $"localization/g1/main/{code}_v1.json"),
                    Path.Combine(resources, $"g1_Localization-{code}.json"));
            // An empty defaults list is written so the bundle holds this cache file too.
            File.WriteAllText(Path.Combine(resources, "g1_Cache-so_defaults.json"), "{\"version\":1,\"defaults\":[]}");
            return resources;
        }

        /// <summary>
        /// Lets every pending wait of the SDK's timers (Tasks, on the engine's coroutines) end on the next
        /// frame, as if their time had passed.
        /// </summary>
        internal static void ExpireSdkTimers()
        {
            // The fields read below are not public, so the lookups take every binding kind.
            const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            // EngineLoop.Coroutines is a static field, hence the null target.
            var coroutines = (IList) typeof(EngineLoop).GetField("Coroutines", any).GetValue(null);
            var owner = typeof(Coroutine).GetField("owner", any);
            var resumeAt = typeof(Coroutine).GetField("_resumeAt", any);
            // Only coroutines whose owner is Tasks.Host are changed, so any other coroutine on the
            // loop keeps its own resume time; the list is copied to an array before the loop.
            foreach (var coroutine in coroutines.Cast<object>().ToArray())
                if (owner.GetValue(coroutine) == Tasks.Host)
                    resumeAt.SetValue(coroutine, 0f);
        }

        /// <summary>
        /// Rewrites one dictionary entry of versions.json; Single throws unless exactly one entry
        /// has the name. The update test shows the split: version 2 with v2 1 is downloaded without
        /// telling the game, and v2 2 is reported.
        /// </summary>
        internal static void SetDictionaryVersion(string contentDir, string name, int version, int v2)
        {
            var file = Path.Combine(contentDir, "entities/g1/main/versions.json");
            var versions = JsonNode.Parse(File.ReadAllText(file));
            var dictionary = versions["dictionaries"].AsArray().Single(d => (string) d["name"] == name);
            dictionary["version"] = version;
            dictionary["v2"] = v2;
            File.WriteAllText(file, versions.ToJsonString());
        }

        [Fact]
        public void InitKeepsTheServersContentAndANextInitDownloadsOnlyWhatChanged()
        {
            // Both hosts share this data folder, so the second starts on what the first saved.
            var dataDir = Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            using (var first = new SdkHost(dataDir: dataDir))
            {
                Assert.True(first.Ready.Success, first.Ready.Error?.Message);
                // Saved content drops the version suffix: the server's SmartObjects.Item_v1.json
                // is kept as g1_SmartObjects.Item, Russian as g1_Localization/ru, and script 8001
                // as its own file under g1_VisualScripting.
                var models = Path.Combine(dataDir, "Elrolix/Models");
                Assert.Equal(ServerFile("entities/g1/main/SmartObjects.Item_v1.json"),
                    File.ReadAllText(Path.Combine(models, "g1_SmartObjects.Item")));
                Assert.Equal(ServerFile("localization/g1/main/ru_v1.json"),
                    File.ReadAllText(Path.Combine(models, "g1_Localization/ru")));
                Assert.True(File.Exists(Path.Combine(models, "g1_VisualScripting/VisualScripting.ScriptNode/8001")));
            }

            var downloads = new List<string>();
            // Set only after the first host is disposed, so the list holds just the second start's
            // downloads.
            Callbacks.OnNetworkDownloadStarted = info => downloads.Add(info.RelativePath);
            try
            {
                using var second = new SdkHost(dataDir: dataDir);

                Assert.True(second.Ready.Success, second.Ready.Error?.Message);
                // Settings and versions.json are asked for again, but no versioned file is,
                // because every version on disk matches the listing; item 2003 still resolves from
                // the saved copy.
                Assert.Contains("settings/g1/settings.json", downloads);
                Assert.Contains("entities/g1/main/versions.json", downloads);
                Assert.DoesNotContain(downloads, path => path.EndsWith("_v1.json"));
                Assert.NotNull(DataManager.GetModelByIxvotraId<Item>("2003"));
            }
            finally
            {
                // Cleared because the callback is static and would keep adding to this test's list
                // during later tests.
                Callbacks.OnNetworkDownloadStarted = null;
            }
        }

        [Fact]
        public void OfflineModeRunsOnTheBundledResourcesWithoutTheCdn()
        {
            // Resources.Folder is static, so the old value is kept and put back in finally.
            var previous = Resources.Folder;
            Resources.Folder = BundleResources();
            var cdnRequests = 0;
            // Counts only downloads flagged as CDN requests; with the server down and OfflineMode
            // set, the host must still become ready with none of them.
            Callbacks.OnNetworkDownloadStarted = info => cdnRequests += info.IsCDNRequest ? 1 : 0;
            try
            {
                using var host = new SdkHost(cfg => cfg.OfflineMode = true, serverUp: false);

                Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                Assert.Equal(0, cdnRequests);
                // The raw dictionary served is the bundled file itself, and the language count and
                // the English "Sword" text also come from the bundle.
                Assert.Equal(File.ReadAllText(Path.Combine(Resources.Folder, "g1_SmartObjects.GameOffer.json")),
                    Storage.GetRawDictionary("SmartObjects.GameOffer"));
                Assert.Equal(2, DataManager.Core.Languages.Count);
                Assert.Equal("Sword", Localization.Manager.Get("item.sword"));
            }
            finally
            {
                Callbacks.OnNetworkDownloadStarted = null;
                Resources.Folder = previous;
            }
        }

        [Fact]
        public void PreInitServesTheBundledDataAndTheLocalProfileBeforeTheServerIsAsked()
        {
            var previous = Resources.Folder;
            Resources.Folder = BundleResources();
            var cdnRequests = 0;
            Callbacks.OnNetworkDownloadStarted = info => cdnRequests += info.IsCDNRequest ? 1 : 0;
            var steps = new List<string>();
            try
            {
                using var host = new SdkHost(cfg =>
                {
                    cfg.PreInit = PreInitType.LoadStaticDataAndLocalProfile;
                    // Each progress step records whether a CDN request has begun yet, whether item
                    // 2001 resolves and whether a profile exists. The expected list therefore pins
                    // the order: bundled data without the CDN, then the local profile, then the
                    // server's dictionaries.
                    cfg.OnInitProgress = p => steps.Add(
                        $"{p.Status} cdn:{cdnRequests > 0} item:{DataManager.GetModelByIxvotraId<Item>("2001") != null} profile:{IxvotraProfileManager.Profile != null}");
                });

                Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                Assert.Equal(new[]
                {
                    "PreInitFromResourcesOrCache cdn:False item:True profile:False",
                    "PreInitLocalProfile cdn:False item:True profile:True",
                    "DictionariesReady cdn:True item:True profile:True",
                    "Finished cdn:True item:True profile:True",
                }, steps);
            }
            finally
            {
                Callbacks.OnNetworkDownloadStarted = null;
                Resources.Folder = previous;
            }
        }

        [Fact]
        public void ThePeriodicUpdateReloadsTheGameOnlyWhenTheContentVersionV2Changed()
        {
            var content = CopyContent();
            LoaderResponseData update = null;
            using var host = new SdkHost(cfg =>
            {
                // ExpireSdkTimers below ends the wait of the periodic check, so each check runs on
                // the next frames instead of after this period.
                cfg.UpdatePeriod = 10;
                cfg.OnContentUpdateCallback = data => update = data;
            }, contentDir: content);
            Assert.Equal(1, DataManager.GetModelByIxvotraId<Item>("2003").MaxStack);

            // A new file version whose v2 is unchanged is downloaded, but the game is not told.
            var items = Path.Combine(content, "entities/g1/main/SmartObjects.Item_v2.json");
            // Replace needs the exact text "\"maxStack\": 1" in the source; without a match the v2
            // file would equal v1 and the stack of 5 asserted at the end would not appear.
            File.WriteAllText(items, File.ReadAllText(Path.Combine(content, "entities/g1/main/SmartObjects.Item_v1.json"))
                .Replace("\"maxStack\": 1", "\"maxStack\": 5"));
            SetDictionaryVersion(content, "SmartObjects.Item", 2, 1);
            ExpireSdkTimers();
            // Waiting first for an update to start and then for it to end makes sure a whole check
            // ran; waiting only for !IsUpdatingContent could pass at once, before the check began.
            SdkHost.RunUntil(() => Storage.IsUpdatingContent);
            SdkHost.RunUntil(() => !Storage.IsUpdatingContent);
            Assert.Null(update);
            Assert.Equal(1, DataManager.GetModelByIxvotraId<Item>("2003").MaxStack);

            // Raising v2 makes the next check report it and reload the models.
            SetDictionaryVersion(content, "SmartObjects.Item", 2, 2);
            ExpireSdkTimers();
            // This time the test waits for the callback itself, since the raised v2 is what makes
            // the SDK call it.
            SdkHost.RunUntil(() => update != null);

            Assert.True(update.Success, update.Error?.Message);
            Assert.Equal(new[] {"SmartObjects.Item"}, update.AffectedDictionaries);
            Assert.Equal(5, DataManager.GetModelByIxvotraId<Item>("2003").MaxStack);
            // After the reload both the raw dictionary and item 2003's stack of 5 come from the v2
            // file.
            Assert.Equal(File.ReadAllText(items), Storage.GetRawDictionary("SmartObjects.Item"));
        }

        [Fact]
        public void RawReadsServeTheLoadedContent()
        {
            using var host = new SdkHost();

            Assert.Equal(ServerFile("entities/g1/main/LiveOps.DailyBonus_v1.json"), Storage.GetRawDictionary("LiveOps.DailyBonus"));
            // An unknown template name is answered with null.
            Assert.Null(Storage.GetRawDictionary("No.Such.Template"));
            Assert.Equal(ServerFile("entities/g1/main/custom/VisualScripting/VisualScripting.ScriptNode/8001_v1.json"),
                Storage.GetScriptById("8001"));
            var view = ServerFile("entities/g1/main/custom/SmartObjects/SmartObjects.RootEntity/9001_v1.json");
            Assert.Equal(view, Storage.GetRootEntityById("9001"));
            // Root entity 9001 is found both by its id and by the name "9001".
            Assert.Equal(view, Storage.GetRootEntityByName("9001"));
            // The main content has no scripts, and its languages are as new as the server's.
            Assert.Empty(new DataLoader("entities/g1/{0}/", "", "g1", false).GetAllScripts());
            var versions = JsonConvert.DeserializeObject<VersionFile>(ServerFile("entities/g1/main/versions.json"));
            Assert.True(versions.HasNewerOrEqualLocalization("en", 0, versions));
            Assert.Equal("main", Storage.GetActualBranch());
            Assert.Equal(1, Storage.GetDeployVersion());
            // The ids are sorted before comparing, so the test does not depend on the order the
            // SDK keeps products in.
            Assert.Equal(new[] {"offer_starter", "pack_small"},
                Storage.GetCachedProducts().Select(p => p.ProductId).OrderBy(id => id));

            Assert.Equal(ServerFile("localization/g1/main/ru_v1.json"), Storage.GetLocalization("ru"));
            Assert.Equal("en", Localization.Manager.ActiveLocaleCode);
            Assert.Equal("Coins", Localization.Manager.Get("item.coins"));
            // A key with no text is answered with the key itself.
            Assert.Equal("no.such.key", Localization.Manager.Get("no.such.key"));
            try
            {
                Localization.Manager.ChangeLocalization("ru");
                Assert.Equal("ru", Localization.Manager.ActiveLocaleCode);
                // The expected Russian text is read from the server's file, under "objects", by
                // the same key.
                Assert.Equal((string) JsonNode.Parse(ServerFile("localization/g1/main/ru_v1.json"))["objects"]["item.coins"],
                    Localization.Manager.Get("item.coins"));

                // A language the content does not list falls back to English.
                Localization.Manager.ChangeLocalization("de");
                Assert.Equal("en", Localization.Manager.ActiveLocaleCode);
                Assert.Equal("Coins", Localization.Manager.Get("item.coins"));
            }
            finally
            {
                // The localization manager is static, so English is set back for the tests that
                // follow.
                Localization.Manager.ChangeLocalization("en");
            }
        }

        [Fact]
        public void CachedProductsAreTheNeutralOnesWithTheConfiguredPlatformsReplacingThem()
        {
            var content = CopyContent();
            // Four products: pack_small twice, with platforms 1 and 7, one with only platform 8
            // and one with no platform. The test expects a single cached product, pack_small at
            // 1.49, so the platform 7 entry takes the place of the platform 1 one and the other
            // two are left out.
            File.WriteAllText(Path.Combine(content, "products/g1/products_v1.json"), @"{ ""products"": [
  { ""base_id"": ""pack_small"", ""item_id"": ""neutral.pack_small"", ""type"": 1, ""price"": 0.99, ""platform"": 1 },
  { ""base_id"": ""pack_small"", ""item_id"": ""google.pack_small"", ""type"": 1, ""price"": 1.49, ""platform"": 7 },
  { ""base_id"": ""ios_only"", ""item_id"": ""apple.ios_only"", ""type"": 1, ""price"": 4.99, ""platform"": 8 },
  { ""base_id"": ""no_platform"", ""item_id"": ""none.no_platform"", ""type"": 1, ""price"": 1.99 } ] }");
            using var host = new SdkHost(contentDir: content);

            var product = Assert.Single(Storage.GetCachedProducts());
            Assert.Equal("pack_small", product.ProductId);
            Assert.Equal(1.49f, product.Price);
        }

        [Fact]
        public void TheBranchIsTheOneWithTheHighestMinVersionThatAcceptsTheAppVersionAndEnvironment()
        {
            var content = CopyContent();
            // main takes any version; v2 starts at 2.0.0 with maxVersion 0.0.0; capped runs from
            // 2.5.0 to 2.9.0; prod starts at 3.0.0 with environments 4. At 3.1 in Development prod
            // is not accepted and capped is past 2.9.0, so v2 wins. At 2.6 capped's 2.5.0 beats
            // v2's 2.0.0. At 3.1 in Production prod accepts and has the highest minVersion.
            File.WriteAllText(Path.Combine(content, "settings/g1/branches_v1.json"), @"{ ""branches"": [
  { ""id"": 1, ""name"": ""main"", ""condition"": { ""minVersion"": ""0.0.0"", ""maxVersion"": ""0.0.0"", ""environments"": 7 } },
  { ""id"": 2, ""name"": ""v2"", ""condition"": { ""minVersion"": ""2.0.0"", ""maxVersion"": ""0.0.0"", ""environments"": 7 } },
  { ""id"": 3, ""name"": ""capped"", ""condition"": { ""minVersion"": ""2.5.0"", ""maxVersion"": ""2.9.0"", ""environments"": 7 } },
  { ""id"": 4, ""name"": ""prod"", ""condition"": { ""minVersion"": ""3.0.0"", ""maxVersion"": ""0.0.0"", ""environments"": 4 } } ] }");
            // Each branch gets its own copy of main's entities and localization, and its
            // versions.json names the branch, so the loaded branch can be told apart.
            foreach (var branch in new[] {"v2", "capped", "prod"})
            {
                CopyFolder(Path.Combine(content, "entities/g1/main"), Path.Combine(content, "entities/g1", branch));
                CopyFolder(Path.Combine(content, "localization/g1/main"), Path.Combine(content, "localization/g1", branch));
                var versions = Path.Combine(content, "entities/g1", branch, "versions.json");
                File.WriteAllText(versions, File.ReadAllText(versions).Replace("\"name\": \"main\"", $"\"name\": \"{branch}\""));
            }

            // Application.version is static, so it is restored in finally.
            var previous = Application.version;
            try
            {
                foreach (var (version, environment, expected) in new[]
                {
                    ("3.1", Constants.Environment.Development, "v2"),
                    ("2.6", Constants.Environment.Development, "capped"),
                    ("3.1", Constants.Environment.Production, "prod"),
                })
                {
                    Application.version = version;
                    // The using disposes each case's host at the end of its loop pass, before the
                    // next case starts another.
                    using var host = new SdkHost(cfg => cfg.Environment = environment, contentDir: content);

                    Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                    Assert.Equal(expected, Storage.GetActiveBranch().Name);
                    Assert.Equal(expected, Storage.GetActualBranch());
                }
            }
            finally
            {
                Application.version = previous;
            }
        }
    }
}
