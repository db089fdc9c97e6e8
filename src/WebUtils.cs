/*
 * Sends HTTP requests inside a Unity coroutine, retrying on each base URL and failing over to the
 * next mirror. RequestsConfig holds the mirror list, the timeout and the attempt count, plus a
 * rotating mirror index that persists across calls sharing the same config. SendWebRequest builds
 * each attempt through CreateRequest and SetupRequest, enforces its own frame-timed timeout, and
 * reports start and finish to the network callbacks. It hands the last RequestResult to onDone.
 * The caller must drive it as a coroutine for it to advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using Elrolix.API;
using static Elrolix.Constants;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Elrolix
{
    public class WebUtils
    {
        public class RequestsConfig
        {
            /// <summary>
            /// This index is not reset between requests, so after a failover later calls that use
            /// this config start on the mirror that was moved to.
            /// </summary>
            int _currentBaseUrlIndex = 0;
            string[] _baseUrls;

            /// <summary>
            /// Zero when there is no URL list. SendWebRequest then makes no attempt and passes null
            /// to onDone.
            /// </summary>
            public int MirrorsCount => _baseUrls?.Length ?? 0;

            public int TimeOut { get; }
            public int Attempts { get; }

            /// <summary>
            /// Defaults to a 10 second timeout and 3 attempts. Configured values are clamped into 5
            /// to 30 seconds and 1 to 5 attempts, so a timeout of 60 becomes 30 and 0 retries
            /// become 1. A custom CDN replaces the whole mirror list with its single URL.
            /// </summary>
            public static RequestsConfig CreateForCDN()
            {
                int timeout = 10;
                int attempts = 3;
                
                var urls = GeneralConstants.CDN_URLS;
                var elrolixConfig = ElrolixConfiguration.Instance;
                if (elrolixConfig != null)
                {
                    timeout = Mathf.Clamp(elrolixConfig.Timeout, 5, 30);
                    attempts = Mathf.Clamp(elrolixConfig.Retries, 1, 5);

                    if (elrolixConfig.UseCustomCDN)
                        urls = new[] { elrolixConfig.Url };
                }

                return new RequestsConfig(urls, timeout, attempts);
            }

            public RequestsConfig(string[] baseUrls, int timeout, int attempts)
            {
                _baseUrls = baseUrls;
                TimeOut = timeout;
                Attempts = attempts;
            }

            public string GetCurrentBaseUrl()
            {
                // An empty URL array makes this index throw.
                return _baseUrls[_currentBaseUrlIndex];
            }
            
            /// <summary>
            /// Wraps around, so with three mirrors the index goes 0, 1, 2, then back to 0.
            /// </summary>
            public string GetNextBaseUrl()
            {
                _currentBaseUrlIndex++;
                if (_currentBaseUrlIndex >= _baseUrls.Length)
                    _currentBaseUrlIndex = 0;
                
                return GetCurrentBaseUrl();
            }
        }

        /// <summary>
        /// Success means code 200 exactly. The one-argument constructor sets that code, so it
        /// stands for any response without an error, whatever the actual HTTP status.
        /// </summary>
        public class RequestResult
        {
            string _result;
            string _error;
            const long CODE_SUCCESS = 200;
            public bool Success => _code == CODE_SUCCESS;

            public long Code => _code;
            public string Text => _result;
            public string Error => _error;

            long _code = -1;

            public RequestResult(string result)
            {
                _result = result;
                _code = CODE_SUCCESS;
            }

            public RequestResult(string result, long code, string message)
            {
                _result = result;
                _code = code;
                _error = message;
            }
        }
        
        /// <summary>
        /// The response is buffered in memory so its text can be read after completion. Both
        /// handlers are disposed together with the request. The custom headers go on first and the
        /// bearer token after them. A non-null body is serialized to JSON and uploaded as raw UTF-8
        /// bytes.
        /// </summary>
        static void SetupRequest(RequestsConfig config, Dictionary<string, string> headers, Dictionary<string, object> body, string token, UnityWebRequest request)
        {
            request.timeout = config.TimeOut;

            request.downloadHandler = new DownloadHandlerBuffer();
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;

            if (headers != null)
                foreach (var pair in headers)
                    request.SetRequestHeader(pair.Key, pair.Value);

            if (!string.IsNullOrEmpty(token))
                request.SetRequestHeader("Authorization", "Bearer " + token);

            if (body != null)
            {
                var sendData = JsonConvert.SerializeObject(body);
                byte[] jsonToSend = Encoding.UTF8.GetBytes(sendData);
                request.uploadHandler = new UploadHandlerRaw(jsonToSend);
            }
        }

        /// <summary>
        /// Returns null for any method other than post, patch, delete or get.
        /// </summary>
        static UnityWebRequest CreateRequest(RequestsConfig config, string url, Dictionary<string, string> headers, Dictionary<string, object> body, 
            string token, string method)
        {
            UnityWebRequest request = null;

            // The method name is matched case-insensitively. Post and patch use the general
            // constructor with the upper-cased verb, while delete and get use Unity's factory
            // helpers. Any other name leaves the request null.
            switch (method.ToLower())
            {
                case "post":
                case "patch":
                    request = new UnityWebRequest(url, method.ToUpper());
                    SetupRequest(config, headers, body, token, request);
                    break;
                case "delete":
                    request = UnityWebRequest.Delete(url);
                    SetupRequest(config, headers, body, token, request);
                    break;
                case "get":
                    request = UnityWebRequest.Get(url);
                    SetupRequest(config, headers, body, token, request);
                    break;
            }

            return request;
        }

        public static IEnumerator SendWebRequest(RequestsConfig config, string path, Dictionary<string, string> headers,
            Dictionary<string, object> body, string token, string method, Action<float> onProgress, Action<RequestResult> onDone,
            Func<long, bool> isError, bool log, RequestType requestType)
        {
            // Counts how many mirrors are left to try, so each mirror gets at most one round of
            // attempts per call.
            int mirrorsAttempts = config.MirrorsCount;

            RequestResult result = null;
            string url = "";
            string relativePath = path;
            string domain = "";
            
            bool shouldReport = ElrolixApiRequestsManager.RequestData.ShouldReportRequest(requestType);
            bool isCDNRequest = (requestType == RequestType.CDN);
            
            int totalAttempts = 0;
            float startTime = Time.realtimeSinceStartup;
            
            while (mirrorsAttempts > 0)
            {
                var baseUrl = config.GetCurrentBaseUrl();
                // Joins the base and the path with exactly one slash, so base "b" with path "/p"
                // or "p" gives "b/p". An empty path throws on path[0].
                if (baseUrl[baseUrl.Length - 1] != '/')
                    baseUrl += "/";
                url = baseUrl + (path[0] == '/' ? path.Substring(1) : path);
                domain = baseUrl;

                // The start callback fires once per mirror, not once per attempt.
                if (Callbacks.OnNetworkDownloadStarted != null && shouldReport)
                {
                    var downloadInfo = new Callbacks.NetworkDownloadInfo(url, relativePath, domain, isCDNRequest);
                    Callbacks.OnNetworkDownloadStarted(downloadInfo);
                }
                
                var attempts = config.Attempts;

                while (attempts > 0)
                {
                    totalAttempts++;
                    using (var request = CreateRequest(config, url, headers, body, token, method))
                    {
                        bool handled = false;

                        request.timeout = config.TimeOut;
                        request.SendWebRequest();

                        float time = 0;
                        // Polls once per frame, reporting download progress each time. Its own
                        // timer aborts the request after TimeOut seconds and records a 408
                        // "timeout" result. That handled result skips retries and moves on to the
                        // next mirror.
                        while (!request.isDone)
                        {
                            yield return null;
                            onProgress?.Invoke(request.downloadProgress);

                            time += Time.deltaTime;
                            if (time > config.TimeOut)
                            {
                                request.Abort();
                                result = new RequestResult(request.downloadHandler.text, 408, "timeout");
                                handled = true;
                                break;
                            }
                        }

                        if (!handled)
                        {
                            // An empty error counts as success whatever the status code, and it
                            // leaves the attempt loop.
                            if (string.IsNullOrEmpty(request.error))
                            {
                                result = new RequestResult(request.downloadHandler.text);
                                break;
                            }

                            result = new RequestResult(request.downloadHandler.text, request.responseCode, request.error);
                            // When isError returns true, the code is final and the loop ends
                            // without a retry. Otherwise one attempt is used up, and while any
                            // remain there is a 0.1 second wait and a new send. With Attempts = 3
                            // and repeated 500 responses judged retryable, the request is sent
                            // three times.
                            if (!isError(request.responseCode))
                            {
                                attempts--;
                                if (attempts != 0)
                                {
                                    yield return new WaitForSeconds(0.1f);
                                    if (result.Success || isError(result.Code))
                                        break;
                                    continue;
                                }
                            }
                        }
                    }

                    // Any path that reaches this line ends the attempts on this mirror.
                    break;
                }

                // Only a success stops the mirror loop. Any failure advances the shared mirror
                // index.
                if (result != null && result.Success)
                    break;
                
                mirrorsAttempts--;
                config.GetNextBaseUrl();
            }


            // Failures are logged only when the caller asks for it.
            if (result != null && !result.Success)
            {
                if (log)
                    IxvotraLogger.Debug($"SendWebRequest problem: {result.Code} => {result.Error} => {result.Text}: {url}");
            }
            
            // Time runs from the first send to the end of the call, including retries, waits and
            // mirror changes. Size is the UTF-8 byte count of the final response text, so 2048
            // bytes over 0.5 seconds gives 4 KB/s. The attempt count covers all mirrors.
            if (Callbacks.OnNetworkDownloadFinished != null && shouldReport)
            {
                float totalTime = Time.realtimeSinceStartup - startTime;
                
                long dataSize = 0;
                if (result != null && !string.IsNullOrEmpty(result.Text))
                {
                    dataSize = System.Text.Encoding.UTF8.GetByteCount(result.Text);
                }
                
                float speedKBps = 0;
                if (totalTime > 0)
                {
                    speedKBps = (dataSize / 1024f) / totalTime;
                }
                
                var downloadCompletedInfo = new Callbacks.NetworkDownloadCompletedInfo(
                    url, relativePath, domain, isCDNRequest,
                    totalTime * 1000f, speedKBps, dataSize,
                    result != null && result.Success,
                    result != null ? (int)result.Code : -1,
                    result != null ? result.Error : "Unknown error",
                    totalAttempts
                );
                
                Callbacks.OnNetworkDownloadFinished(downloadCompletedInfo);
            }
            
            // Receives the last result, which may be a failure or null when no mirror was tried.
            onDone?.Invoke(result);
        }
    }
}
