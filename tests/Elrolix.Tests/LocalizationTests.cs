/*
 * Tests switching the active language of the localization manager, using the starter offer's name
 * as the text that follows it and checking the listeners told on each switch. Cases cover a switch
 * to Russian, an unknown code falling back to English with pre and after listeners, a listed
 * language whose files were deleted, and a restart on a data folder holding newer English texts.
 * The manager is static, so each test unsubscribes its listeners and, where it switched, sets
 * English again in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using UnityEngine;
using Xunit;
using Texts = Elrolix.Localization.Manager;

namespace Elrolix.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Read through the offer model at each access, so it shows the text of whatever language
        /// is active then.
        /// </summary>
        private static string StarterOfferName => DataManager.GetModelByIxvotraId<GameOffer>("1001").Name.Value;

        [Fact]
        public void SwitchingToRussianChangesTheTextsAndTellsTheListeners()
        {
            using var host = new SdkHost();
            var heard = new List<string>();
            Action<string> listener = code => heard.Add(code + ":" + StarterOfferName);
            // Starts from English so the expected texts hold whatever an earlier test left active.
            Texts.ChangeLocalization("en");
            Assert.Equal("Starter offer", StarterOfferName);
            Texts.SubscribeOnLocalizationChanged(listener);
            try
            {
                Texts.ChangeLocalization("ru");

                Assert.Equal("ru", Texts.ActiveLocaleCode);
                Assert.Equal("Стартовое предложение", StarterOfferName);
                // The listener runs after the switch: it gets the code and already sees the
                // Russian name.
                Assert.Equal(new[] {"ru:Стартовое предложение"}, heard);
                // The choice is kept in the profile, which restores it on the next start.
                Assert.Equal("ru", IxvotraProfileManager.Profile.GeneralInfo.GameLocalization);
            }
            finally
            {
                Texts.UnsubscribeOnLocalizationChanged(listener);
                Texts.ChangeLocalization("en");
            }
        }

        [Fact]
        public void AnUnsupportedLanguageFallsBackToEnglishAndAnotherLanguageCanBeReadWithoutSwitching()
        {
            using var host = new SdkHost();
            var heard = new List<string>();
            Action<string> before = code => heard.Add("pre " + code + ":" + StarterOfferName);
            Action<string> after = code => heard.Add("after " + code + ":" + StarterOfferName);
            Texts.ChangeLocalization("ru");
            Texts.SubscribeOnPreLocalizationChanged(before);
            Texts.SubscribeOnAfterLocalizationChanged(after);
            try
            {
                // "xx" is not a language of the content, so both listeners get "en", the code
                // actually switched to, not the one asked for.
                Texts.ChangeLocalization("xx");

                // Pre listeners still see the old texts, after listeners the new ones.
                Assert.Equal(new[] {"pre en:Стартовое предложение", "after en:Starter offer"}, heard);
                Assert.Equal("en", Texts.ActiveLocaleCode);
                // Passing a code reads that language without changing the active one.
                Assert.Equal("Стартовое предложение", Texts.Get("offer.starter.name", "ru"));
                Assert.Equal("Starter offer", StarterOfferName);
                Assert.Equal("no.such.key", Texts.Get("no.such.key"));
            }
            finally
            {
                Texts.UnsubscribeOnPreLocalizationChanged(before);
                Texts.UnsubscribeOnAfterLocalizationChanged(after);
                Texts.ChangeLocalization("en");
            }
        }

        [Fact]
        public void AListedLanguageWhoseFileIsMissingFallsBackToTheEnglishAlreadyRead()
        {
            using var host = new SdkHost();
            Texts.ChangeLocalization("en");
            // Deletes every saved file whose name starts with "ru" from the SDK's data folder,
            // while the content still lists Russian.
            foreach (var file in Directory.GetFiles(Application.persistentDataPath, "ru*", SearchOption.AllDirectories))
                File.Delete(file);
            var heard = new List<string>();
            Action<string> listener = heard.Add;
            Texts.SubscribeOnLocalizationChanged(listener);
            try
            {
                Texts.ChangeLocalization("ru");

                // The listener hears "en": the switch ends on the English texts already in memory.
                Assert.Equal(new[] {"en"}, heard);
                Assert.Equal("Starter offer", StarterOfferName);
            }
            finally
            {
                Texts.UnsubscribeOnLocalizationChanged(listener);
            }
        }

        [Fact]
        public void AfterARestartOnAFolderHoldingNewerTextsTheActiveLanguageHasThem()
        {
            using var content = new ContentCopy();
            var texts = Path.Combine(content.Dir, "localization", "g1", "main");
            // en_v2 differs from en_v1 only where "Coins" becomes "Gold coins".
            File.WriteAllText(Path.Combine(texts, "en_v2.json"),
                File.ReadAllText(Path.Combine(texts, "en_v1.json")).Replace("\"Coins\"", "\"Gold coins\""));
            var versions = Path.Combine(content.Dir, "entities", "g1", "main", "versions.json");
            // Rewrites the English entry of versions.json by exact text, so the spacing of
            // "\"en\": { \"v\": N }" must match the file.
            void EnglishVersion(int from, int to) =>
                File.WriteAllText(versions, File.ReadAllText(versions).Replace($"\"en\": {{ \"v\": {from} }}", $"\"en\": {{ \"v\": {to} }}"));
            EnglishVersion(1, 2);
            using var host = new SdkHost(contentDir: content.Dir);
            // Kept so the last restart can return to the folder this start filled with the v2
            // texts.
            var newerTexts = Application.persistentDataPath;

            // Another folder gets the older texts; then the first one, already holding the newer, starts again.
            EnglishVersion(2, 1);
            host.Restart();
            // The server lists v1 again, so this start has the English of v1.
            Assert.Equal("Coins", Texts.Get("item.coins"));
            EnglishVersion(1, 2);
            // The server lists v2 again, so the v2 texts already stored in that folder match the
            // listing.
            host.Restart(newerTexts);

            Assert.Equal("Gold coins", Texts.Get("item.coins", "en"));
            Assert.Equal("Gold coins", Texts.Get("item.coins"));
        }
    }
}
