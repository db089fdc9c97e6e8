/*
 * Entity info holding a named list of document infos, serialized under "items", over which the
 * inherited name and id indexes are built; remote infos are merged into that list by id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrolix.Dictionaries
{
    internal class UNEntityInfo : UNInfo
    {
        [JsonProperty("name")]
        public readonly string Name;
        
        [JsonProperty("items")]
        public List<UNDocumentInfo> AllDocuments;

        public UNEntityInfo(string name)
        {
            Name = name; 
            // The list must exist before Init runs, because Init indexes GetDictionaries, which
            // returns this list.
            AllDocuments = new List<UNDocumentInfo>();
            Init();
        }

        /// <summary>
        /// Updates the first document with the same id in place, or adds and indexes a new one; the
        /// indexes hold the list's own objects, so lookups see the updated versions.
        /// </summary>
        internal void SynchDictionaries(IDictionaryInfo remoteInfo)
        {
            var allDocuments = AllDocuments;
            string id = remoteInfo.GetUniqueId();
            
            foreach (var document in allDocuments)
            {
                if (string.Equals(document.GetUniqueId(), id))
                {
                    document.UpdateVersion(remoteInfo.Name, remoteInfo.Version, remoteInfo.Version2);
                    return;
                }
            }

            var info = new UNDocumentInfo(id, remoteInfo.Name, remoteInfo.Version, remoteInfo.Version2);
            allDocuments.Add(info);
            OptimizeDictionary(info);
        }

        public override IEnumerable<IDictionaryInfo> GetDictionaries()
        {
            return AllDocuments;
        }

        public int GetDictionaryVersionById(string id)
        {
            // Returns -1 for an unknown id.
            return GetDictionaryById(id)?.Version ?? -1;
        }
    }
}
