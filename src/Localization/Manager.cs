/*
 * Keeps the active language code and its key-to-text table, and answers text lookups for it or for
 * any other language on request. Language files come from Storage as JSON, are parsed into
 * Localization objects and cached by code in loadedLocalizations. OnLocalizationChanged picks the
 * code, falls back to "en" when the code is unsupported or has no file, swaps the active table and
 * raises the pre, main and after callbacks in that order. Until a language has been applied the
 * active table is null and Get returns the key itself. A data update for a code drops its cached
 * entry and reapplies it if it is active.
 */
using System;
using System.Collections.Generic;
using Elrolix.Dictionaries;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Localization
{
    [Preserve(AllMembers = true)]
    public static class Manager
    {
        /// <summary>
        /// Shape of the meta block in a language file; the short JSON name "l" holds the language.
        /// </summary>
        public class LocalizationsMeta
        {
            [JsonProperty("l")] public readonly string Language;
        }

        public class Localization
        {
            [JsonProperty("meta")] public readonly LocalizationsMeta Meta;
            /// <summary>
            /// Maps each key to its translated text; on a switch this dictionary becomes the active
            /// table.
            /// </summary>
            [JsonProperty("objects")] public readonly Dictionary<string, string> Objects;
        }

        /// <summary>
        /// Parsed files by language code; entries are added on first use by either lookup path and
        /// removed by Init or by an update for that code.
        /// </summary>
        private static Dictionary<string, Localization> loadedLocalizations = new Dictionary<string, Localization>();
        private static Action<string> onLocalizationChanged;
        private static Action<string> onPreLocalizationChanged;
        private static Action<string> onAfterLocalizationChanged;
        /// <summary>
        /// When set, replaces the normal lookup in Get(key) entirely, including the fallback to the
        /// key.
        /// </summary>
        private static Func<string, string> onLocalizationRequested;
        
        private static string _activeLocale;
        public static string ActiveLocaleCode => _activeLocale;

        /// <summary>
        /// Points at the Objects of the applied language's file; stays null until a language with a
        /// file has been applied.
        /// </summary>
        private static Dictionary<string, string> _activeVocabulary;

        private static bool _inited = false;
        
        internal static void Init()
        {
            // The cache is cleared and the language applied again on every call, so a new start
            // reads the texts it loaded; the subscription below is made only once.
            loadedLocalizations.Clear();
            
            if (!_inited)
                DataLoader.onLocalizationWasUpdated += OnLocalizationWasUpdated;
            _inited = true;
            // The language saved in the profile wins over the device language; a null anywhere
            // along that chain falls back to GetLocalization.
            OnLocalizationChanged(Data.SmartObjects.IxvotraProfileManager.UserData?.Profile?.GeneralInfo?.GameLocalization ??
                                  GetLocalization());
        }
        
        private static void OnLocalizationWasUpdated(string code)
        {
            // Removing the entry makes the next use read and parse the updated file from Storage.
            if (loadedLocalizations.ContainsKey(code))
                loadedLocalizations.Remove(code);
            
            // Only the active language is reapplied at once; other codes are reloaded on their
            // next lookup.
            if (_activeLocale == code)
                OnLocalizationChanged(code);
        }
        
        public static Dictionary<string, UNLocalizationInfo.LanguageInfo> GetAllAvailableLanguages()
        {
            return Storage.GetAllAvailableLanguages();
        }

        private static string GetStringLocalized(string key)
        {
            string value = null;
            // True only when the table exists and holds the key; a null table and a missing key
            // both give null, which Get turns into the key.
            return _activeVocabulary?.TryGetValue(key, out value) == true ? value : null;
        }
        
        private static string GetStringLocalized(string key, string localizationCode)
        {
            string value = null;
            // A cached entry is used as is; if it lacks the key the result is null and Storage is
            // not read again.
            if (loadedLocalizations.TryGetValue(localizationCode, out var localization))
            {
                if (localization?.Objects?.TryGetValue(key, out value) == true)
                    return value;
            }
            else
            {
                var localizationStr = Storage.GetLocalization(localizationCode);
                // An empty or missing file is not cached, so each later lookup for that code asks
                // Storage again.
                if (!string.IsNullOrEmpty(localizationStr))
                {
                    localization = JsonConvert.DeserializeObject <Localization> (localizationStr);
                    loadedLocalizations.Add(localizationCode, localization);
                    if (localization?.Objects?.TryGetValue(key, out value) == true)
                        return value;
                } 
            }
            
            return null;
        }

        public static void OverloadLocalizationRequests(Func<string, string> newMethod)
        {
            // Passing null restores the normal lookup.
            onLocalizationRequested = newMethod;
        }
        
        public static string Get(string key)
        {
            // The override receives the key even when no language is loaded, and its result is
            // returned even if it is null.
            if (onLocalizationRequested != null)
                return onLocalizationRequested(key);
            
            return GetStringLocalized(key) ?? key;
        }
        
        public static string Get(string key, string languageCode)
        {
            // Leaves the active language and table untouched; e.g. Get("k", "de") loads and caches
            // that file if needed and returns "k" when the key is absent.
            return GetStringLocalized(key, languageCode) ?? key;
        }
        
        public static void SubscribeOnLocalizationChanged(Action<string> callback)
        {
            onLocalizationChanged += callback;
        }
        
        public static void UnsubscribeOnLocalizationChanged(Action<string> callback)
        {
            onLocalizationChanged -= callback;
        }
        
        public static void SubscribeOnPreLocalizationChanged(Action<string> callback)
        {
            onPreLocalizationChanged += callback;
        }
        
        public static void UnsubscribeOnPreLocalizationChanged(Action<string> callback)
        {
            onPreLocalizationChanged -= callback;
        }
        
        public static void SubscribeOnAfterLocalizationChanged(Action<string> callback)
        {
            onAfterLocalizationChanged += callback;
        }
        
        public static void UnsubscribeOnAfterLocalizationChanged(Action<string> callback)
        {
            onAfterLocalizationChanged -= callback;
        }
 
        public static void ChangeLocalization(string localizationCode)
        {
            // The code passed may not be the one applied; subscribers receive the code actually
            // used.
            OnLocalizationChanged(localizationCode);
        }

        /**
         * Get system localization code for using with elrolix and system
         * 
         * @return normal language locale 
         */
        internal static string GetLocalization()
        {
            // Device languages without a code of their own map to "en".
            return UnityLocaleToNormal(Application.systemLanguage);
        }

        private static void OnLocalizationChanged(string localizationCode)
        {
            var languages = GetAllAvailableLanguages();
            // A null language list also counts as unsupported, so in that case every code falls
            // back to "en".
            if (languages == null || !languages.ContainsKey(localizationCode))
            {
                IxvotraLogger.Warning("No support for the selected localization: " + localizationCode +
                             ", switching to English.");
                localizationCode = "en";
            }

            // Set before the file is read, so a missing file below overwrites it with "en".
            _activeLocale = localizationCode;

            // A cached file is reused; only the first switch to a code reads and parses it.
            if (!loadedLocalizations.TryGetValue(localizationCode, out var localization))
            {
                var localizationStr = Storage.GetLocalization(localizationCode);
                // The code is supported but has no file: retry once with English. If English is
                // missing too, localization stays null and the active table becomes null.
                if (string.IsNullOrEmpty(localizationStr))
                {
                    IxvotraLogger.Warning("Lacalization file wasn't found " + localizationCode);
                    localizationCode = _activeLocale = "en";
                    localizationStr = Storage.GetLocalization(localizationCode);
                }
                
                if (!string.IsNullOrEmpty(localizationStr))
                {
                    localization = JsonConvert.DeserializeObject <Localization> (localizationStr);
                    // The code may have turned into "en", which can already be cached; the indexer
                    // overwrites that entry where Add would throw.
                    loadedLocalizations[localizationCode] = localization;
                } 
            }
            
            // Pre subscribers run while the old table is still active; main and after subscribers
            // see the new one, so Get called inside them returns the new language's text.
            onPreLocalizationChanged?.Invoke(localizationCode);
            _activeVocabulary = localization?.Objects;
            onLocalizationChanged?.Invoke(localizationCode);
            onAfterLocalizationChanged?.Invoke(localizationCode);
        }

        internal static Models.Core.Language GetSystemLanguage()
        {
            // Compares the device language's enum name with each Language.Name in the core data;
            // returns null when none matches.
            return FindLanguageByName(Application.systemLanguage.ToString());
        }
        
        private static Models.Core.Language FindLanguageByName(string name)
        {
            foreach (var lan in DataManager.Core.Languages)
            {
                if (lan.Name == name)
                    return lan;
            }

            return null;
        }

        /**
         * Get system localization code (for the game truly supported languages)
         * 
         * @return game language code 
         */
        public static string GetSystemLanguageCode()
        {
            // Same mapping as GetLocalization, exposed publicly.
            return UnityLocaleToNormal(Application.systemLanguage);
        }

        private static string UnityLocaleToNormal(SystemLanguage language)
        {
            // Languages with their own case return their code; the grouped ones below and any
            // value not listed at all end at "en", and only the unlisted ones are logged first.
            // E.g. Catalan gives "en" with no log.
            switch (language)
            {
                case SystemLanguage.Arabic: return "ar";
                case SystemLanguage.Bulgarian: return "bg";
                case SystemLanguage.Czech: return "cz";
                case SystemLanguage.Danish: return "da";
                case SystemLanguage.Dutch: return "nl";
                case SystemLanguage.English: return "en";
                case SystemLanguage.Finnish: return "fi";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Greek: return "el";
                case SystemLanguage.Hungarian: return "hu";
                case SystemLanguage.Italian: return "it";
                case SystemLanguage.Japanese: return "ja";
                case SystemLanguage.Korean: return "ko";
                case SystemLanguage.Norwegian: return "no";
                case SystemLanguage.Polish: return "pl";
                case SystemLanguage.Portuguese: return "pt";
                case SystemLanguage.Romanian: return "ro";
                case SystemLanguage.Russian: return "ru";
                case SystemLanguage.Spanish: return "es";
                case SystemLanguage.Swedish: return "sv";
                case SystemLanguage.Thai: return "th";
                case SystemLanguage.Turkish: return "tr";
                case SystemLanguage.Ukrainian: return "uk";
                case SystemLanguage.Vietnamese: return "vn";
                case SystemLanguage.ChineseSimplified: return "zh-CN";
                case SystemLanguage.ChineseTraditional: return "zh-TW";

                // Known languages without a code of their own return "en" without logging.
                case SystemLanguage.Afrikaans:
                case SystemLanguage.Basque:
                case SystemLanguage.Belarusian:
                case SystemLanguage.Catalan:
                case SystemLanguage.Chinese:
                case SystemLanguage.Estonian:
                case SystemLanguage.Faroese:
                case SystemLanguage.Hebrew:
                case SystemLanguage.Icelandic:
                case SystemLanguage.Indonesian:
                case SystemLanguage.Latvian:
                case SystemLanguage.Lithuanian:
                case SystemLanguage.Slovak:
                case SystemLanguage.Slovenian:
                case SystemLanguage.SerboCroatian:
                case SystemLanguage.Unknown:
                    break;
                
                default:
                    // Logged at two levels before the English fallback.
                    IxvotraLogger.Critical("No language: language => " + language.ToString(), false);
                    IxvotraLogger.Warning("No language: language => " + language.ToString());
                    break;
            }

            return "en";
        }
    }
}
