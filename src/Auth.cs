/*
 * Static sign-in facade that passes each credential type, the status queries and the token
 * clearing on to ElrolixApi. External login raises a flag that other code can read through
 * IsExternalLogin. SignOut clears the local stores before the API tokens, then calls back.
 */
using Elrolix.API;
using Elrolix.API.Auth;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;

namespace Elrolix
{    
	public class Auth
	{
        private static bool isExternalLogin;
        /// <summary>
        /// Reads true only while External is running.
        /// </summary>
        internal static bool IsExternalLogin => isExternalLogin;

        public static void WithName(string name, string password, System.Action<AuthResponseData> doneCallback)
        {
			ElrolixApi.Auth(name, password, doneCallback);
        }
        
        public static void WithFirebase(string token, System.Action<AuthResponseData> doneCallback)
        {
			ElrolixApi.AuthFirebase(token, doneCallback);
        }
        
        public static void WithFacebook(string token, System.Action<AuthResponseData> doneCallback)
        {
			ElrolixApi.AuthFacebook(token, doneCallback);
        }

        public static void External(string userId, string token, string countryCode = null, long serverTimeMS = 0)
        {
            // The flag is raised only for the duration of the call, so IsExternalLogin reads true
            // only for code reached synchronously from ElrolixApi.External.
            isExternalLogin = true;
            ElrolixApi.External(userId, token, countryCode, serverTimeMS);
            isExternalLogin = false;
        }
        
        /// <summary>
        /// Guest login is the same as device-id login.
        /// </summary>
        public static void AsGuest(System.Action<AuthResponseData> doneCallback)
        {
            WithDeviceId(doneCallback);
        }
        
        public static void WithDeviceId(System.Action<AuthResponseData> doneCallback)
        {
			ElrolixApi.Auth(doneCallback);
        }

        public static bool IsAuthorized()
        {
            return ElrolixApi.IsAuthorized();
        }
        public static string GetUserId()
        {
            return ElrolixApi.GetUserId();
        }
        public static string GetUserId(string gameId, Constants.Environment environment)
		{
			return ElrolixApi.GetUserId(gameId, environment);
		}
		
		/// <summary>
		/// Clears smart storage, then profiles, then tokens, and only then invokes the callback
		/// synchronously; a null callback is allowed.
		/// </summary>
		public static void SignOut(string gameId, Constants.Environment env, System.Action doneCallback)
		{
			SmartStorage.UserSignedOut();
			IxvotraProfileManager.CleanUp();
			ElrolixApi.ClearTokens(gameId, env);

			doneCallback?.Invoke();
		}
    }
}
