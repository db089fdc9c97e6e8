/*
 * Declares the two copies a profile can come from, cloud and local.
 */
using Elrolix.Models.SmartObjects;
using Elrolix.Storages;
using Newtonsoft.Json;

namespace Elrolix.Data
{
    public class ConflictsManager
    {
        public enum VersionType
        {
            Cloud,
            Local,
        }
    }
}
