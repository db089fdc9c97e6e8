/*
 * Keeps two lookup indexes, by name and by unique id, over the infos a subclass exposes through
 * GetDictionaries, and answers version comparisons against them. Init builds both indexes and runs
 * again after Json.NET deserialization, so a subclass must set up its collection before calling
 * Init. When two infos share a key, the index keeps the one with the higher Version.
 */
using System;
using System.Collections.Generic;

namespace Elrolix.Dictionaries
{
    internal abstract class UNInfo
    {
        /// <summary>
        /// Entries with an empty or null name are left out of this index.
        /// </summary>
        private Dictionary<string, IDictionaryInfo> _infoByName;
        private Dictionary<string, IDictionaryInfo> _infoById;

        public abstract IEnumerable<IDictionaryInfo> GetDictionaries();
        
        public bool HasEqualDictionary(IDictionaryInfo dictionaryInfo)
        {
            var loadedDictionaryInfo = GetDictionaryById(dictionaryInfo.GetUniqueId());
            return loadedDictionaryInfo != null && loadedDictionaryInfo.Version == dictionaryInfo.Version;
        }

        public bool HasEqualDictionaryVer2(IDictionaryInfo dictionaryInfo)
        {
            var loadedDictionaryInfo = GetDictionaryById(dictionaryInfo.GetUniqueId());
            return loadedDictionaryInfo != null && loadedDictionaryInfo.Version2 == dictionaryInfo.Version2;
        }
        /// <summary>
        /// Copies only Version2, and only onto an entry already in the index; unknown ids are
        /// ignored.
        /// </summary>
        public void SynchVersion2(IDictionaryInfo dictionaryInfo)
        {
            var loadedDictionaryInfo = GetDictionaryById(dictionaryInfo.GetUniqueId());
            if (loadedDictionaryInfo == null)
                return;

            loadedDictionaryInfo.Version2 = dictionaryInfo.Version2;
        }

        /// <summary>
        /// True when the loaded version is at least the given one and no local file holds a newer
        /// version than the loaded one. Example: given 5 and loaded 6, a local version of 6 gives
        /// true, but 7 gives false.
        /// </summary>
        public bool HasNewerOrEqualDictionary(IDictionaryInfo dictionaryInfo, VersionFile localFiles)
        {
            var id = dictionaryInfo.GetUniqueId();
            var loadedDictionaryInfo = GetDictionaryById(id);
            if (loadedDictionaryInfo == null || loadedDictionaryInfo.Version < dictionaryInfo.Version)
                return false;

            var localDictionaryInfo = localFiles?.GetDictionaryById(id);
            if (localDictionaryInfo == null || localDictionaryInfo.Version <= loadedDictionaryInfo.Version)
                return true;

            return false;
        }

        /// <summary>
        /// Same test as HasNewerOrEqualDictionary, applied to Version2.
        /// </summary>
        public bool HasNewerOrEqualDictionaryVer2(IDictionaryInfo dictionaryInfo, VersionFile localFiles)
        {
	        var id = dictionaryInfo.GetUniqueId();
	        var loadedDictionaryInfo = GetDictionaryById(id);
	        if (loadedDictionaryInfo == null || loadedDictionaryInfo.Version2 < dictionaryInfo.Version2)
		        return false;

	        var localDictionaryInfo = localFiles?.GetDictionaryById(id);
	        if (localDictionaryInfo == null || localDictionaryInfo.Version2 <= loadedDictionaryInfo.Version2)
		        return true;

	        return false;
        }
        
        public IDictionaryInfo GetDictionaryByName(string name)
        {
            // Missing names return null, while a null name throws, as Dictionary lookups do.
            _infoByName.TryGetValue(name, out var info);
            return info;
        }

        public bool HasDictionary(IDictionaryInfo dictionaryInfo)
        {
            var loadedDictionaryInfo = GetDictionaryById(dictionaryInfo.GetUniqueId());
            // Requires both a matching id and an ordinally equal name.
            return loadedDictionaryInfo != null 
                   && string.Equals(loadedDictionaryInfo.Name, dictionaryInfo.Name);
        }
        public IDictionaryInfo GetDictionaryById(string id)
        {
            _infoById.TryGetValue(id, out var info);
            return info;
        }
	    
        [System.Runtime.Serialization.OnDeserialized]
        protected void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            Init();
        }
	    
        protected virtual void Init()
        {
            _infoByName = new Dictionary<string, IDictionaryInfo>();
            _infoById = new Dictionary<string, IDictionaryInfo>();
            foreach(var dict in GetDictionaries())
                OptimizeDictionary(dict);
        }

        /// <summary>
        /// Removes the entry from both indexes only; the subclass's underlying collection keeps it.
        /// </summary>
        public void RemoveDictionary(IDictionaryInfo dict)
        {
            if (!string.IsNullOrEmpty(dict.Name))
                _infoByName.Remove(dict.Name);
            
            string id = dict.GetUniqueId();
            _infoById.Remove(id);
        }

        protected void OptimizeDictionary(IDictionaryInfo dict)
        {
            if (!string.IsNullOrEmpty(dict.Name))
            {
                if (_infoByName.ContainsKey(dict.Name))
                {
                    // Equal versions keep the entry already indexed.
                    if (dict.Version > _infoByName[dict.Name].Version) 
                        _infoByName[dict.Name] = dict;
                }
                else
	                _infoByName.Add(dict.Name, dict);	
            }

            string id = dict.GetUniqueId();

            if (_infoById.ContainsKey(id))
            {
                if (dict.Version > _infoById[id].Version) 
                    _infoById[id] = dict;
            }
            else
	            _infoById.Add(id, dict);	
        }
    }
}
