using Elrolix.Models.SmartObjects;
using Newtonsoft.Json;

namespace Elrolix
{
    /// <summary>
    /// Serves root entities (UI layouts) from storage as models.
    /// </summary>
    internal static class EntitiesManager
    {
        /// <summary>
        /// Returns null for a null id or when storage has no such entity.
        /// </summary>
        public static RootEntity GetRootEntityById(string ixvotraId)
        {
            if (ixvotraId == null)
                return null;

            var json = Storage.GetRootEntityById(ixvotraId);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<RootEntity>(json);
        }
    }
}
