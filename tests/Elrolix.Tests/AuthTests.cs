using System;
using System.Collections.Generic;
using System.IO;
using Elrolix.API.Auth;
using Elrolix.API.Mail;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.SmartObjects;
using Elrolix.Stubs;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class AuthTests
    {
        [Fact]
        public void DeviceAndNameSignInsAnswerWithTheUserAndSignOutForgetsIt()
        {
            // Auto-login is left on, so the host has already signed in by device id when it is
            // ready, and GetUserId gives the device user before the test signs in itself.
            using var host = new SdkHost();
            var deviceUser = Auth.GetUserId();
            var authorized = new List<string>();
            // The static event outlives this test, so the handler is kept in a variable and taken
            // off again in the finally block; otherwise later tests would keep adding to this
            // list.
            ExternalEvents.Auth.UserAuthorizedDelegate onAuthorized = authorized.Add;
            ExternalEvents.Auth.UserAuthorizedEvent += onAuthorized;
            try
            {
                var device = SdkHost.Await<AuthResponseData>(cb => Auth.WithDeviceId(cb));
                Assert.True(device.Success, device.Error?.Message);
                Assert.Equal(deviceUser, device.UserId);
                Assert.Equal(Constants.AuthStatus.Loaded, device.Status);

                // A new name signed in while signed in is linked to the signed-in user.
                var named = SdkHost.Await<AuthResponseData>(cb => Auth.WithName("ann", "secret", cb));
                Assert.True(named.Success, named.Error?.Message);
                Assert.Equal(deviceUser, named.UserId);
                // One event is raised per successful sign-in, both naming the device user, because
                // the name was joined to the account that was already signed in.
                Assert.Equal(new[] {deviceUser, deviceUser}, authorized);
                Assert.Equal(Constants.AuthStatus.Linked, named.Status);

                var wrong = SdkHost.Await<AuthResponseData>(cb => Auth.WithName("ann", "guess", cb));
                Assert.False(wrong.Success);
                Assert.Equal(401, wrong.Error.Code);
                Assert.Equal("wrong password", wrong.Error.Message);
                // A refused sign-in raises no authorized event, so the count stays at the two from
                // before.
                Assert.Equal(2, authorized.Count);

                var signedOut = false;
                // The callback has run by the time SignOut returns, so the flag is checked without
                // waiting.
                Auth.SignOut("g1", Constants.Environment.Development, () => signedOut = true);
                Assert.True(signedOut);
                Assert.False(Auth.IsAuthorized());
                Assert.Null(Auth.GetUserId());
                Assert.Null(IxvotraProfileManager.Profile);
            }
            finally
            {
                ExternalEvents.Auth.UserAuthorizedEvent -= onAuthorized;
            }
        }

        [Fact]
        public void ExternalSignInKeepsTheGamesUserTokenServerTimeAndCountry()
        {
            // Auto-login is off, so nothing is signed in until External is called.
            using var host = new SdkHost(cfg => cfg.AutoLogin = false);
            Assert.False(Auth.IsAuthorized());
            // This is two days ahead of the local clock, in milliseconds, so a server time taken
            // from the local clock would fail the range check below.
            var serverTime = DateTimeOffset.UtcNow.AddDays(2).ToUnixTimeMilliseconds();

            Auth.External("ext-7", "token-of-the-games-server", "DE", serverTime);

            Assert.True(Auth.IsAuthorized());
            Assert.Equal("ext-7", Auth.GetUserId());
            // GetServerTime answers in seconds, so the millisecond value is divided by 1000: for
            // 172800000 ms the range is 172800 to 172805 s, and the 5 s allow for time spent since
            // the call.
            Assert.InRange((long) IxvotraTime.GetServerTime(), serverTime / 1000, serverTime / 1000 + 5);
            // The profile is loaded after External returns, so the test waits for it before
            // reading its fields.
            SdkHost.RunUntil(() => IxvotraProfileManager.Profile != null);
            Assert.Equal("ext-7", IxvotraProfileManager.Profile.IxvotraSystem.ProfileId);
            Assert.Equal("DE", IxvotraProfileManager.Profile.GeneralInfo.Country);
            // The stored token goes out with the next call (the stand-in does not know it).
            var mail = SdkHost.Await<MailsResponseData>(cb => Mail.GetMails(cb));
            Assert.Equal("unknown access token", mail.Error?.Message);
        }

        [Fact]
        public void ServerAndAdminTimeComeFromTheSignInAndTheGamesTimeOffset()
        {
            // This makes a private copy of the default content, so the edit below does not reach
            // the content that other tests load.
            var content = CopyContent();
            var settings = Path.Combine(content, "settings/g1/settings.json");
            // The replacement needs that exact text, spacing included; if the file were written
            // differently, nothing would change and the offset check would fail.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"gameTimeOffset\": 0", "\"gameTimeOffset\": 3"));
            using var host = new SdkHost(cfg => cfg.AutoLogin = false, contentDir: content);
            // Before the first sign-in, no server time is known.
            Assert.False(IxvotraTime.IsTimeSynchronized);

            Assert.True(SdkHost.Await<AuthResponseData>(cb => Auth.WithDeviceId(cb)).Success);

            Assert.True(IxvotraTime.IsTimeSynchronized);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var server = (long) IxvotraTime.GetServerTime();
            Assert.InRange(server, now - 5, now + 5);
            // Admin time is server time plus the game's offset in hours: an offset of 3 gives 3 ×
            // 3600 = 10800 s. The extra second covers a clock tick between the two reads.
            Assert.InRange((long) IxvotraTime.GetAdminTime() - server, 3 * 3600, 3 * 3600 + 1);
        }

        [Fact]
        public void PushTokenIsRefusedBeforeSignInAndAcceptedAfter()
        {
            using var host = new SdkHost(cfg => cfg.AutoLogin = false);

            // No sign-in has happened yet, so the call fails with the no-access-token code.
            var refused = SdkHost.Await<ResponseData>(cb => LiveOps.Pushes.RegisterFirebaseToken("fcm-1", cb));
            Assert.False(refused.Success);
            Assert.Equal(Errors.NoAccessToken, refused.Error.Code);

            Assert.True(SdkHost.Await<AuthResponseData>(cb => Auth.WithDeviceId(cb)).Success);
            var accepted = SdkHost.Await<ResponseData>(cb => LiveOps.Pushes.RegisterFirebaseToken("fcm-1", cb));
            Assert.True(accepted.Success, accepted.Error?.Message);
        }

        [Fact]
        public void ProfileConflictSettledForTheCloudTakesTheOtherAccountsProfile()
        {
            using var host = new SdkHost();
            var bob = SaveBobsProfileThenStartASecondDevice(host);
            var listener = new ConflictListener();
            // With a listener registered, the sign-in below waits for the game to settle the
            // conflict.
            ExternalEvents.RegisterSmartObjectsListener(listener);
            try
            {
                AuthResponseData answer = null;
                Auth.WithName("bob", "pw", r => answer = r);
                // The sign-in stops at the conflict: the listener hears it once, and the answer
                // callback has not run yet.
                SdkHost.RunUntil(() => listener.Conflicts == 1);
                Assert.Null(answer);

                // Choosing the cloud version lets the pending sign-in finish with bob's account
                // and profile.
                LiveOps.Profile.SolveConflict(ConflictsManager.VersionType.Cloud);
                SdkHost.RunUntil(() => answer != null);

                Assert.Equal(bob, answer.UserId);
                Assert.Equal(bob, Auth.GetUserId());
                // 42 is the value the first device saved for bob; this device's own profile had 0.
                Assert.Equal(42, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
                // The server now leads this device to bob's account too.
                Assert.Equal(bob, SdkHost.Await<AuthResponseData>(cb => Auth.WithDeviceId(cb)).UserId);
                Assert.Equal(1, listener.Conflicts);
            }
            finally
            {
                // Registering null leaves no listener for the tests that follow; the cast fixes
                // which overload receives the null.
                ExternalEvents.RegisterSmartObjectsListener((ISmartObjectsEvents) null);
            }
        }

        [Fact]
        public void ProfileConflictSettledForTheLocalKeepsThisDevicesProfile()
        {
            using var host = new SdkHost();
            SaveBobsProfileThenStartASecondDevice(host);
            // This is the second device's own user, signed in by auto-login after the restart.
            var deviceUser = Auth.GetUserId();
            var listener = new ConflictListener();
            ExternalEvents.RegisterSmartObjectsListener(listener);
            try
            {
                AuthResponseData answer = null;
                Auth.WithName("bob", "pw", r => answer = r);
                SdkHost.RunUntil(() => listener.Conflicts == 1);

                // Choosing the local version keeps this device's account and profile.
                LiveOps.Profile.SolveConflict(ConflictsManager.VersionType.Local);
                SdkHost.RunUntil(() => answer != null);

                Assert.Equal(deviceUser, answer.UserId);
                Assert.Equal(deviceUser, Auth.GetUserId());
                // 0 is this device's fresh value, not the 42 saved under bob.
                Assert.Equal(0, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
                // The server now leads bob's name to this device's account.
                Assert.Equal(deviceUser, SdkHost.Await<AuthResponseData>(cb => Auth.WithName("bob", "pw", cb)).UserId);
            }
            finally
            {
                ExternalEvents.RegisterSmartObjectsListener((ISmartObjectsEvents) null);
            }
        }

        [Fact]
        public void ProfileConflictWithoutAListenerTakesTheCloudProfile()
        {
            using var host = new SdkHost();
            var bob = SaveBobsProfileThenStartASecondDevice(host);

            // With no listener, the conflict is settled without waiting, so Await returns the
            // cloud result directly.
            var answer = SdkHost.Await<AuthResponseData>(cb => Auth.WithName("bob", "pw", cb));

            Assert.Equal(bob, answer.UserId);
            Assert.Equal(42, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
        }

        [Fact]
        public void ProgressMadeOfflineIsKeptWhenTheDeviceFirstSignsIn()
        {
            // Both hosts use one data folder, so the second host finds what the first one saved.
            var dir = Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            // With the server down, no sign-in happens, so progress is kept under the local user
            // only.
            using (new SdkHost(dataDir: dir, serverUp: false))
            {
                Assert.False(Auth.IsAuthorized());
                LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 42;
                EngineLoop.Quit(); // quitting saves the profile locally
                var file = Storage.GetSmartObjectPath("LocalUser") + "/IxvotraProfile/AdsInfo";
                // The save is written in the background, and the value is stored as a float, which
                // is why the test waits for the text 42.0.
                SdkHost.RunUntil(() => File.Exists(file) && File.ReadAllText(file).Contains("\"interstitialAdsPeriod\":42.0"));
            }

            // This uses the same data folder with the server up: the device signs in for the first
            // time, and the local progress moves to its account.
            using var host = new SdkHost(dataDir: dir);

            Assert.True(Auth.IsAuthorized());
            // The profile now carries the signed-in user's id rather than the local one.
            Assert.Equal(Auth.GetUserId(), IxvotraProfileManager.Profile.IxvotraSystem.ProfileId);
            Assert.Equal(42, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
        }

        /// <summary>
        /// The first device signs in by name as "bob" (which joins the name to its account), sets a profile field
        /// and goes to the background, which saves the profile to the cloud; then a second device starts.
        /// Returns bob's user id.
        /// </summary>
        private static string SaveBobsProfileThenStartASecondDevice(SdkHost host)
        {
            // This is the user the host signed in on start; the name sign-in below keeps it, which
            // joins bob to this account.
            var bob = Auth.GetUserId();
            Assert.True(SdkHost.Await<AuthResponseData>(cb => Auth.WithName("bob", "pw", cb)).Success);
            Assert.Equal(bob, Auth.GetUserId());
            LiveOps.Profile.AdsInfo.InterstitialAdsPeriod = 42;
            // Going to the background and back triggers the cloud save; the sync time turning
            // positive shows that the save finished.
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            SdkHost.RunUntil(() => Storage.GetSyncInfo().SystemProfileLastSuccessSyncTime > 0);

            // A restart with no data path comes back as another device, as the checks below show:
            // a different user, and the field back at 0.
            host.Restart();
            Assert.True(host.Ready.Success, host.Ready.Error?.Message);
            Assert.NotEqual(bob, Auth.GetUserId());
            Assert.Equal(0, LiveOps.Profile.AdsInfo.InterstitialAdsPeriod);
            return bob;
        }

        /// <summary>
        /// Copies every file of the default content into a new temporary folder, keeping relative
        /// paths. Each folder is created first because File.Copy does not create folders, and the
        /// new folder holds no file that a copy could clash with.
        /// </summary>
        private static string CopyContent()
        {
            var to = Directory.CreateTempSubdirectory("elrolix-content-").FullName;
            foreach (var file in Directory.GetFiles(StandInServer.DefaultContentDir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(StandInServer.DefaultContentDir, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return to;
        }

        /// <summary>
        /// Counts only profile conflicts; all other events are ignored.
        /// </summary>
        private sealed class ConflictListener : ISmartObjectsEvents
        {
            public int Conflicts;
            public void OnSystemProfileConflictAppeared() => Conflicts++;
            public void OnNewOfferActivated(OfferInfo offerInfo) { }
            public void OnNewOfferGroupActivated(OfferGroupInfo offerInfo) { }
            public void OnOfferDeactivated(OfferInfo offerInfo, bool wasPurchased) { }
            public void OnOfferGroupDeactivated(OfferGroupInfo offerInfo, bool wasPurchased) { }
            public void OnNewEventActivated(EventInfo eventInfo) { }
            public void OnEventDeactivated(EventInfo eventInfo) { }
            public void OnOfferPurchased(OfferInfo offerInfo) { }
            public void OnOfferGroupPurchased(OfferGroupInfo offerInfo, StoreItem storeItem) { }
            public void OnOfferFailedToPurchase(OfferInfo offerInfo, string error) { }
            public void OnStoreItemFailedToPurchase(StoreItem storeItem, string error) { }
            public void OnSegmentUpdated(SegmentInfo segmentInfo) { }
            public void OnUserProfilesLoaded() { }
            public void OnSmartObjectsInitialized() { }
            public void OnAbTestStarted(LiveOps.ABTests.TestData abTestInfo) { }
            public void OnAbTestEnded(LiveOps.ABTests.TestData abTestInfo) { }
        }
    }
}
