/*
 * Names a profile and a path inside it. The two constructors set the id in different ways.
 */
using Newtonsoft.Json;

namespace Elrolix.Models.SmartObjects
{
    public class ProfileFullPath : BaseModel
    {
        [JsonProperty("profile")]
        public readonly string Profile;
        
        [JsonProperty("path")]
        public readonly string Path;
        
        /// <summary>
        /// Returns the text after the last dot, so "a.b.coins" gives "coins"; with no dot it
        /// returns the whole profile, and null or empty gives null.
        /// </summary>
        public string GetCollectionNameOnly()
        {
            if (string.IsNullOrEmpty(Profile)) return null;
            var index = Profile.LastIndexOf('.');
            if (index >= 0) return Profile.Substring(index + 1);
            return Profile;
        }

        /// <summary>
        /// The parameterless form gives each instance a new random GUID id.
        /// </summary>
        public ProfileFullPath()
        {
            IxvotraId = System.Guid.NewGuid().ToString();
        }

        public ProfileFullPath(string profile, string path)
        {
            Profile = profile;
            Path = path;
            // Equal profile and path pairs get equal ids, so "p" and "x" give "p|x".
            IxvotraId = $"{profile}|{path}";
        }
    }
}
