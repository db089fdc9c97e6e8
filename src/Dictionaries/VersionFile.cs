/*
 * Holds a version manifest, read from and written to JSON with Newtonsoft, that records the
 * versions of dictionaries, entities, localization languages, data-object sets and defaults, along
 * with minimum versions, a branch, a deploy number and addressables. The sync methods merge one
 * remote entry at a time into this manifest. Each one updates the entry with a matching id or
 * code, or appends a new one. Init, which the constructor calls, fills in an empty localization
 * table and builds the name index over AllEntities. GetOrCreateEntityInfo then extends the list
 * and the index together, so later lookups by name keep matching the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using Elrolix.Data.v2;
using Elrolix.MiniJSON;
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    internal class VersionFile : UNInfo
    {
        /// <summary>
        /// Wraps a branch name stored under "name"; outside code can only read it.
        /// </summary>
        public class VersionBranch
        {
            [JsonProperty("name")]
            private string _name;
            [JsonIgnore]
            public string Name => _name;

            public VersionBranch(string name)
            {
                _name = name;
            }
        }

        /// <summary>
        /// Keeps the minimum data and game versions as the strings from JSON and turns each into a
        /// System.Version only when it is first asked for.
        /// </summary>
        public class MinVersions
        {
            [JsonProperty("minVersionData")]
            private string _minVersionData;
            [JsonProperty("minVersionGame")]
            private string _minVersionGame;

            [JsonIgnore]
            private Version _minData;
            [JsonIgnore]
            private Version _minGame;

            [JsonIgnore]
            public string MinVersionDataString => _minVersionData;
            [JsonIgnore]
            public string MinVersionGameString => _minVersionGame;
            
            /// <summary>
            /// Parsed on first read and cached, so "1.2.3" yields 1.2.3 from then on; a null or
            /// malformed string throws here on access, not while loading.
            /// </summary>
            [JsonIgnore]
            public Version MinVersionData => _minData ?? (_minData = new Version(_minVersionData));
            [JsonIgnore]
            public Version MinVersionGame => _minGame ?? (_minGame = new Version(_minVersionGame));

            /// <summary>
            /// The private constructor leaves the deserializer as the only way to build one.
            /// </summary>
            private MinVersions()
            {
            }
        }

        [JsonProperty("minVersions")]
        public MinVersions MinVersionsInfo;

        [JsonProperty("branch")]
        private VersionBranch branch;

        [JsonIgnore]
        public VersionBranch Branch
        {
            get => branch;
            set => branch = value;
        }
        
        [JsonProperty("dictionaries")]
        public List<UNDictionaryInfo> AllDictionaries;
        
        [JsonProperty("entities")]
        public List<UNEntityInfo> AllEntities;

        [JsonProperty("localization")]
        [DefaultValue(null)]
        public UNLocalizationInfo Localization;

        [JsonProperty("dataObjects")] public List<DataObjectsVersion> DataObjectsVersion;
        [JsonProperty("defaults")] public SmartObjectsDefaultsVersion SmartObjectsDefaultsInfo;

        [JsonProperty("meta")] 
        private VersionMeta _meta;

        /// <summary>
        /// Reads 0 when there is no "meta" object; setting it creates that object, so the value is
        /// written out on the next serialization.
        /// </summary>
        [JsonIgnore]
        public int DeployVersion
        {
            get => _meta?.Version ?? 0;
            set
            {
                if (_meta == null)
                    _meta = new VersionMeta();
                _meta.Version = value;
            }
        }

        [JsonProperty("addressables")]
        private AddressablesFile addressables;

        [JsonIgnore] 
        public AddressablesFile Addressables
        {
            get => addressables;
            set => addressables = value;
        }

        /// <summary>
        /// Name index that mirrors AllEntities; only Init and GetOrCreateEntityInfo fill it.
        /// </summary>
        private Dictionary<string, UNEntityInfo> _entityByName;

        /// <summary>
        /// AllDictionaries is created here, while Init creates Localization and AllEntities if they
        /// are missing.
        /// </summary>
        public VersionFile()
        {
            AllDictionaries = new List<UNDictionaryInfo>();
            Init();
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Id matches, or null when the list is
        /// missing or nothing matches.
        /// </summary>
        public DataObjectsVersion GetDataObjectsVersionFile(string id)
        {
            if (DataObjectsVersion != null)
                foreach (var info in DataObjectsVersion)
                    if (info.Id == id)
                        return info;
            return null;
        }

        /// <summary>
        /// True only when the code is present and its version is exactly the given one; an absent
        /// code gives false.
        /// </summary>
        public bool HasEqualLocalization(string code, int version)
        {
            Localization.Languages.TryGetValue(code, out var localVersion);
            return localVersion != null && localVersion.Version == version;
        }


        /// <summary>
        /// True only when the remote entry exists with a version of at least the given one, and the
        /// local copy is absent or not newer than it. For example, remote 5, given 4 and local 3
        /// give true; local 6 gives false.
        /// </summary>
        public bool HasNewerOrEqualLocalization(string code, int version, VersionFile localFiles)
        {
            Localization.Languages.TryGetValue(code, out var remoteVersion);

            if (remoteVersion == null || remoteVersion.Version < version) return false;

            UNLocalizationInfo.LanguageInfo localVersion = null;
            // The null-conditional chain treats a missing local file, localization or language
            // table as no local copy, which leaves localVersion null.
            localFiles?.Localization?.Languages?.TryGetValue(code, out localVersion);

            return localVersion == null || localVersion.Version <= remoteVersion.Version;
        }

        /// <summary>
        /// Finds the language by ordinal key comparison and updates its version in place; when no
        /// key matches, it adds a new entry, so Add never meets an existing key.
        /// </summary>
        public void SyncLocalizations(LocalizationToUpdate localizationToUpdate)
        {
            foreach (var keyValuePair in Localization.Languages)
            {
                if (string.Equals(keyValuePair.Key, localizationToUpdate.Code))
                {
                    // success locale found, just update version
                    keyValuePair.Value.UpdateVersion(localizationToUpdate.Version);
                    return;
                }
            }

            // New locale. Add it into the list
            var localization = new UNLocalizationInfo.LanguageInfo(localizationToUpdate.Version);
            Localization.Languages.Add(localizationToUpdate.Code, localization);
        }

        /// <summary>
        /// Replaces the entry that has the same Id with the remote object itself, creates the list
        /// if it is null, and otherwise appends.
        /// </summary>
        public void SynchDataObjectsVersion(DataObjectsVersion remoteInfo)
        {
            if (DataObjectsVersion != null)
            {
                for (var i = 0; i < DataObjectsVersion.Count; i++)
                    if (DataObjectsVersion[i].Id == remoteInfo.Id)
                    {
                        DataObjectsVersion[i] = remoteInfo;
                        return;
                    }
            }
            else
                DataObjectsVersion = new List<DataObjectsVersion>();

            DataObjectsVersion.Add(remoteInfo);
        }

        public void SyncDataObjectsDefaults(SmartObjectsDefaultsVersion version)
        {
            SmartObjectsDefaultsInfo = version;
        }

        /// <summary>
        /// An empty Url sends the info to the manifest's own dictionary list; any other Url names
        /// an entity, which is created if it does not exist, and that entity receives the info.
        /// </summary>
        public void SynchDictionaries(DictionaryToUpdate dictionaryToUpdate)
        {
            if (string.IsNullOrEmpty(dictionaryToUpdate.Url))
                SynchDictionaries(dictionaryToUpdate.Info);
            else
                GetOrCreateEntityInfo(dictionaryToUpdate.Url).SynchDictionaries(dictionaryToUpdate.Info);
        }

        private List<UNDictionaryInfo> GetDictsList()
        {
            return AllDictionaries;
        }

        /// <summary>
        /// Matches entries by GetUniqueId, not by name, so a renamed dictionary keeps its entry and
        /// takes the new name and both version numbers.
        /// </summary>
        private void SynchDictionaries(IDictionaryInfo remoteInfo)
        {
            var dictsList = GetDictsList();

            var remoteId = remoteInfo.GetUniqueId();
            foreach (var dictionaryInfo in dictsList)
            {
                if (string.Equals(dictionaryInfo.GetUniqueId(), remoteId))
                {
                    // success dictionary found, just update version
                    dictionaryInfo.UpdateVersion(remoteInfo.Name, remoteInfo.Version, remoteInfo.Version2);
                    return;
                }
            }

            // New dictionary. Add it into the list
            CreateNewDictionary(remoteId, remoteInfo.Name, remoteInfo.Version, remoteInfo.Version2);
        }

        /// <summary>
        /// The new entry is appended first and then passed to OptimizeDictionary.
        /// </summary>
        public void CreateNewDictionary(string id, string name, int version, int version2)
        {
            var dictionary = new UNDictionaryInfo(id, name, version, version2);
            GetDictsList().Add(dictionary);
            OptimizeDictionary(dictionary);
        }

        public int GetDictionaryVersion(string name)
        {
            var dictsList = GetDictsList();
            return GetDictionaryVersion(name, dictsList);
        }

        /// <summary>
        /// Returns the version of the first entry with an ordinal name match; -1 means not found,
        /// which keeps it apart from a real version 0.
        /// </summary>
        private static int GetDictionaryVersion(string name, List<UNDictionaryInfo> list)
        {
            foreach (var dictionaryInfo in list)
            {
                if (string.Equals(name, dictionaryInfo.Name))
                {
                    return dictionaryInfo.Version;
                }
            }

            return -1;
        }

        /// <summary>
        /// -1 marks an unknown locale code, in the same way as GetDictionaryVersion.
        /// </summary>
        public int GetLocalizationVersion(string localeCode)
        {
            if (Localization.Languages.TryGetValue(localeCode, out var langInfo))
                return langInfo.Version;

            return -1;
        }

        public override IEnumerable<IDictionaryInfo> GetDictionaries()
        {
            return GetDictsList();
        }

        /// <summary>
        /// Searches only the index, so an entity added straight to AllEntities after Init is not
        /// found and gives null.
        /// </summary>
        public UNEntityInfo GetEntityByName(string name)
        {
            return _entityByName.TryGetValue(name, out var entityInfo) ? entityInfo : null;
        }

        /// <summary>
        /// The base Init runs first, then a fresh index is built; a duplicate or null entity name
        /// in AllEntities makes Dictionary.Add throw.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            _entityByName = new Dictionary<string, UNEntityInfo>();
            
            if (Localization == null)
                Localization = new UNLocalizationInfo {Languages = new Dictionary<string, UNLocalizationInfo.LanguageInfo>()};

            if (AllEntities != null)
            {
                foreach (var entityInfo in AllEntities)
                {
                    _entityByName.Add(entityInfo.Name, entityInfo);
                }
            }
            else
            {
                AllEntities = new List<UNEntityInfo>();
            }
        }

        /// <summary>
        /// Adds the new entity to both the list and the index so the two stay in step.
        /// </summary>
        private UNEntityInfo GetOrCreateEntityInfo(string name)
        {
            if (_entityByName.TryGetValue(name, out var entityInfo))
            {
                return entityInfo;
            }

            var newEntityInfo = new UNEntityInfo(name);
            AllEntities.Add(newEntityInfo);
            _entityByName.Add(name, newEntityInfo);
            return newEntityInfo;
        }
    }
}
