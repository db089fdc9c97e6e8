/*
 * Keeps one static queue of HTTP requests and sends them one at a time. Instantiate must run
 * before EnqueueRequest, because EnqueueRequest dereferences the static instance. A request that
 * makes the queue non-empty starts the chain. Each send runs the WebUtils coroutine and polls it
 * from an async Task. When that Task ends, by completion, timeout or a caught exception, the
 * request is removed and the next one is sent. Results reach the caller only through the request's
 * DoneCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Elrolix
{
	using API;
	
	internal class ElrolixApiRequestsManager
	{
		public enum Method
		{
			Get,
			Post,
			Delete,
			Patch
		}

		public class RequestData : Utils.IRequestInfo
		{
			public string Url { get; set; }
			public string Token { get; set; }
			public Dictionary<string, string> Headers { get; set; }
			public Dictionary<string, object> Body { get; set; }
			public Method Method;
			public WebUtils.RequestsConfig Config;
			
			/// <summary>
			/// These two members are left out of JSON serialization.
			/// </summary>
			[JsonIgnore] public bool NeedToSave;
			[JsonIgnore] public Action<ApiError, string> DoneCallback;

			public bool IsMultipart { get; set; }
			public RequestType RequestType { get; set; }
			
			/// <summary>
			/// An undefined Method value throws instead of producing a verb.
			/// </summary>
			public string GetMethod()
			{
				switch (Method)
				{
					case Method.Get: return "GET";
					case Method.Post: return "POST";
					case Method.Delete: return "DELETE";
					case Method.Patch: return "PATCH";
					default: throw new ArgumentOutOfRangeException();
				}
			}

			public bool ShouldReportRequest()
			{
				return ShouldReportRequest(RequestType);
			}
			
			/// <summary>
			/// Analytics and dev requests are not reported; every other type is.
			/// </summary>
			public static bool ShouldReportRequest(RequestType requestType)
			{
				return requestType != RequestType.ANALYTICS
				       && requestType != RequestType.DEV;
			}
		}

		private const int MAX_REQUESTS_TO_SAVE = 100;
		
		private static ElrolixApiRequestsManager instance;
		private string localSaveKey;
		private List<RequestData> requestsQueue;

		private DateTime lastUpdateTime;
		private bool requestsWereUpdated;
		
		public static void Instantiate(BaseAppConfig config)
		{
			instance = new ElrolixApiRequestsManager(config);
		}

		private ElrolixApiRequestsManager(BaseAppConfig config)
		{
			requestsQueue = new List<RequestData>();
			// Key pattern: environment 1 with game id "abc" gives "UN_API_SAVE_1_abc".
			localSaveKey = "UN_API_SAVE_" + (int)config.Environment + "_" + config.ApiGameId;

			UpdateTime();
			requestsWereUpdated = false;
		}
		
		public static void EnqueueRequest(RequestData requestData, bool important)
		{
			instance.EnqueueRequestPrivate(requestData, important);
		}

		private void EnqueueRequestPrivate(RequestData requestData, bool important)
		{
			// An important request goes to the head of the queue, so it is the next one sent after
			// the current request finishes.
			if (important)
				requestsQueue.Insert(0, requestData);
			else
			 	requestsQueue.Add(requestData);

			requestsWereUpdated = true;
			
			// A count of 1 means the queue was empty and no send is in flight. In any other case,
			// the running chain picks this request up when the current one is removed.
			if (requestsQueue.Count == 1)
				SendNextRequest();
		}
		
		private void SendNextRequest()
		{
			if (requestsQueue.Count == 0) return;
			// Outside play mode nothing is sent, and the queue keeps its requests.
			if (!UnityEngine.Application.isPlaying) return;

			var requestData = requestsQueue[0];
			// The returned Task is not awaited; the chain continues from its continuation.
			SendRequestAndRemoveFromQueue(requestData);
		}

		private async Task SendRequestAndRemoveFromQueue(RequestData requestData)
		{
			await SendRequestWithCoroutine(requestData);
			RemoveFirstRequest(requestData);
		}

		private static async Task SendRequestWithCoroutine(RequestData requestData)
		{
			var loading = true;
			Coroutines.StartRemoteCoroutine(SendRequest(requestData), () => loading = false);

			var time = 0f;
			try
			{

				// Waits while summing frame deltaTime. After more than 33 seconds it logs and
				// returns, so the request is removed even though the coroutine has not signalled
				// completion.
				while (loading)
				{
					time += UnityEngine.Time.deltaTime;
					await Task.Yield();
					if (time > 33) 
					{
						IxvotraLogger.Critical("cant send request => too_long", false);
						return;
					}
				}
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, so the request is still removed and the
				// queue advances.
				IxvotraLogger.Critical("SendRequestWithCoroutine error: " + e.StackTrace, true);
			}
		}
		
		/// <summary>
		/// Transport failure passes on the HTTP code with Text, or with Error when Text is empty.
		/// For example, 404 with empty Text gives ApiError(404, Error).
		/// </summary>
		private static void HandleRequestResult(RequestData requestData, WebUtils.RequestResult result)
		{
			if (requestData.DoneCallback == null) return;

			if (!result.Success)
			{
				var errorCode = (int) result.Code;
				requestData.DoneCallback(new ApiError(errorCode, 
					string.IsNullOrEmpty(result.Text) ? result.Error : result.Text), null);
				return;
			}
			
			// request done with error
			if (!string.IsNullOrEmpty(result.Error))
			{
				requestData.DoneCallback(new ApiError(500, result.Error), null);
				return;
			}
			
			requestData.DoneCallback(null, result.Text);
		}

		private static bool IsError(long code)
		{
			// Passed to WebUtils as its error predicate; only code 0 counts.
			return code == 0;
		}

		private static IEnumerator SendRequest(RequestData requestData)
		{
			IEnumerator routine = null;
				
			try
			{
				routine = WebUtils.SendWebRequest(requestData.Config,
					requestData.Url,
					requestData.Headers,
					requestData.Body,
					requestData.Token,
					requestData.GetMethod(),
					null,
					(result) => HandleRequestResult(requestData, result),
					IsError, true,
					requestData.RequestType);
			}
			catch (Exception e)
			{
				// If building the routine throws, the callback still gets a result with code 0 and
				// the exception message.
				routine = null;
				IxvotraLogger.Critical("cant send request => " + e, true);
				HandleRequestResult(requestData, new WebUtils.RequestResult("", 0L, e.Message));
			}				
				
			if (routine != null)
				yield return routine;
		}
		
		private void RemoveFirstRequest(RequestData requestData)
		{
			// Removes the request by reference rather than by index 0, because an important
			// request may have been inserted ahead of the one in flight.
			requestsQueue.Remove(requestData);
			UpdateTime();
			SendNextRequest();
		}

		private void UpdateTime()
		{
			lastUpdateTime = DateTime.UtcNow;
		}
	}
}
