/*
 * Two Json.NET shapes for authorization responses, both extending ResponseData. Serialized values
 * live in private fields marked JsonProperty, while the public properties are marked JsonIgnore,
 * so each value is read and written once, under its field name. The internal class adds access and
 * refresh tokens and a long time value, all read-only except UserId.
 */
using Newtonsoft.Json;

namespace Elrolix.API.Auth
{
    public class AuthResponseData : ResponseData
    {
        /// <summary>
        /// JsonIgnore keeps this wrapper out of the JSON; the value travels through the private
        /// userId field.
        /// </summary>
        [JsonIgnore]
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        [JsonIgnore]
        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        [JsonIgnore]
        public Constants.AuthStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        [JsonProperty]
        private string userId;
        
        [JsonProperty]
        private Constants.AuthStatus status;
        
        [JsonProperty]
        private string country;
    }
    
    [System.Serializable]
    internal class AuthResponseDataInternal : ResponseData
    {
        [JsonIgnore]
        public string AccessToken => accessToken;

        [JsonIgnore]
        public string RefreshToken => refreshToken;

        [JsonIgnore]
        public string Country => country;

        [JsonIgnore]
        public long Time => time;

        /// <summary>
        /// UserId is the only settable property here, so it can be overwritten after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        [JsonIgnore]
        public Constants.AuthStatus Status => status;
        
        [JsonProperty]
        private string accessToken;
        
        [JsonProperty]
        private string refreshToken;

        [JsonProperty]
        private long time;

        [JsonProperty]
        private string userId;

        [JsonProperty]
        private Constants.AuthStatus status;
        
        [JsonProperty]
        private string country;
    }
}
