/*
 * Covers SDK start-up: a normal init, a server that is down, re-init after cleanup, config checks,
 * a user data override and the launch time limit. SdkHost builds an AppConfig, lets the test's
 * callback change it, runs Controller.Init and advances frames until the ready callback answers;
 * that answer is exposed as Ready. Controller keeps state for the whole process, such as
 * IsInitialized and GetErrors, and disposing a host leaves it uninitialized for the next init. Two
 * tests stall the launch to trigger the time limit: one with a TCP listener that accepts
 * connections but never replies, and one with a component that sleeps every frame.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class StartTests
    {
        /// <summary>Makes every frame take 100 ms, so a launch takes longer than its time limit.</summary>
        private sealed class SlowFrames : MonoBehaviour
        {
            private void Update() => Thread.Sleep(100);
        }

        [Fact]
        public void InitLoadsTheContentAndSignsTheDeviceIn()
        {
            using var host = new SdkHost();

            // The error message is passed as the assertion's user message, so a failed init shows
            // its own reason.
            Assert.True(host.Ready.Success, host.Ready.Error?.Message);
            Assert.Equal(1, host.Ready.DeployVersion);
            Assert.Empty(Controller.GetErrors());
            Assert.NotEmpty(LiveOps.GameEvents.GetActiveEvents());
            // A non-empty user id shows that device sign-in finished before ready was reported.
            Assert.False(string.IsNullOrEmpty(Auth.GetUserId()));
        }

        [Fact]
        public void InitAgainstAServerThatIsNotThereEndsWithAStorageError()
        {
            using var host = new SdkHost(serverUp: false);

            Assert.False(host.Ready.Success);
            // Ready only reports failure; the cause shows up in the controller's error list as a
            // Storage preparation error.
            Assert.Contains(Controller.GetErrors(), e => e.Type == Controller.PreparationType.Storage);
        }

        [Fact]
        public void AfterCleanUpInitRunsAgainReportingItsStepsAndDropsTheEarlierError()
        {
            // Collects progress statuses in the order they arrive, first for the failing host and
            // then, after being cleared, for the working one.
            var steps = new List<ElrolixInitStatus>();
            using (var failed = new SdkHost(cfg => cfg.OnInitProgress = p => steps.Add(p.Status), serverUp: false))
            {
                Assert.False(failed.Ready.Success);
                Assert.Equal(Errors.Unknown, failed.Ready.Error.Code);
                // Even a failing init reports DictionariesReady and then Finished, and nothing
                // else.
                Assert.Equal(new[] {ElrolixInitStatus.DictionariesReady, ElrolixInitStatus.Finished}, steps);
            }
            // Disposing the failed host left the controller uninitialized, so the next host can
            // start from scratch.
            Assert.False(Controller.IsInitialized);

            steps.Clear();
            using var host = new SdkHost(cfg => cfg.OnInitProgress = p => steps.Add(p.Status));

            Assert.True(Controller.IsInitialized);
            Assert.True(host.Ready.Success, host.Ready.Error?.Message);
            Assert.Equal(new[] {ElrolixInitStatus.DictionariesReady, ElrolixInitStatus.Finished}, steps);
            // Errors recorded by the failed run are gone after the new init.
            Assert.Empty(Controller.GetErrors());
        }

        [Fact]
        public void AConfigWithoutGameIdOrPublicKeyIsRefusedThroughTheReadyCallback()
        {
            // An empty game id is refused before start-up goes any further, yet the ready callback
            // still answers with Errors.Unknown and a readable message.
            using (var host = new SdkHost(cfg => cfg.ApiGameId = ""))
            {
                Assert.False(host.Ready.Success);
                Assert.Equal(Errors.Unknown, host.Ready.Error.Code);
                Assert.Equal("Please provide Game Id in Config", host.Ready.Error.Message);
                Assert.False(Controller.IsInitialized);
            }

            // A null public key is refused the same way, with its own message.
            using (var host = new SdkHost(cfg => cfg.PublicKey = null))
            {
                Assert.False(host.Ready.Success);
                Assert.Equal("Please provide Game Public Key in Config", host.Ready.Error.Message);
            }
        }

        [Fact]
        public void TheConfigsUserDataOverrideSetsANewProfilesNewUserFlagAndInstallVersion()
        {
            // The override sets IsNewUser and InstallVersion on the profile created at this start.
            using var host = new SdkHost(cfg => cfg.UserDataOverride = new UserDataOverride {IsNewUser = false, InstallVersion = "0.9.1"});

            Assert.False(LiveOps.Profile.GeneralInfo.IsNewUser);
            Assert.Equal("0.9.1", LiveOps.Profile.GeneralInfo.InstallVersion);
        }

        [Fact]
        public void ACdnThatDoesNotAnswerEndsTheLaunchAtTheTimeLimit()
        {
            // A CDN that takes the connection and never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var url = $"http://127.0.0.1:{((IPEndPoint) silent.LocalEndpoint).Port}/";
                var watch = Stopwatch.StartNew();
                using var host = new SdkHost(cfg =>
                {
                    // Every CDN entry is pointed at the silent listener, so no other address can
                    // answer.
                    for (var i = 0; i < Constants.GeneralConstants.CDN_URLS.Length; i++)
                        Constants.GeneralConstants.CDN_URLS[i] = url;
                    // PreInit is set here so the test can check that the time limit turns it back
                    // off.
                    cfg.LaunchTimeLimit = 1;
                    cfg.PreInit = PreInitType.LoadStaticData;
                });

                // Eight seconds allows time beyond the limit, but still catches a launch that
                // waited on the silent socket.
                Assert.True(watch.Elapsed.TotalSeconds < 8, "the launch waited for the CDN");
                Assert.False(host.Ready.Success);
                var error = Controller.GetErrors().Single(e => e.Type == Controller.PreparationType.Storage).Error;
                // A timed-out launch records code -2 with the message "Time limit launch" on the
                // Storage error.
                Assert.Equal(-2, error.Code);
                Assert.Equal("Time limit launch", error.Message);
                // Updates and pre-init are switched off under a time limit.
                Assert.Equal(UpdateType.None, host.Config.UpdateType);
                Assert.Equal(PreInitType.None, host.Config.PreInit);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion throws.
                silent.Stop();
            }
        }

        [Fact]
        public void AfterCleanUpTheLaunchStillLoadingPastItsTimeLimitDoesNotAnswerTheNextInit()
        {
            // Kept outside the config callback so the sleeping object can be destroyed once ready
            // has answered.
            GameObject slow = null;
            using var host = new SdkHost(cfg =>
            {
                cfg.LaunchTimeLimit = 1;
                (slow = new GameObject("slow")).AddComponent<SlowFrames>();
            });
            Assert.False(host.Ready.Success); // answered at the time limit, storage still loading
            // Destroying it restores normal frame speed before the second init.
            Object.Destroy(slow);

            // Cleanup is called directly, while the first launch's storage loading may still be
            // running.
            Controller.CleanUp();
            // A new persistent data path means the second init finds none of the first one's
            // files.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            InitializedResponseData ready = null;
            Controller.Init(new AppConfig {ApiGameId = "g1", PublicKey = "pk", OnReadyCallback = r => ready = r});
            // ready is set only by this config's callback. A successful answer shows the stale
            // launch did not reply in its place.
            SdkHost.RunUntil(() => ready != null);
            Assert.True(ready.Success, ready.Error?.Message);
        }
    }
}
