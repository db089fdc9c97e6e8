using System.Collections.Generic;
using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix
{
    /// <summary>
    /// Serves root entities (UI layouts) from storage as models, each deserialized once and kept
    /// until the content is reloaded.
    /// </summary>
    internal static class EntitiesManager
    {
        private static readonly Dictionary<string, RootEntity> _rootEntities = new Dictionary<string, RootEntity>();

        /// <summary>
        /// Returns null for a null id or when storage has no such entity; a miss is not cached.
        /// </summary>
        public static RootEntity GetRootEntityById(string ixvotraId)
        {
            if (ixvotraId == null)
                return null;

            if (_rootEntities.TryGetValue(ixvotraId, out var rootEntity))
                return rootEntity;

            var json = Storage.GetRootEntityById(ixvotraId);
            if (string.IsNullOrEmpty(json))
                return null;

            rootEntity = JsonConvert.DeserializeObject<RootEntity>(json);
            _rootEntities[ixvotraId] = rootEntity;
            return rootEntity;
        }

        /// <summary>
        /// Called when the content is reloaded, so entities are read again from the new content.
        /// </summary>
        internal static void Clear()
        {
            _rootEntities.Clear();
        }
    }
}
