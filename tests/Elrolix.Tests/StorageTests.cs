/*
 * Exercises the SDK's key-value storage and profile persistence against the test server. Saves,
 * loads and deletes go through Storage with callbacks, which SdkHost.Await turns into return
 * values. LoadKeys and WaitUntilTheCloudProfileHas read a whole collection to see what the server
 * holds. Profile tests trigger saves by pausing or quitting the engine loop, then poll with
 * RunUntil for the local part file under GetSmartObjectPath and for the cloud copy. Restarts reuse
 * the same persistent data path, so the next session finds the device and profile files of the one
 * before.
 */
using System;
using System.IO;
using System.Linq;
using Elrolix.API.Auth;
using Elrolix.Data.SmartObjects;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Payload with public fields, saved under a key and loaded back as a typed value.
        /// </summary>
        private sealed class Progress
        {
            public int Level;
            public string Hero;
        }

        /// <summary>
        /// Builds the JSON text a saved AdsInfo part holds. For example, Period("42.5") gives
        /// "interstitialAdsPeriod":42.5, which is then matched as a substring.
        /// </summary>
        private static string Period(string value) => "\"interstitialAdsPeriod\":" + value;

        /// <summary>Collection names are new per test: the storage's per-key limits last for the whole process.</summary>
        private static string NewCollection() => "c" + Guid.NewGuid().ToString("N");

        [Fact]
        public void SavedValuesLoadBackAndDeletedOnesAreGone()
        {
            using var host = new SdkHost();
            var collection = NewCollection();

            var saved = SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "slot1", new Progress {Level = 3, Hero = "ann"}, cb));
            Assert.True(saved.Success, saved.Error?.Message);
            Assert.True(SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "slot2", new Progress {Level = 5}, cb)).Success);

            var one = SdkHost.Await<LoadResponseData<Progress>>(cb => Storage.Load<Progress>(collection, "slot1", cb));
            Assert.True(one.Success, one.Error?.Message);
            Assert.Equal(3, one.Data.Value.Level);
            Assert.Equal("ann", one.Data.Value.Hero);
            // LoadKeys sorts the keys, so the order the server returns them in does not matter.
            Assert.Equal(new[] {"slot1", "slot2"}, LoadKeys(collection));

            // A delete with a key list removes only those keys.
            Assert.True(SdkHost.Await<ResponseData>(cb => Storage.Delete(collection, new[] {"slot1"}, cb)).Success);
            Assert.Equal(new[] {"slot2"}, LoadKeys(collection));

            // Without a key list, Delete clears the whole collection, after which LoadKeys returns
            // an empty array.
            Assert.True(SdkHost.Await<ResponseData>(cb => Storage.Delete(collection, cb)).Success);
            Assert.Empty(LoadKeys(collection));
        }

        [Fact]
        public void ASecondSaveOrLoadOfOneKeyWithin20SecondsIsRefusedLocally()
        {
            // With AutoLogin off, the first save is made before any token exists.
            using var host = new SdkHost(cfg => cfg.AutoLogin = false);
            var collection = NewCollection();

            // Not signed in: refused for want of a token, and the slot is used up all the same.
            var noToken = SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "a", new Progress {Level = 1}, cb));
            Assert.Equal(Errors.NoAccessToken, noToken.Error?.Code);
            Assert.True(SdkHost.Await<AuthResponseData>(cb => Auth.WithDeviceId(cb)).Success);
            // Refused locally although the device is now signed in, because the earlier refused
            // save already used the 20-second slot for key "a".
            var tooSoon = SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "a", new Progress {Level = 2}, cb));
            Assert.Equal(Errors.StorageRequestsMadeTooOften, tooSoon.Error?.Code);

            // Key "b" has its own slot, so its first save goes through and its second is refused.
            Assert.True(SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "b", new Progress {Level = 1}, cb)).Success);
            tooSoon = SdkHost.Await<ResponseData>(cb => Storage.Save(collection, "b", new Progress {Level = 2}, cb));
            Assert.Equal(Errors.StorageRequestsMadeTooOften, tooSoon.Error?.Code);

            // Loads are limited apart from saves; whole-collection loads are not limited.
            Assert.True(SdkHost.Await<LoadResponseData<Progress>>(cb => Storage.Load<Progress>(collection, "b", cb)).Success);
            // A second keyed load of "b" right after the first is refused, even though loads and
            // saves are counted apart.
            var loadTooSoon = SdkHost.Await<LoadResponseData<Progress>>(cb => Storage.Load<Progress>(collection, "b", cb));
            Assert.Equal(Errors.StorageRequestsMadeTooOften, loadTooSoon.Error?.Code);
            Assert.Equal(new[] {"b"}, LoadKeys(collection));
            var all = SdkHost.Await<LoadMultipleResponseData<Progress>>(cb => Storage.Load<Progress>(collection, cb));
            // The refused save never reached the server, so "b" still holds Level 1.
            Assert.Equal(1, all.Data.Single().Value.Level);
        }

        [Fact]
        public void AProfileChangeReachesItsSubscriberTheLocalFileAndTheCloud()
        {
            using var host = new SdkHost();
            object seen = null;
            // Subscribes by dotted field path; the callback receives the new value.
            LiveOps.Profile.SubscribeForFieldUpdate("AdsInfo.InterstitialAdsPeriod", (profile, value) => seen = value);

            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 42.5f;
            // The value is delivered as soon as the property is set, with no frame run.
            Assert.Equal(42.5f, seen);

            EngineLoop.Pause(true); // going to the background saves the profile
            EngineLoop.Pause(false);
            // Each profile part is written to its own file inside the IxvotraProfile folder.
            var file = Storage.GetSmartObjectPath(Auth.GetUserId()) + "/IxvotraProfile/AdsInfo";
            // The write is not done by the setter itself, so the test runs frames until the file
            // holds the new text.
            SdkHost.RunUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(Period("42.5")));
            WaitUntilTheCloudProfileHas("adsInfo", Period("42.5"));

            // Printing the changes leaves them to be saved.
            var folder = Directory.CreateTempSubdirectory("elrolix-watcher-").FullName;
            // A watcher over the live profile that writes its parts into a temporary folder.
            var watcher = new Data.SmartObjectWatcher(IxvotraProfileManager.Profile, folder, "IxvotraProfile");
            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 5;
            watcher.PrintChanges();
            watcher.SaveLocal(false);
            // The float is written with a decimal point, so 5 appears as 5.0.
            SdkHost.RunUntil(() => File.Exists(folder + "/AdsInfo") && File.ReadAllText(folder + "/AdsInfo").Contains(Period("5.0")));
        }

        [Fact]
        public void ACloudSaveThatFailedOrMissedALaterChangeIsMadeAgain()
        {
            using var host = new SdkHost();
            var collection = NewCollection();
            // Deserializing "{}" gives a profile whose parts are usable at once, as the ProfileId
            // write on the next line shows.
            var profile = JsonConvert.DeserializeObject<IxvotraProfile>("{}");
            profile.IxvotraSystem.ProfileId = Auth.GetUserId();
            // Syncs locally and to the cloud into this test's own collection, so the signed-in
            // user's real profile is not touched.
            var info = new Data.SmartObjectInfo<IxvotraProfile>(profile, Constants.DataSynchType.LocalAndCloud, Auth.GetUserId(), collection);
            var saves = 0;
            // Counts the uploads that have finished.
            profile.OnAfterCloudSave += () => saves++;

            // A change saved locally while the upload is on its way goes up with the next upload.
            profile.AdsInfo.InterstitialAdsPeriod = 1;
            // ForceSave(true) starts an upload carrying 1, and ForceSave(false) then saves 2
            // locally while that upload is still under way.
            info.ForceSave(true);
            profile.AdsInfo.InterstitialAdsPeriod = 2;
            info.ForceSave(false);
            SdkHost.RunUntil(() => saves == 1);
            // The next upload carries the locally saved 2, which the cloud check then confirms.
            info.ForceSave(true);
            WaitUntilTheCloudProfileHas("adsInfo", Period("2.0"), collection);
            SdkHost.RunUntil(() => saves == 2);

            // An upload that fails is made again.
            var port = new Uri(host.Server.BaseUrl).Port;
            host.Server.Stop();
            profile.AdsInfo.InterstitialAdsPeriod = 3;
            info.ForceSave(true);
            // An upload to the stopped server still raises OnAfterCloudSave, bringing the count to
            // 3. The larger second argument gives the failure more time.
            SdkHost.RunUntil(() => saves == 3, 60);
            host.Server.Start(port, null);
            // Once the server is back, the next upload sends 3, shown by the cloud check.
            info.ForceSave(true);
            WaitUntilTheCloudProfileHas("adsInfo", Period("3.0"), collection);
            info.Clear();
        }

        [Fact]
        public void AScriptStatesStoredNumbersAndNullsComeBackFromItsSavedText()
        {
            // No host is needed: this only round-trips a script state through JSON.
            var state = new VisualScripting.ScriptState();
            state.storage.Set("count", 5);
            state.storage.Set("none", null);
            var back = JsonConvert.DeserializeObject<VisualScripting.ScriptState>(JsonConvert.SerializeObject(state)).storage;
            // The cast only works if the stored number comes back as a value convertible to int
            // after the round trip.
            Assert.Equal(5, (int) back["count"]);
            Assert.Null(back["none"]);
        }

        [Fact]
        public void TheNewerOfTheLocalAndCloudProfilesWinsAndIsCopiedToTheOther()
        {
            using var host = new SdkHost();
            // Kept so both restarts reuse the same storage folder and therefore the same device
            // and user.
            var dir = Application.persistentDataPath;
            var user = Auth.GetUserId();
            var file = Storage.GetSmartObjectPath(user) + "/IxvotraProfile/AdsInfo";
            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 42;
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            WaitUntilTheCloudProfileHas("adsInfo", Period("42.0"));

            // A later change saved only locally (on quit) makes the local copy newer.
            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 7;
            // Quit saves only locally, so the local copy is now newer than the cloud's 42.
            EngineLoop.Quit();
            SdkHost.RunUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(Period("7.0")));
            host.Restart(dir);
            Assert.Equal(user, Auth.GetUserId());
            // The newer local copy wins at restart and is then uploaded.
            Assert.Equal(7, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
            WaitUntilTheCloudProfileHas("adsInfo", Period("7.0"));

            // With the local copy lost, the cloud copy comes back and is written locally.
            Directory.Delete(Storage.GetSmartObjectPath(user), true);
            // Holds the session's profile object so it can be changed after the next restart.
            var earlier = IxvotraProfileManager.Profile;
            host.Restart(dir);
            // With no local files, the cloud's 7 is loaded and then written back to disk.
            Assert.Equal(7, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
            SdkHost.RunUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(Period("7.0")));

            // After the restart the once-a-second check saves the profile, and the earlier session's copy writes no more.
            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 8;
            // No pause or quit here: the periodic check alone writes the 8.
            SdkHost.RunUntil(() => File.ReadAllText(file).Contains(Period("8.0")));
            earlier.AdsInfo.InterstitialAdsPeriod = 3;
            EngineLoop.Quit();
            // The change made through the earlier session's object is not written on quit, so the
            // file still holds 8.
            Assert.Contains(Period("8.0"), File.ReadAllText(file));
        }

        private static string[] LoadKeys(string collection)
        {
            // A whole-collection load, which is not rate limited, so it can be called as often as
            // a test needs.
            var all = SdkHost.Await<LoadMultipleResponseData<Progress>>(cb => Storage.Load<Progress>(collection, cb));
            Assert.True(all.Success, all.Error?.Message);
            return all.Data.Select(d => d.Key).OrderBy(k => k).ToArray();
        }

        /// <summary>Runs frames until the server's copy of one profile part contains the text.</summary>
        private static void WaitUntilTheCloudProfileHas(string key, string text, string collection = "IxvotraProfile")
        {
            // Each poll does a full collection load. The check is null-safe when Data is null or
            // when the key or value is missing.
            SdkHost.RunUntil(() =>
            {
                var cloud = SdkHost.Await<LoadMultipleResponseData<string>>(cb => Storage.Load(collection, cb));
                return cloud.Data?.FirstOrDefault(d => d.Key == key)?.Value?.Contains(text) == true;
            });
        }
    }
}
