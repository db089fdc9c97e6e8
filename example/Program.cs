// The short example: the engine's frame loop and a game script that starts the SDK against the server stand-in.
using System;
using System.IO;
using System.Threading;
using Elrolix;
using UnityEngine;

internal static class Program
{
    /// <summary>Args: server base URL (or ELROLIX_SERVER_URL), then an optional data folder (default: a new temp folder).</summary>
    private static int Main(string[] args)
    {
        var url = args.Length > 0 ? args[0] : System.Environment.GetEnvironmentVariable("ELROLIX_SERVER_URL");
        if (string.IsNullOrEmpty(url))
        {
            Console.Error.WriteLine("usage: Example <server base URL>   (or set ELROLIX_SERVER_URL)");
            return 2;
        }

        // The engine's part: where the SDK's hosts are and where the game keeps its files.
        foreach (var hosts in new[] {Constants.GeneralConstants.API_URLS, Constants.GeneralConstants.CDN_URLS, Constants.GeneralConstants.ANAL_URLS})
            for (var i = 0; i < hosts.Length; i++)
                hosts[i] = url;
        Application.persistentDataPath = args.Length > 1 ? args[1] : Directory.CreateTempSubdirectory("elrolix-example-").FullName;

        // The game's part, run from within the engine's loop: add the store plugin, start the SDK, wait for it.
        EngineLoop.RunFrame();
        Elrolix.Stubs.StorePlugin.Install();
        InitializedResponseData result = null;
        Controller.Init(new AppConfig
        {
            ApiGameId = "g1",
            PublicKey = "pk",
            Platform = Constants.Platform.AndroidGooglePlay,
            OnReadyCallback = response => result = response
        });
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (result == null && DateTime.UtcNow < deadline)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(15);
        }
        if (result == null)
        {
            Console.WriteLine("no ready callback within 60 s");
            return 1;
        }

        // A game keeps running frames: events start their offers on the frames after ready.
        for (var i = 0; i < 20; i++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(15);
        }

        Console.WriteLine(result.Success
            ? "ready, deploy version " + result.DeployVersion
            : $"ready with error {result.Error?.Code}: {result.Error?.Message}");
        foreach (var offer in LiveOps.GameOffers.GetActiveOffers() ?? Array.Empty<Elrolix.Data.SmartObjects.OfferInfo>())
            Console.WriteLine($"offer {offer.GameOffer?.IxvotraId}: {offer.GameOffer?.Name}");
        foreach (var group in LiveOps.GameOffers.GetActiveOfferGroups() ?? Array.Empty<Elrolix.Data.SmartObjects.OfferGroupInfo>())
            Console.WriteLine($"offer group {group.GameOfferGroup?.IxvotraId}: {group.GameOfferGroup?.Name}");
        foreach (var gameEvent in LiveOps.GameEvents.GetActiveEvents() ?? Array.Empty<Elrolix.Data.SmartObjects.EventInfo>())
            Console.WriteLine($"event {gameEvent.GameEvent?.IxvotraId}: {gameEvent.GameEvent?.Name}");
        foreach (var page in LiveOps.Store.DefaultStore?.ActivePages ?? new System.Collections.Generic.List<Elrolix.Models.LiveOps.Store.Page>())
            Console.WriteLine($"store page {page.IxvotraId}: {page.Name}");
        return result.Success ? 0 : 1;
    }
}
