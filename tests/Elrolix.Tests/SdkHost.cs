using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Elrolix.Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elrolix.Tests
{
    /// <summary>
    /// Plays the engine's and the game's part, as the example does: the server stand-in in-process, the SDK's
    /// URL lists pointed at it, a fresh data folder, then Controller.Init driven by engine frames.
    /// </summary>
    internal sealed class SdkHost : IDisposable
    {
        public readonly StandInServer Server = new StandInServer();
        public readonly AppConfig Config;
        public InitializedResponseData Ready;

        public SdkHost(Action<AppConfig> configure = null, string contentDir = null, string dataDir = null,
            bool serverUp = true)
        {
            EngineLoop.Reset();
            var url = serverUp ? Server.Start(0, contentDir) : "http://127.0.0.1:1/";
            foreach (var hosts in new[] {Constants.GeneralConstants.API_URLS, Constants.GeneralConstants.CDN_URLS, Constants.GeneralConstants.ANAL_URLS})
                for (var i = 0; i < hosts.Length; i++)
                    hosts[i] = url;
            Application.persistentDataPath = dataDir ?? Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            StorePlugin.Install();
            Config = new AppConfig
            {
                ApiGameId = "g1",
                PublicKey = "pk",
                Platform = Constants.Platform.AndroidGooglePlay,
                OnReadyCallback = response => Ready = response,
            };
            configure?.Invoke(Config);
            Controller.Init(Config);
            RunUntil(() => Ready != null, 60);
        }

        /// <summary>Runs engine frames until the condition holds; fails the test after the timeout.</summary>
        public static void RunUntil(Func<bool> done, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for the SDK");
                EngineLoop.RunFrame();
                Thread.Sleep(2);
            }
        }

        /// <summary>Calls an SDK method that answers through a callback and runs frames until it answers.</summary>
        public static T Await<T>(Action<Action<T>> call) where T : class
        {
            T result = null;
            call(r => result = r);
            RunUntil(() => result != null);
            return result;
        }

        /// <summary>Starts the SDK again against the same server, in the given data folder (a fresh one when null).</summary>
        public void Restart(string dataDir = null)
        {
            Controller.CleanUp();
            EngineLoop.Reset();
            Application.persistentDataPath = dataDir ?? Directory.CreateTempSubdirectory("elrolix-test-").FullName;
            Ready = null;
            Controller.Init(Config);
            RunUntil(() => Ready != null, 60);
        }

        public void Dispose()
        {
            Controller.CleanUp();
            Server.Stop();
            EngineLoop.Reset();
        }
    }
}
