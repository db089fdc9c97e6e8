using System;
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Xunit;
using Texts = Elrolix.Localization.Manager;

namespace Elrolix.Tests
{
    public class LocalizationTests
    {
        private static string StarterOfferName => DataManager.GetModelByIxvotraId<GameOffer>("1001").Name.Value;

        [Fact]
        public void SwitchingToRussianChangesTheTextsAndTellsTheListeners()
        {
            using var host = new SdkHost();
            var heard = new List<string>();
            Action<string> listener = code => heard.Add(code + ":" + StarterOfferName);
            Texts.ChangeLocalization("en");
            Assert.Equal("Starter offer", StarterOfferName);
            Texts.SubscribeOnLocalizationChanged(listener);
            try
            {
                Texts.ChangeLocalization("ru");

                Assert.Equal("ru", Texts.ActiveLocaleCode);
                Assert.Equal("Стартовое предложение", StarterOfferName);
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
                Texts.ChangeLocalization("xx");

                // Pre listeners still see the old texts, after listeners the new ones.
                Assert.Equal(new[] {"pre en:Стартовое предложение", "after en:Starter offer"}, heard);
                Assert.Equal("en", Texts.ActiveLocaleCode);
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
    }
}
