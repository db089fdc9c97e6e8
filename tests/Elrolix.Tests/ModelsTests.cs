/*
 * Tests that content dictionaries become linked models, and how they behave with a broken
 * dictionary, A/B overrides, conditions and sprites. Each test starts an SdkHost, some on a
 * ContentCopy edited first, and reads models by id through DataManager. ContentCopy edits or
 * creates dictionaries in a temp copy of the default content and lists new ones in versions.json.
 * ShiftedClock moves the SDK's server time through IxvotraTime's hook.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Elrolix.Dictionaries;
using Elrolix.Models.LiveOps.Store;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.Stubs;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class ModelsTests
    {
        /// <summary>
        /// Looks the offer up at each call, so it shows the overrides in force at that moment.
        /// </summary>
        private static GameOffer Offer(string id) => DataManager.GetModelByIxvotraId<GameOffer>(id);

        [Fact]
        public void ContentDictionariesBecomeModelsWhoseIdReferencesResolve()
        {
            using var host = new SdkHost();

            // Offer 1001 names store item 3003 by id and gets the model; its price links product
            // offer_starter and its reward links items 2002 and 2003.
            var storeItem = Offer("1001").StoreItem;
            Assert.Equal("3003", storeItem.IxvotraId);
            Assert.Equal("offer_starter", storeItem.Price.Product.ProductId);
            Assert.Equal(new[] {"2002:50", "2003:1"}, storeItem.Reward.Items.Select(i => i.Item.IxvotraId + ":" + i.Count));
            Assert.Equal("Starter offer", Offer("1001").Name.Value);
            var view = Offer("1001").View;
            Assert.Equal("9001", view.IxvotraId);
            Assert.Equal("title", Assert.Single(view.Children).Name);

            var gameEvent = DataManager.GetModelByIxvotraId<GameEvent>("4001");
            Assert.Equal("5002", gameEvent.Condition.IxvotraId);
            // Event 4001's condition 5002 holds exactly one condition, a SegmentCondition on
            // segment "everyone".
            var segmentCondition = Assert.IsType<SegmentCondition>(Assert.Single(gameEvent.Condition.Conditions));
            Assert.Equal("everyone", segmentCondition.Segment.Name);

            var page = DataManager.GetModelByIxvotraId<Page>("3801");
            // The page's slots keep the content's order and their own types: a SlotPeriod for
            // store item 3002, then a SlotCooldown for 3001.
            Assert.Collection(page.Content,
                slot => Assert.Equal("3002", Assert.IsType<SlotPeriod>(slot).StoreItem.IxvotraId),
                slot => Assert.Equal("3001", Assert.IsType<SlotCooldown>(slot).StoreItem.IxvotraId));

            Assert.Equal(new[] {"en", "ru"}, DataManager.Core.Languages.Select(l => l.Code));
            // Segment options are conditional templates: registered, evaluated, and held while they pass.
            Assert.Equal("6101", Assert.Single(LiveOps.General.GetAllActiveConditionalTemplates<SegmentOption>()).IxvotraId);
        }

        [Fact]
        public void ADictionaryThatCannotBeReadIsReportedAndTheOthersStillLoad()
        {
            using var content = new ContentCopy();
            // The file is no longer JSON, so the GameOfferGroup dictionary cannot be parsed.
            File.WriteAllText(Path.Combine(content.Dir, "entities", "g1", "main", "SmartObjects.GameOfferGroup_v1.json"), "{ not json");
            using var host = new SdkHost(contentDir: content.Dir);

            // Group 1101 is missing, yet offer 1002 and the active game events come from other
            // dictionaries and load.
            Assert.Null(DataManager.GetModelByIxvotraId<GameOfferGroup>("1101"));
            Assert.NotNull(Offer("1002"));
            Assert.NotEmpty(LiveOps.GameEvents.GetActiveEvents());
            // The error report reaches the server only as frames run, so the loop runs until a
            // report names the broken dictionary.
            SdkHost.RunUntil(() => host.Server.ErrorReports.Any(r => r.ToJsonString().Contains("SmartObjects.GameOfferGroup")));
        }

        [Fact]
        public void TheAbTestOverrideSetsTheSwordOffersDurationOverTheLowerPriorityOne()
        {
            using var host = new SdkHost();

            // Group 7512 (the user is in A/B test 7001, priority 10) sets 1800 over group 7511's 7200.
            Assert.Equal(1800, Offer("1002").Duration);
        }

        [Fact]
        public void AnOverrideRevertsWhenItsConditionStopsPassingAndAPathThroughAReferenceChangesAClone()
        {
            // Group 7512 now holds while the level is below 5 and also gives the sword deal's
            // store item a reward of 3 swords.
            using var content = new ContentCopy()
                .Add("SmartObjects.Conditions.ProfileFieldLong", ContentCopy.LevelBelow5)
                .Add("SmartObjects.Conditions.And", "{\"ixvotraId\": \"5006\", \"ixvotraIdConditions\": [\"5201\"]}")
                .Add("SmartObjects.OverrideDataInt", "{\"ixvotraId\": \"7603\", \"ixvotraIdDocument\": \"1002\", " +
                                                     "\"path\": \"StoreItem.Reward.Items.[0].Count\", \"value\": 3}")
                .Edit("SmartObjects.OverrideInfo", docs =>
                {
                    // The second group of the first OverrideInfo document.
                    var group = docs[0]["groups"][1];
                    // Its condition becomes And 5006, which wraps ProfileFieldLong 5201, the level
                    // below 5.
                    group["ixvotraIdCondition"] = "5006";
                    // The group keeps 7602 and adds 7603, which sets the first reward count to 3.
                    group["ixvotraIdOverrides"] = new JsonArray("7602", "7603");
                });
            using (var host = new SdkHost(contentDir: content.Dir))
            {
                Assert.Equal(1800, Offer("1002").Duration);
                // A path through StoreItem changes a clone: offer 1002 gets a store item with id
                // "1002.StoreItem" and a count of 3, while store item 3001 itself keeps 1.
                Assert.Equal("1002.StoreItem", Offer("1002").StoreItem.IxvotraId);
                Assert.Equal(3, Offer("1002").StoreItem.Reward.Items[0].Count);
                Assert.Equal(1, DataManager.GetModelByIxvotraId<StoreItem>("3001").Reward.Items[0].Count);

                LiveOps.Profile.GeneralInfo.Level = 5;
                // Level 5 fails "below 5", so the group stops applying: the duration goes back to
                // group 7511's 7200 and the offer points at 3001 again.
                Assert.Equal(7200, Offer("1002").Duration);
                Assert.Equal("3001", Offer("1002").StoreItem.IxvotraId);

                LiveOps.Profile.GeneralInfo.Level = 1;
                // Level 1 passes again, and the override returns with its clone.
                Assert.Equal(1800, Offer("1002").Duration);
                Assert.Equal(3, Offer("1002").StoreItem.Reward.Items[0].Count);
            }

            // Cleaning up the SDK gives the models their content values back.
            Assert.Equal(3600, Offer("1002").Duration);
            // 3600 and store item 3001 are the values in the content itself, with no group
            // applied.
            Assert.Equal("3001", Offer("1002").StoreItem.IxvotraId);
        }

        [Fact]
        public void ADataObjectsSpriteIsDownloadedFromItsRootPathOnceAndKept()
        {
            // The bytes the image server will send; the test checks that they load as a 1 by 1
            // texture and are saved unchanged.
            var png = Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            // Offer 1001's sprite now refers to data object img1.
            using var content = new ContentCopy()
                .Edit("SmartObjects.GameOffer", docs => ContentCopy.Doc(docs, "1001")["sprite"] = new JsonObject {["ixvotraId"] = "img1"});
            // The images come from their own stand-in; the list's rootPath is that stand-in's address.
            using var images = new StandInServer();
            var requests = 0;
            // Each line the image server logs counts as one request; Interlocked keeps the count
            // exact should the callback run on another thread.
            images.Log = line => Interlocked.Increment(ref requests);
            var imagesUrl = images.Start(0, content.Dir);
            Directory.CreateDirectory(Path.Combine(content.Dir, "images"));
            File.WriteAllBytes(Path.Combine(content.Dir, "images", "icon.png"), png);
            Directory.CreateDirectory(Path.Combine(content.Dir, "objects"));
            // rootPath is the image server's address plus "images"; img1 is icon.png under it, and
            // img2's path climbs out with "../".
            File.WriteAllText(Path.Combine(content.Dir, "objects", "images_v1.json"),
                "{\"meta\": {\"type\": 1, \"rootPath\": \"" + imagesUrl + "images\"}, \"objects\": [" +
                "{\"ixvotraId\": \"img1\", \"path\": \"icon.png\", \"flags\": 0}, " +
                "{\"ixvotraId\": \"img2\", \"path\": \"../escape.png\", \"flags\": 0}]}");
            var versionsFile = Path.Combine(content.Dir, "entities", "g1", "main", "versions.json");
            var versions = JsonNode.Parse(File.ReadAllText(versionsFile));
            // versions.json gains one data object entry pointing at that list, so the SDK reads it
            // at start.
            versions["dataObjects"] = JsonNode.Parse("[{\"id\": \"img\", \"type\": 1, \"version\": 1, \"path\": \"objects/images_v1.json\"}]");
            File.WriteAllText(versionsFile, versions.ToJsonString());
            using var host = new SdkHost(cfg => cfg.UpdatePeriod = 10, contentDir: content.Dir);

            // The offer's sprite loads its image.
            var sprite = SdkHost.Await<Sprite>(done => Offer("1001").Sprite.LoadSprite(done));
            Assert.Equal((1, 1), (sprite.texture.width, sprite.texture.height));
            // The first load is the first request to the image server.
            Assert.Equal(1, requests);
            // The file is saved under Elrolix/Models/g1_Cache/Files with its own name.
            Assert.Equal(png, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Elrolix", "Models", "g1_Cache", "Files", "icon.png")));

            Sprite again = null;
            DataObjectsManager.GetObject("img1", s => again = s);
            // The second ask is answered from memory with the same Sprite instance and no request.
            Assert.Same(sprite, again);
            Assert.Equal(1, requests);

            // A path leaving the cache folder and an unknown id answer null without a download.
            var answers = 0;
            // Both answers arrive before any frame runs, so the count is checked at once.
            DataObjectsManager.GetObject("img2", s => { Assert.Null(s); answers++; });
            DataObjectsManager.GetObject("nope", s => { Assert.Null(s); answers++; });
            Assert.Equal(2, answers);
            Assert.Equal(1, requests);

            // A content update lists a new image flagged for preload (2): it is downloaded unasked. Image img1
            // moves to a new path: it is downloaded once more, and the next start takes it from the disk.
            File.WriteAllBytes(Path.Combine(content.Dir, "images", "new.png"), png);
            File.WriteAllBytes(Path.Combine(content.Dir, "images", "moved.png"), png);
            File.WriteAllText(Path.Combine(content.Dir, "objects", "images_v2.json"),
                "{\"meta\": {\"type\": 1, \"rootPath\": \"" + imagesUrl + "images\"}, \"objects\": [" +
                "{\"ixvotraId\": \"img1\", \"path\": \"moved.png\", \"flags\": 0}, {\"ixvotraId\": \"img3\", \"path\": \"new.png\", \"flags\": 2}]}");
            // The listing moves to version 2 of the list.
            versions["dataObjects"] = JsonNode.Parse("[{\"id\": \"img\", \"type\": 1, \"version\": 2, \"path\": \"objects/images_v2.json\"}]");
            File.WriteAllText(versionsFile, versions.ToJsonString());
            ContentTests.ExpireSdkTimers();
            // img3, flagged 2, is fetched unasked; the test waits for its file, which makes the
            // second request.
            SdkHost.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "Elrolix", "Models", "g1_Cache", "Files", "new.png")));
            Assert.Equal(2, requests);
            // img1's new path is downloaded on demand: the third request.
            Assert.NotNull(SdkHost.Await<Sprite>(done => DataObjectsManager.GetObject("img1", done)));
            Assert.Equal(3, requests);
            ContentTests.ExpireSdkTimers();
            EngineLoop.RunFrame();
            // The restart keeps the same data folder, so img1 at moved.png comes from the disk and
            // the count stays 3.
            host.Restart(Application.persistentDataPath);
            Assert.NotNull(SdkHost.Await<Sprite>(done => DataObjectsManager.GetObject("img1", done)));
            Assert.Equal(3, requests);
        }

        [Fact]
        public void ASpriteRequestedAgainFromTheCallbackOfAFailedDownloadIsAnswered()
        {
            using var host = new SdkHost();
            var url = host.Server.BaseUrl + "images/missing.png";
            var answers = 0;
            // The first request fails since images/missing.png is not in the content; its callback
            // asks for the same URL again while the first answer is being delivered.
            ObjectsLoader.GetSprite(url, new ObjectsLoader.SpriteInfo(), first =>
            {
                Assert.Null(first);
                answers++;
                ObjectsLoader.GetSprite(url, new ObjectsLoader.SpriteInfo(), again => answers++);
            });
            // The test passes only once the second callback has run too.
            SdkHost.RunUntil(() => answers == 2);
        }
    }

    /// <summary>
    /// A copy of the sample content in a temp folder for a test that edits it; deleted on Dispose.
    /// Dictionaries are edited as JSON arrays of documents.
    /// </summary>
    internal sealed class ContentCopy : IDisposable
    {
        /// <summary>ProfileFieldLong 5201: the profile's GeneralInfo.Level is below 5.</summary>
        public const string LevelBelow5 = "{\"ixvotraId\": \"5201\", \"fullPath\": {\"profile\": \"SmartObjects.IxvotraProfile\", " +
                                          "\"path\": \"GeneralInfo.Level\"}, \"comparison\": 3, \"value\": 5}";

        /// <summary>
        /// Created by the field initializer, so the folder exists before the constructor copies
        /// into it.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("elrolix-content-").FullName;

        /// <summary>
        /// Edits always target the main branch of g1.
        /// </summary>
        private string Entities => Path.Combine(Dir, "entities", "g1", "main");

        public ContentCopy()
        {
            var source = StandInServer.DefaultContentDir;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Dir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The folder is new, so File.Copy without overwrite finds no file in the way.
                File.Copy(file, target);
            }
        }

        /// <summary>Edits a template's dictionary; a new one is created and listed in versions.json.</summary>
        public ContentCopy Edit(string template, Action<JsonArray> edit)
        {
            // Only a template's _v1 file is edited or created; a missing one starts as an empty
            // array.
            var file = Path.Combine(Entities, template + "_v1.json");
            var documents = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
            edit(documents);
            File.WriteAllText(file, documents.ToJsonString());

            var versionsFile = Path.Combine(Entities, "versions.json");
            var versions = JsonNode.Parse(File.ReadAllText(versionsFile));
            var dictionaries = versions["dictionaries"].AsArray();
            // A template not yet listed is added with version 1 and v2 1, matching the _v1 file,
            // and the id "t" plus the list's length, such as "t5" after five entries.
            if (dictionaries.All(d => (string) d["name"] != template))
                dictionaries.Add(new JsonObject {["id"] = "t" + dictionaries.Count, ["name"] = template, ["version"] = 1, ["v2"] = 1});
            File.WriteAllText(versionsFile, versions.ToJsonString());
            return this;
        }

        public ContentCopy Add(string template, string document)
        {
            // Appends one parsed document; calls chain because Edit returns this.
            return Edit(template, documents => documents.Add(JsonNode.Parse(document)));
        }

        public static JsonNode Doc(JsonArray documents, string id)
        {
            // First throws when no document has the id.
            return documents.First(d => (string) d["ixvotraId"] == id);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
                // the server may still be closing a file
            }
        }
    }

    /// <summary>
    /// Moves the SDK's server clock ahead of the real one through IxvotraTime's own hook; Dispose
    /// gives the clock back.
    /// </summary>
    internal sealed class ShiftedClock : IDisposable
    {
        /// <summary>
        /// Read by the hook at each call, so Forward changes the time seen from the next request
        /// on.
        /// </summary>
        private double _seconds;

        public ShiftedClock()
        {
            // The hook holds one delegate, so a later ShiftedClock replaces this one.
            IxvotraTime.OnGetServerDateRequested = () => DateTime.UtcNow.AddSeconds(_seconds);
        }

        public void Forward(double seconds)
        {
            _seconds += seconds;
        }

        public void Dispose()
        {
            // Sets the hook to null, not back to any hook set before.
            IxvotraTime.OnGetServerDateRequested = null;
        }
    }
}
