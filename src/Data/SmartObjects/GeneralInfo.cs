/*
 * Holds the user's identity, session counters and progress values and mirrors each of them into
 * the storage cache. Every property follows one pattern: the setter stores the value, returns
 * early when nothing changed, and otherwise pushes it to the cache under _path plus the property
 * name. AddAllParamsToCache registers that same key with a setter that converts the raw cache
 * value back. UpdateInfo runs on load, fills the values only the first run sets and starts a
 * session. OnPause refreshes the time since install when the game resumes.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.Data.SmartObjects
{
    /// <summary>
    /// General per-user state: ids, session and time counters, traffic attribution, progress and
    /// localization. ProfileId, TimeSinceInstall and TimeSincePurchase are worked out again on
    /// every load (UserData.InitProfile), so they are cached but not saved.
    /// </summary>
    internal class GeneralInfo : BaseData
    {
        /// <summary>
        /// These saved fields are changed only through their properties, so each change goes
        /// through UpdateValue and the cache.
        /// </summary>
        [JsonProperty] private string deviceId;
        [JsonProperty] private string customId;
        [JsonProperty] private string country;
        [JsonProperty] private string gameLocalization;
        [JsonProperty] private string installVersion;
        [JsonProperty] private int firstLoginTime;
        [JsonProperty] private int currentDay;
        [JsonProperty] private int session;
        [JsonProperty] private int playTime;
        [JsonProperty] private bool isNewUser;
        [JsonProperty] private bool dontDisturb;
        [JsonProperty] private int level;
        [JsonProperty] private int tutorialStep;
        [JsonProperty] private string trafficSource;
        [JsonProperty] private string trafficCampaign;

        /// <summary>
        /// Their setters compare and assign directly instead of calling UpdateValue, so a change
        /// only updates the cache.
        /// </summary>
        private string profileId;
        private int timeSinceInstall;
        private int timeSincePurchase;

        [JsonIgnore] public string ProfileId
        {
            get => profileId;
            set
            {
                if (profileId == value) return;
                profileId = value;
                _cache?.UpdateStorageValue(_path + nameof(ProfileId), profileId);
            }
        }

        [JsonIgnore] public int TimeSinceInstall
        {
            get => timeSinceInstall;
            set
            {
                if (timeSinceInstall == value) return;
                timeSinceInstall = value;
                _cache?.UpdateStorageValue(_path + nameof(TimeSinceInstall), timeSinceInstall);
            }
        }

        /// <summary>
        /// -1 while the user has never paid.
        /// </summary>
        [JsonIgnore] public int TimeSincePurchase
        {
            get => timeSincePurchase;
            set
            {
                if (timeSincePurchase == value) return;
                timeSincePurchase = value;
                _cache?.UpdateStorageValue(_path + nameof(TimeSincePurchase), timeSincePurchase);
            }
        }

        /// <summary>
        /// Private setter: the device id is set only in UpdateInfo, or by the cache through the
        /// setter AddAllParamsToCache registers.
        /// </summary>
        [JsonIgnore] public string DeviceId
        {
            get => deviceId;
            private set
            {
                if (!UpdateValue(ref deviceId, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(DeviceId), deviceId);
            }
        }

        [JsonIgnore] public string CustomId
        {
            get => customId;
            set
            {
                if (!UpdateValue(ref customId, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(CustomId), customId);
            }
        }

        [JsonIgnore] public string Country
        {
            get => country;
            set
            {
                if (!UpdateValue(ref country, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Country), country);
            }
        }

        [JsonIgnore] public string GameLocalization
        {
            get => gameLocalization;
            set
            {
                if (!UpdateValue(ref gameLocalization, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(GameLocalization), gameLocalization);
            }
        }

        [JsonIgnore] public string InstallVersion
        {
            get => installVersion;
            private set
            {
                if (!UpdateValue(ref installVersion, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(InstallVersion), installVersion);
            }
        }

        /// <summary>
        /// Server time of the first session; 0 until the profile has been started once.
        /// </summary>
        [JsonIgnore] public int FirstLoginTime
        {
            get => firstLoginTime;
            private set
            {
                if (!UpdateValue(ref firstLoginTime, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(FirstLoginTime), firstLoginTime);
            }
        }

        /// <summary>
        /// The admin day the profile last moved to (IxvotraProfile.OnDayChanged).
        /// </summary>
        [JsonIgnore] public int CurrentDay
        {
            get => currentDay;
            internal set
            {
                if (!UpdateValue(ref currentDay, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(CurrentDay), currentDay);
            }
        }

        /// <summary>
        /// Number of the current session, counted from 1.
        /// </summary>
        [JsonIgnore] public int Session
        {
            get => session;
            private set
            {
                if (!UpdateValue(ref session, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Session), session);
            }
        }

        /// <summary>
        /// Seconds played. It grows every second, so the change may wait for the next cloud save.
        /// </summary>
        [JsonIgnore] public int PlayTime
        {
            get => playTime;
            set
            {
                if (!UpdateValue(ref playTime, value, true)) return;
                _cache?.UpdateStorageValue(_path + nameof(PlayTime), playTime);
            }
        }

        [JsonIgnore] public bool IsNewUser
        {
            get => isNewUser;
            set
            {
                if (!UpdateValue(ref isNewUser, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(IsNewUser), isNewUser);
            }
        }

        [JsonIgnore] public bool DontDisturb
        {
            get => dontDisturb;
            set
            {
                if (!UpdateValue(ref dontDisturb, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(DontDisturb), dontDisturb);
            }
        }

        [JsonIgnore] public int Level
        {
            get => level;
            set
            {
                if (!UpdateValue(ref level, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(Level), level);
            }
        }

        [JsonIgnore] public int TutorialStep
        {
            get => tutorialStep;
            set
            {
                if (!UpdateValue(ref tutorialStep, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(TutorialStep), tutorialStep);
            }
        }

        [JsonIgnore] public string TrafficSource
        {
            get => trafficSource;
            set
            {
                if (!UpdateValue(ref trafficSource, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(TrafficSource), trafficSource);
            }
        }

        [JsonIgnore] public string TrafficCampaign
        {
            get => trafficCampaign;
            set
            {
                if (!UpdateValue(ref trafficCampaign, value)) return;
                _cache?.UpdateStorageValue(_path + nameof(TrafficCampaign), trafficCampaign);
            }
        }

        /// <summary>
        /// Example: a server time of 1,000,600 and a FirstLoginTime of 1,000,000 give 600 seconds.
        /// While FirstLoginTime is still 0 the result is the whole server time, which is why
        /// OnPause checks it first.
        /// </summary>
        public int GetTimeSinceInstallNow()
        {
            return (int) IxvotraTime.GetServerTime() - FirstLoginTime;
        }

        /// <summary>
        /// Runs when the profile is loaded. lastSession is the update time the profile was saved
        /// with before, 0 for a profile never saved: only that one belongs to a new user, and its
        /// first login, install version and device are recorded. Every load starts a session.
        /// </summary>
        public void UpdateInfo(int lastSession)
        {
            // An IsNewUser value in the app config's user data override wins. Without one, only
            // lastSession 0 gives true.
            IsNewUser = (Controller.Config as AppConfig)?.UserDataOverride?.IsNewUser ?? lastSession == 0;
            // The zero check makes this run once per profile, so it records the app version
            // current at the first launch unless the override supplies another.
            if (FirstLoginTime == 0)
            {
                FirstLoginTime = (int) IxvotraTime.GetServerTime();
                InstallVersion = (Controller.Config as AppConfig)?.UserDataOverride?.InstallVersion ?? UnityEngine.Application.version;
            }

            // Once a device id is saved, it is never replaced here.
            if (string.IsNullOrEmpty(DeviceId))
                DeviceId = UnityUtils.GetUniqId();

            // Only a non-empty country from the API replaces the stored one, so an empty result
            // keeps the last known value.
            if (!string.IsNullOrEmpty(API.ElrolixApi._lastCountry))
                Country = API.ElrolixApi._lastCountry;

            StartNewSession();
        }

        /// <summary>
        /// Reads and writes through the private setter, so the new count goes through UpdateValue
        /// and the cache; a new profile's first load moves it from 0 to 1.
        /// </summary>
        public void StartNewSession()
        {
            Session++;
        }

        /// <summary>
        /// On resume the time since install is brought up to date at once, so conditions on it
        /// see the time spent away without waiting for the next play-time tick.
        /// </summary>
        public void OnPause(bool paused)
        {
            // Nothing changes on pause, or on a profile with no recorded first login.
            if (!paused && FirstLoginTime > 0)
                TimeSinceInstall = GetTimeSinceInstallNow();
        }

        /// <summary>
        /// Registers every value, including the unsaved ones. Strings are cast directly, so a cache
        /// value must be a string or null. Numbers are converted through Utils.ToInt and flags
        /// through Convert.ToBoolean.
        /// </summary>
        protected override void AddAllParamsToCache(string path, IInternalStorageCache cache)
        {
            base.AddAllParamsToCache(path, cache);
            AddCachedItem(path + nameof(ProfileId), profileId, newValue => ProfileId = (string) newValue, cache);
            AddCachedItem(path + nameof(TimeSinceInstall), timeSinceInstall, newValue => TimeSinceInstall = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(TimeSincePurchase), timeSincePurchase, newValue => TimeSincePurchase = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(DeviceId), deviceId, newValue => DeviceId = (string) newValue, cache);
            AddCachedItem(path + nameof(CustomId), customId, newValue => CustomId = (string) newValue, cache);
            AddCachedItem(path + nameof(Country), country, newValue => Country = (string) newValue, cache);
            AddCachedItem(path + nameof(GameLocalization), gameLocalization, newValue => GameLocalization = (string) newValue, cache);
            AddCachedItem(path + nameof(InstallVersion), installVersion, newValue => InstallVersion = (string) newValue, cache);
            AddCachedItem(path + nameof(FirstLoginTime), firstLoginTime, newValue => FirstLoginTime = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(CurrentDay), currentDay, newValue => CurrentDay = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(Session), session, newValue => Session = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(PlayTime), playTime, newValue => PlayTime = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(IsNewUser), isNewUser, newValue => IsNewUser = Convert.ToBoolean(newValue), cache);
            AddCachedItem(path + nameof(DontDisturb), dontDisturb, newValue => DontDisturb = Convert.ToBoolean(newValue), cache);
            AddCachedItem(path + nameof(Level), level, newValue => Level = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(TutorialStep), tutorialStep, newValue => TutorialStep = Utils.ToInt(newValue), cache);
            AddCachedItem(path + nameof(TrafficSource), trafficSource, newValue => TrafficSource = (string) newValue, cache);
            AddCachedItem(path + nameof(TrafficCampaign), trafficCampaign, newValue => TrafficCampaign = (string) newValue, cache);
        }
    }
}
