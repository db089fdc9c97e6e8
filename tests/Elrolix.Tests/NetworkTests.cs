/*
 * Exercises the SDK's network layer end to end against the server run by SdkHost. It covers which
 * log levels become error reports, what the download start and finish hooks receive, failover from
 * an unanswering mirror to the next one, refusal of cloud storage calls before sign-in, and that a
 * PATCH request keeps its verb. Each test builds its own SdkHost in a using block and pumps the
 * engine loop with SdkHost.RunUntil until the condition it waits on holds. The hook tests set the
 * static Callbacks fields and clear them in finally, so a failed assertion does not leave hooks
 * attached for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Elrolix.Stubs;
using Xunit;

namespace Elrolix.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Loopback URL that the mirror test writes into the first CDN and API slots; that test
        /// expects every request sent here to fail and be retried on the next URL.
        /// </summary>
        private const string DeadUrl = "http://127.0.0.1:1/";

        [Fact]
        public void ACriticalLogReachesTheServersErrorEndpointAndAWarningDoesNot()
        {
            using var host = new SdkHost();
            // Guid suffixes make each message unique, so the searches of the server's report list
            // match only the reports this test sent.
            var warning = "warning " + Guid.NewGuid();
            var critical = "critical " + Guid.NewGuid();

            IxvotraLogger.Warning(warning);
            IxvotraLogger.Critical(critical);
            // Reports go out one at a time in order, so once the next one has arrived, every copy of the
            // first has too.
            IxvotraLogger.Critical("next");
            // Waiting on this last report rather than on the critical one means the check that no
            // warning arrived is not made while a warning could still be on its way.
            SdkHost.RunUntil(() => host.Server.ErrorReports.Any(r => (string) r["message"] == "next"));

            // Assert.Single also fails on duplicates, so the critical message must be reported
            // exactly once, with the game id and public key in the report.
            var report = Assert.Single(host.Server.ErrorReports, r => (string) r["message"] == critical);
            Assert.Equal("g1", (string) report["game_id"]);
            Assert.Equal("pk", (string) report["public_key"]);
            // The platform field is compared as an int, so the report carries the enum's numeric
            // value rather than its name.
            Assert.Equal((int) Constants.Platform.AndroidGooglePlay, (int) report["platform"]);
            Assert.DoesNotContain(host.Server.ErrorReports, r => (string) r["message"] == warning);
        }

        [Fact]
        public void TheNetworkHooksSeeCdnAndApiRequestsButNotErrorReports()
        {
            var started = new List<Callbacks.NetworkDownloadInfo>();
            var finished = new List<Callbacks.NetworkDownloadCompletedInfo>();
            // The method groups are assigned straight to the static hooks, so every request made
            // while the host starts up, including sign-in and content fetches, lands in these
            // lists.
            Callbacks.OnNetworkDownloadStarted = started.Add;
            Callbacks.OnNetworkDownloadFinished = finished.Add;
            try
            {
                using var host = new SdkHost();
                IxvotraLogger.Critical("reported without hooks");
                // The report is awaited only so that the start-up requests are over before the
                // lists are read; the last assertion then shows no request with /event/ in its
                // path went through the start hook.
                SdkHost.RunUntil(() => host.Server.ErrorReports.Any(r => (string) r["message"] == "reported without hooks"));

                const string settings = "settings/g1/settings.json";
                var start = Assert.Single(started, i => i.RelativePath == settings);
                Assert.True(start.IsCDNRequest);
                Assert.Equal(host.Server.BaseUrl, start.Domain);
                // Url is checked as the plain concatenation of Domain and the relative path.
                Assert.Equal(host.Server.BaseUrl + settings, start.Url);
                var done = Assert.Single(finished, i => i.RelativePath == settings);
                Assert.True(done.Success);
                Assert.Equal(200, done.Code);
                Assert.Equal(1, done.Attempts);
                // DataSize must equal the UTF-8 byte count of the served file, not its character
                // count.
                Assert.Equal(Encoding.UTF8.GetByteCount(File.ReadAllText(Path.Combine(StandInServer.DefaultContentDir, settings))),
                    done.DataSize);

                // Sign-in also passes through the hooks, but as an API request, so IsCDNRequest is
                // false.
                var signIn = Assert.Single(finished, i => i.RelativePath == "/v2/auth/device");
                Assert.False(signIn.IsCDNRequest);
                Assert.True(signIn.Success);
                Assert.DoesNotContain(started, i => i.RelativePath.Contains("/event/"));
            }
            finally
            {
                Callbacks.OnNetworkDownloadStarted = null;
                Callbacks.OnNetworkDownloadFinished = null;
            }
        }

        [Fact]
        public void WhenTheFirstMirrorDoesNotAnswerTheNextOneServesAndStaysInUse()
        {
            var started = new List<Callbacks.NetworkDownloadInfo>();
            var finished = new List<Callbacks.NetworkDownloadCompletedInfo>();
            Callbacks.OnNetworkDownloadStarted = started.Add;
            Callbacks.OnNetworkDownloadFinished = finished.Add;
            try
            {
                // The lambda ignores cfg and overwrites the first entries of the static URL
                // arrays, so the very first CDN and API requests go to the dead URL.
                using var host = new SdkHost(cfg =>
                {
                    Constants.GeneralConstants.CDN_URLS[0] = DeadUrl;
                    Constants.GeneralConstants.API_URLS[0] = DeadUrl;
                });

                // Start-up must still succeed and produce a user id, which needs failover on both
                // the CDN and the API side.
                Assert.True(host.Ready.Success, host.Ready.Error?.Message);
                Assert.False(string.IsNullOrEmpty(Auth.GetUserId()));
                foreach (var first in new[] {"settings/g1/settings.json", "/v2/auth/device"})
                {
                    // Each first request is started twice, on the dead URL and then on the server,
                    // yet finishes once with Attempts 2 and the server's domain, so the finish
                    // hook fires only for the final outcome.
                    Assert.Equal(new[] {DeadUrl, host.Server.BaseUrl},
                        started.Where(i => i.RelativePath == first).Select(i => i.Domain));
                    var done = Assert.Single(finished, i => i.RelativePath == first);
                    Assert.True(done.Success);
                    Assert.Equal(host.Server.BaseUrl, done.Domain);
                    Assert.Equal(2, done.Attempts);
                }

                // Later requests start from the mirror that answered.
                Assert.Equal(new[] {host.Server.BaseUrl},
                    started.Where(i => i.RelativePath == "entities/g1/main/versions.json").Select(i => i.Domain));
            }
            finally
            {
                Callbacks.OnNetworkDownloadStarted = null;
                Callbacks.OnNetworkDownloadFinished = null;
            }
        }

        [Fact]
        public void CloudStorageCallsAreRefusedWithNoAccessTokenUntilSignIn()
        {
            // AutoLogin false leaves the host without a session, so storage calls have no access
            // token to send.
            using var host = new SdkHost(cfg => cfg.AutoLogin = false);
            Assert.False(Auth.IsAuthorized());

            // Await runs the call and returns the response handed to its callback.
            var refused = SdkHost.Await<ResponseData>(cb => Storage.Delete("notes", cb));
            Assert.False(refused.Success);
            Assert.Equal(Errors.NoAccessToken, refused.Error.Code);
            // Load is refused with the same code, so the token check covers reads as well as
            // writes.
            var load = SdkHost.Await<LoadMultipleResponseData<string>>(cb => Storage.Load<string>("notes", cb));
            Assert.Equal(Errors.NoAccessToken, load.Error.Code);

            // WithDeviceId is passed as the method group that takes the callback; once it succeeds
            // the same Delete goes through.
            var signIn = SdkHost.Await<API.Auth.AuthResponseData>(Auth.WithDeviceId);
            Assert.True(signIn.Success, signIn.Error?.Message);
            var deleted = SdkHost.Await<ResponseData>(cb => Storage.Delete("notes", cb));
            Assert.True(deleted.Success, deleted.Error?.Message);
        }

        [Fact]
        public void APatchRequestGoesOutAsPatch()
        {
            using var host = new SdkHost();
            var lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Every request line the server logs is collected, so the verb actually sent can be
            // checked.
            host.Server.Log = lines.Enqueue;
            var answered = false;
            // The request is built directly with a one-URL RequestsConfig; the callback only sets
            // answered, so the reply's content is not checked.
            new API.ElrolixApiRequest("/v1/saves", new Dictionary<string, object>(),
                new WebUtils.RequestsConfig(new[] {host.Server.BaseUrl}, 10, 1), (_, _) => answered = true, API.RequestType.API).Patch();
            SdkHost.RunUntil(() => answered);
            // The space after the path stops a longer path with the same prefix from matching.
            Assert.Contains(lines, l => l.StartsWith("PATCH /v1/saves "));
        }
    }
}
