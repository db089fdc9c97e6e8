/*
 * Wraps the game backend's HTTP API behind static methods that all work through one ElrolixApi
 * instance, so Instantiate must run before any other member. Most calls build their request with
 * CreateNewRequest, which adds the environment and platform to the JSON body, or to the query
 * string when there is no body. Ordinary replies pass through OnCallback, which turns the raw text
 * into a typed ResponseData. Auth replies pass through OnAuthCallback and OnSuccessAuth, which
 * store the tokens and user id, sync the clock and raise auth events. While responses are locked,
 * the final auth callback can be held back until UnlockResponses runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elrolix.API.Auth;
using Elrolix.Models.Infrastructure;
using Elrolix.Localization;
using Newtonsoft.Json;
using RequestType = Elrolix.API.RequestType;

namespace Elrolix.API
{
	/// <summary>
	/// Holds an error's status code and raw message text. The message is often a JSON body that the
	/// callbacks try to parse.
	/// </summary>
	internal class ApiError
	{
		#region Consts

		public static string ErrorApiForbidden = "Forbidden";
		public static string ErrorPayloadTooLarge = "PayloadTooLarge";
		public static string ErrorStorageRejectedVersion = "StorageRejectedVersion";
		private static int ApiForbiddenCode = 403;
		/// <summary>
		/// Only code 403 has an entry, so the int-only constructor throws KeyNotFoundException for
		/// any other code.
		/// </summary>
		private static Dictionary<int, string> messages = new Dictionary<int, string> { { ApiForbiddenCode, ErrorApiForbidden } };

		#endregion

		#region Vars

		private string message;
		/// <summary>
		/// Stays -1 when the error is built from a message alone.
		/// </summary>
		private int code = -1;

		#endregion

		public ApiError(int code, string message)
		{
			this.code = code;
			this.message = message;
		}

		public ApiError(string message)
		{
			this.message = message;
		}

		public ApiError(int code)
		{
			this.code = code;
			this.message = messages[code];
		}

		public int GetCode()
		{
			return code;
		}

		public string GetMessage()
		{
			return message;
		}
	}

	/// <summary>
	/// Shape of a JSON error body. OnCallback and OnAuthCallback try to read its message field and
	/// fall back to the raw text.
	/// </summary>
	internal class ErrorMessage
	{
		public string message;
	}

	internal class ElrolixApi
	{
		private readonly string apiGameId;
		private readonly string publicKey;
		/// <summary>
		/// Built once in the constructor and appended by CreateNewRequest to every request that has
		/// no body, such as GET loads.
		/// </summary>
		private readonly string cachedQueryString;
		private readonly Constants.Platform platform;
		private readonly Constants.Environment environment;

		/// <summary>
		/// Shared by every API request. It is set in Instantiate right after the instance is built.
		/// </summary>
		private WebUtils.RequestsConfig _config;

		#region StaticFields

		/// <summary>
		/// Almost every static member dereferences this, so it is null and unusable until
		/// Instantiate has run.
		/// </summary>
		private static ElrolixApi instance;

		#endregion

		// ReSharper disable once InconsistentNaming
		internal static Constants.Platform Platform => instance?.platform ?? default(Constants.Platform);
		private static string appVersion;
		private static string appPlatform;
		private static string appUnityVersion;
		private static string appEngineVersion;

		#region Public methods

		/// <summary>
		/// Calling this again replaces the instance and its request config. The app details cached
		/// below are only used by SendErrorRequest.
		/// </summary>
		public static void Instantiate(BaseAppConfig config)
		{
			instance = new ElrolixApi(config as AppConfig);

			instance._config =
				new WebUtils.RequestsConfig(Constants.GeneralConstants.API_URLS, 8, 2);

			ElrolixApiRequestsManager.Instantiate(config);

			appVersion = UnityEngine.Application.version;
			appPlatform = UnityEngine.Application.platform.ToString();
			appUnityVersion = UnityEngine.Application.unityVersion;
			appEngineVersion = UnityUtils.GetEngineVersion();
		}

		/// <summary>
		/// Posts an error report with device and app details and the current stack trace. It uses
		/// the analytics config and a null callback, so the reply is ignored. CreateNewRequest is
		/// not used, so env and platform are added here by hand.
		/// </summary>
		public static void SendErrorRequest(string message)
		{
			new ElrolixApiRequest("/v2/event/error/unity", new Dictionary<string, object>
			{
				{"device_id", UnityUtils.GetUniqId()},
				{"game_id", instance.apiGameId},
				{"platform", (int) instance.platform},
				{"version", appVersion},
				{"app_platform", appPlatform},
				{"unity_version", appUnityVersion},
				{"engine_version", appEngineVersion},
				{"message", message},
				{"env", (int) instance.environment},
				{"public_key", instance.publicKey},
				{"trace", Environment.StackTrace},
			}, Analytics.Manager._config, null, RequestType.ANALYTICS).Post();
		}

		private ElrolixApi(AppConfig config)
		{
			this.apiGameId = config.ApiGameId;
			this.publicKey = config.PublicKey;
			this.environment = config.Environment;
			this.platform = config.Platform;

			// For example, environment 1 and platform 2 give
			// "env=1&platform=2&game_id=…&public_key=…" with the stored id and key.
			cachedQueryString = ($"env={(int) environment}&platform={(int) platform}&game_id={apiGameId}&public_key={publicKey}");
		}

		/// <summary>
		/// Takes in a login done elsewhere: it records the country, stores the token and user id
		/// with no refresh token, syncs the clock and raises only the internal authorized event.
		/// Unlike OnSuccessAuth, it never waits on the response lock and never raises the external
		/// event.
		/// </summary>
		public static void External(string userId, string token, string countryCode, long serverTimeMS)
		{
			if (!string.IsNullOrEmpty(countryCode))
			{
				_lastCountry = countryCode;
				if (Data.SmartObjects.IxvotraProfileManager.Profile != null && Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo != null)
				{
					Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo.Country = countryCode;
				}
			}

			Settings.SetAccessTokenAndUserId(instance.apiGameId, instance.environment, token, userId, null);
			IxvotraTime.SynchTimeFromServer(serverTimeMS);
			InternalEvents.Auth.InvokeUserAuthorized(userId, Constants.AuthStatus.Loaded);
		}

		/// <summary>
		/// Like the other auth calls, this body gets env, game_id and public_key added by
		/// CreateAuthRequest.
		/// </summary>
		internal static void AuthFirebase(string token, Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/auth/firebase",
				new Dictionary<string, object>
				{
					{"token", token},
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback);
		}

		internal static void AuthFacebook(string token, Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/auth/fb",
				new Dictionary<string, object>
				{
					{"token", token},
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback);
		}

		public static void Auth(string name, string password, Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/auth/name",
				new Dictionary<string, object>
				{
					{"name", name},
					{"password", password},
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback);
		}

		/// <summary>
		/// The response type is inferred from doneCallback.
		/// </summary>
		internal static void AuthNutaku(string userId, Constants.Platform platform, string oauthToken, string oauthTokenSecret, Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest("/v2/auth/nutaku",
				new Dictionary<string, object>
				{
					{"user_id", userId},
					{"platform", (int) platform},
					{"oauth_token", oauthToken},
					{"oauth_token_secret", oauthTokenSecret},
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback);
		}

		public static void Auth(Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/auth/device",
				new Dictionary<string, object>
				{
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback);
		}

		/// <summary>
		/// With no stored access token, the callback gets a NoAccessToken error at once and nothing
		/// is sent. tz_offset is in minutes, for example 180 at UTC+3.
		/// </summary>
		public static void RegisterFirebaseToken(string firebaseToken, Action<ResponseData> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(ResponseData.GetErrorResponse<ResponseData>(Errors.NoAccessToken, ""));
				return;
			}

			var url = "/v2/firebase/token";

			CreateNewRequest(url,
				new Dictionary<string, object>
				{
					{"token", firebaseToken},
					{"device_id", UnityUtils.GetUniqId()},
					{"game_id", instance.apiGameId},
					{"local", Manager.GetSystemLanguageCode()},
					{"tz_offset", (int) DateTimeOffset.Now.Offset.TotalMinutes},
				},
				(err, data) => { OnCallback(url, err, data, doneCallback); }
			).SetToken(instance.GetToken()).Post();
		}

		/// <summary>
		/// Same request as the device Auth, but ignoreLock is true, so the callback runs even while
		/// responses are locked.
		/// </summary>
		public static void AuthWhenLocked(Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/auth/device",
				new Dictionary<string, object>
				{
					{"device_id", UnityUtils.GetUniqId()},
				}, doneCallback, true);
		}

		/// <summary>
		/// Sent without an access token and marked important. The reply goes through the ordinary
		/// OnCallback path, not the auth path.
		/// </summary>
		public static void Resolve(string tokenSource, string tokenTarget,
			Action<ResponseData> doneCallback)
		{
			var body = new Dictionary<string, object>
			{
				{"token_source", tokenSource},
				{"token_target", tokenTarget},
				{"env", (int) instance.environment},
				{"game_id", instance.apiGameId}
			};
			CreateNewRequest("/v2/resolve", body,
					(err, data) =>
					{
						OnCallback("/v2/resolve", err, data, doneCallback);
					})
				.MarkImportant()
				.Post();
		}

		/// <summary>
		/// Goes through the auth path, so a successful link replaces the stored tokens and user id.
		/// </summary>
		public static void LinkByName(string name, string password, bool force,
			Action<AuthResponseData> doneCallback)
		{
			CreateAuthRequest<AuthResponseData>("/v2/link/name",
				new Dictionary<string, object>
				{
					{"name", name},
					{"password", password},
					{"force", force},
				}, doneCallback);
		}

		/// <summary>
		/// Checks only that a user id is stored, not that the access token is present or valid.
		/// </summary>
		public static bool IsAuthorized()
		{
			return Settings.HasUserId(instance.apiGameId, instance.environment);
		}

		public static void DeleteCollectionKeys(string collection, string[] keys,
			Action<SaveResponseData> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(ResponseData.GetErrorResponse<SaveResponseData>(Errors.NoAccessToken, ""));
				return;
			}

			var url = "/v2/saves/collections/keys";

			CreateNewRequest(url, new Dictionary<string, object>
				{
					{"collection", collection},
					{"keys", keys}
				},
				(err, data) => { OnCallback(url, err, data, doneCallback); }
			).SetToken(instance.GetToken()).Delete();
		}

		public static void DeleteCollection(string collection, Action<SaveResponseData> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(ResponseData.GetErrorResponse<SaveResponseData>(Errors.NoAccessToken, ""));
				return;
			}

			var url = "/v2/saves/collections";

			CreateNewRequest(url, new Dictionary<string, object>
				{
					{"collection", collection},
				},
				(err, data) => { OnCallback(url, err, data, doneCallback); }
			).SetToken(instance.GetToken()).Delete();
		}

		/// <summary>
		/// Multi-entry save. It uses the v1.1 endpoint and needs a stored access token, like the
		/// other save calls.
		/// </summary>
		public static void Save(string collection, List<SaveSeveralRequestData> data,
			Action<SaveSeveralResponseData> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(
					ResponseData.GetErrorResponse<SaveSeveralResponseData>(Errors.NoAccessToken, ""));
				return;
			}

			var url = "/v1.1/saves";

			CreateNewRequest(url, new Dictionary<string, object>
				{
					{"collection", collection},
					{"data", data}
				},
				(err, d) => { OnCallback(url, err, d, doneCallback); }
			).SetToken(instance.GetToken()).Post();
		}

		internal static string GetAccessToken()
		{
			return instance.GetToken();
		}
		
		internal static string GetRefreshToken()
		{
			return Settings.GetRefreshToken(instance.apiGameId, instance.environment);
		}

		internal static void SetAccessTokenAndUserId(string token, string userId, string refreshToken)
		{
			Settings.SetAccessTokenAndUserId(instance.apiGameId, instance.environment, token, userId, refreshToken);
		}

		/// <summary>
		/// The version goes out as the data-version header, not in the body.
		/// </summary>
		public static void Save(string collection, string key, Object value, long version,
			Action<SaveResponseData> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(ResponseData.GetErrorResponse<SaveResponseData>(Errors.NoAccessToken, ""));
				return;
			}

			instance._Save(collection, key, value, version, doneCallback);
		}

		private void _Save(string collection, string key, Object value, long version,
			Action<SaveResponseData> doneCallback)
		{
			var url = "/v1/saves";

			CreateNewRequest(url,
					new Dictionary<string, object>
					{
						{"collection", collection},
						{"key", key},
						{"value", value},
					},
					(err, data) => { OnCallback(url, err, data, doneCallback); }
				).SetToken(GetToken())
				.SetHeader("data-version", version.ToString())
				.Post();
		}

		/// <summary>
		/// Has no body, so CreateNewRequest appends the cached query string with "&amp;" because
		/// this URL already contains "?".
		/// </summary>
		public static void Load<T>(string collection, string key, Action<LoadMultipleResponseData<T>> doneCallback)
		{
			if (string.IsNullOrEmpty(GetAccessToken()))
			{
				doneCallback?.Invoke(ResponseData.GetErrorResponse<LoadMultipleResponseData<T>>(
					Errors.NoAccessToken, ""));
				return;
			}

			// The key is left out when empty to load the whole collection; both values are
			// URL-escaped.
			CreateDefaultGetRequest<LoadMultipleResponseData<T>>(
				"/v1/saves" + "?collection=" + Uri.EscapeDataString(collection) +
				(string.IsNullOrEmpty(key) ? "" : "&key=" + Uri.EscapeDataString(key)), doneCallback);
		}

		/// <summary>
		/// When doneCallback is null the reply is not parsed at all. Errors yield an error response
		/// carrying the API code. A success that fails to parse is logged as critical and reported
		/// as Errors.Unknown.
		/// </summary>
		static void OnCallback<T>(string url, ApiError error, string data, Action<T> doneCallback) where T : ResponseData, new()
		{
			if (doneCallback == null)
			{
				return;
			}

			T response;
			if (error != null)
			{
				try
				{
					var em = JsonConvert.DeserializeObject<ErrorMessage>(error.GetMessage());
					response = ResponseData.GetErrorResponse<T>(error.GetCode(), em.message);
				}
				catch (Exception)
				{
					response =
						ResponseData.GetErrorResponse<T>(error.GetCode(), error.GetMessage());
				}
			}
			else
			{
				try
				{
					// Wraps the raw reply in a success envelope. For example, data "[1,2]" becomes
					// {"success": true, "data":[1,2]} before it is deserialized into T.
					response = JsonConvert.DeserializeObject<T>("{\"success\": true, \"data\":" + data + "}");
				}
				catch (Exception e)
				{
					IxvotraLogger.Critical($"OnCallback failed {url} : {data} ; {e.Message}", true);
					response = ResponseData.GetErrorResponse<T>(Errors.Unknown, e.Message);
				}
			}

			doneCallback.Invoke(response);
		}

		/// <summary>
		/// Error handling matches OnCallback. On success the reply is deserialized directly without
		/// the envelope, Success is set by hand, and OnSuccessAuth finishes the flow.
		/// </summary>
		static void OnAuthCallback<T>(ApiError error, string data, Action<T> doneCallback,
			bool ignoreLock) where T : AuthResponseDataInternal, new()
		{
			if (doneCallback == null)
			{
				return;
			}

			T response;
			if (error != null)
			{
				try
				{
					var em = JsonConvert.DeserializeObject<ErrorMessage>(error.GetMessage());
					response = ResponseData.GetErrorResponse<T>(error.GetCode(), em.message);
				}
				catch (Exception)
				{
					response =
						ResponseData.GetErrorResponse<T>(error.GetCode(), error.GetMessage());
				}

				doneCallback.Invoke(response);
				return;
			}

			response = JsonConvert.DeserializeObject<T>(data);
			response.Success = true;
			OnSuccessAuth(response, doneCallback, ignoreLock);
		}

		/// <summary>
		/// Entry point for an auth reply given as a JSON string. It runs the same storing path,
		/// then maps the result to a public AuthResponseData and records a non-empty country.
		/// </summary>
		internal static void OnSuccessAuth(string response, Action<AuthResponseData> doneCallback, bool ignoreLock)
		{
			var parsedResponse = JsonConvert.DeserializeObject<AuthResponseDataInternal>(response);
			parsedResponse.Success = true;
			OnSuccessAuth<AuthResponseDataInternal>(parsedResponse, (responseData) =>
			{
				if (doneCallback != null)
				{
					var data = new AuthResponseData()
					{
						Success = responseData.Success,
						Error = responseData.Error,
						UserId = responseData.UserId,
						Status = responseData.Status,
						Country = responseData.Country,
					};

					if (!string.IsNullOrEmpty(responseData.Country))
					{
						_lastCountry = responseData.Country;
						if (Data.SmartObjects.IxvotraProfileManager.Profile != null && Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo != null)
						{
							Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo.Country = responseData.Country;
						}	
					}


					doneCallback.Invoke(data);
				}
			}, ignoreLock);
		}

		/// <summary>
		/// Last non-empty country seen, set by External or by an auth reply.
		/// </summary>
		internal static string _lastCountry;

		#region Private methods

		/// <summary>
		/// The tokens, clock and internal event are handled at once, even while locked. Only the
		/// external event and doneCallback wait for the unlock, and then the user id is read back
		/// from Settings, so a login stored in the meantime decides the id reported.
		/// </summary>
		private static void OnSuccessAuth<T>(T response, Action<T> doneCallback, bool ignoreLock) where T : AuthResponseDataInternal, new()
		{
			Settings.SetAccessTokenAndUserId(instance.apiGameId, instance.environment, response.AccessToken,
				response.UserId, response.RefreshToken);
			IxvotraTime.SynchTimeFromServer(response.Time);

			InternalEvents.Auth.InvokeUserAuthorized(response.UserId, response.Status);

			void OnUnlock()
			{
				OnResultInternal(GetUserId());
			}

			void OnResultInternal(string userId)
			{
				ExternalEvents.Auth.InvokeUserAuthorized(userId);
				response.UserId = userId;
				doneCallback.Invoke(response);
			}

			if (_isLocked && !ignoreLock)
			{
				// Deferred completions pile up in one multicast delegate and run in the order they
				// were added.
				_unlockCallbacks += OnUnlock;
			}
			else
			{
				OnResultInternal(response.UserId);
			}
		}

		/// <summary>
		/// Set by LockResponses and cleared by UnlockResponses. It only affects OnSuccessAuth.
		/// </summary>
		private static bool _isLocked = false;
		private static System.Action _unlockCallbacks;

		public static void CreateDefaultRequest<T>(string url, Dictionary<string, object> body,
			Action<T> doneCallback) where T : ResponseData, new()
		{
			CreateNewRequest(url, body, (err, data) => { OnCallback(url, err, data, doneCallback); })
				.SetToken(instance.GetToken())
				.Post();
		}

		public static void CreateDefaultGetRequest<T>(string url, Action<T> doneCallback) where T : ResponseData, new()
		{
			CreateNewRequest(url, null, (err, data) => { OnCallback(url, err, data, doneCallback); })
				.SetToken(instance.GetToken()).Get();
		}

		/// <summary>
		/// Adds env, game_id and public_key to the caller's dictionary only when they are missing.
		/// The stored token is attached only if one exists, so a first login goes out without one.
		/// </summary>
		internal static void CreateAuthRequest<T>(string url, Dictionary<string, object> body,
			Action<T> doneCallback, bool ignoreLock = false) where T : ResponseData, new()
		{
			if (!body.ContainsKey("env"))
			{
				body.Add("env", (int) instance.environment);
			}

			if (!body.ContainsKey("game_id"))
			{
				body.Add("game_id", instance.apiGameId);
			}

			if (!body.ContainsKey("public_key"))
			{
				body.Add("public_key", instance.publicKey);
			}

			var r = CreateNewRequest(url, body, (err, data) =>
			{
				OnAuthCallback(err, data, (AuthResponseDataInternal responseData) =>
				{
					if (doneCallback != null)
					{
						var authData = new AuthResponseData()
						{
							Success = responseData.Success,
							Error = responseData.Error,
							UserId = responseData.UserId,
							Status = responseData.Status,
							Country = responseData.Country,
						};

						if (!string.IsNullOrEmpty(responseData.Country))
						{
							_lastCountry = responseData.Country;
							if (Data.SmartObjects.IxvotraProfileManager.Profile != null && Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo != null)
							{
								Data.SmartObjects.IxvotraProfileManager.Profile.GeneralInfo.Country = responseData.Country;
							}	
						}

						doneCallback.Invoke(authData as T);
					}
				}, ignoreLock);
			}).MarkAsAuth();

			var accessToken = GetAccessToken();
			if (!string.IsNullOrEmpty(accessToken))
			{
				r.SetToken(accessToken);
			}

			r.Post();
		}

		#endregion

		/// <summary>
		/// Changes the caller's body in place by adding env and platform when absent. With no body,
		/// it appends cached query parameters, for example "/v2/x" becomes "/v2/x?env=…" and
		/// "/v1/saves?collection=a" becomes "…&amp;env=…".
		/// </summary>
		private static IElrolixApiRequest CreateNewRequest(string url, Dictionary<string, object> body,
			Action<ApiError, string> doneCallback)
		{
			if (body != null)
			{
				if (!body.ContainsKey("env"))
				{
					body.Add("env", (int) instance.environment);
				}

				if (!body.ContainsKey("platform"))
				{
					body.Add("platform", (int) instance.platform);
				}
			}
			else
			{
				url = url + (url.Contains("?") ? "&" : "?") + instance.cachedQueryString;
			}

			return new ElrolixApiRequest(url, body, instance._config, doneCallback, RequestType.API);
		}

		public static void ClearTokens(string gameId, Constants.Environment environment)
		{
			Settings.ClearTokens(gameId, environment);
		}

		private string GetToken()
		{
			return Settings.GetAccessToken(apiGameId, environment);
		}

		public static string GetUserId()
		{
			return Settings.GetUserId(instance.apiGameId, instance.environment);
		}

		public static string GetUserId(string gameId, Constants.Environment environment)
		{
			return Settings.GetUserId(gameId, environment);
		}

		internal static void LockResponses()
		{
			_isLocked = true;
		}

		/// <summary>
		/// Clears the flag before running the queued callbacks, so they see responses as unlocked.
		/// Each queued callback runs once and the queue is then dropped.
		/// </summary>
		internal static void UnlockResponses()
		{
			_isLocked = false;
			if (_unlockCallbacks != null)
			{
				_unlockCallbacks?.Invoke();
				_unlockCallbacks = null;
			}
		}

		#endregion
	}
}
