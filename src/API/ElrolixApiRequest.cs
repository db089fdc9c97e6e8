/*
 * Builder for one backend call. A constructor fixes the URL, body, config, callback and request
 * type, and setters adjust the token, headers and flags. A verb method then copies the fields into
 * a RequestData and queues it with ElrolixApiRequestsManager. Requests are saved by default; Get
 * and the unsaveable and auth marks turn saving off, and the important flag is passed along to the
 * queue.
 */
#region

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace Elrolix.API
{
    internal class ElrolixApiRequest : IElrolixApiRequest
    {
        private string url;

        private string token;
        private ElrolixApiRequestsManager.Method method;
        private Dictionary<string, object> body;
        private Dictionary<string, string> headers;
        private Action<ApiError, string> callback;

        /// <summary>
        /// Copied into RequestData.NeedToSave; it stays true unless Get or a mark method clears it.
        /// </summary>
        private bool savePost = true;
        private WebUtils.RequestsConfig config;
        private bool important;
        private RequestType requestType;

        /// <summary>
        /// Takes an explicit method; Post() then sends with that method unchanged.
        /// </summary>
        public ElrolixApiRequest(string url, Dictionary<string, object> body, ElrolixApiRequestsManager.Method method, WebUtils.RequestsConfig config, Action<ApiError, string> callback, RequestType requestType)
        {
            this.url = url;
            this.requestType = requestType;
            this.body = body;
            this.callback = callback;
            this.method = method;
            this.config = config;

            // Every request starts with a JSON content type, which SetHeader can replace.
            headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/json"}
            };
        }

        public ElrolixApiRequest(string url, Dictionary<string, object> body, WebUtils.RequestsConfig config, Action<ApiError, string> callback, RequestType requestType)
        {
            this.url = url;
            this.requestType = requestType;
            this.body = body;
            this.callback = callback;
            // The method is inferred from the body: null means Get, anything else means Post.
            // Get() keeps whatever method is set here and only disables saving.
            method = body != null ? ElrolixApiRequestsManager.Method.Post : ElrolixApiRequestsManager.Method.Get;
            this.config = config;

            headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/json"}
            };
        }

        public ElrolixApiRequest SetCallback(Action<ApiError, string> callback)
        {
            this.callback = callback;
            return this;
        }

        public IElrolixApiRequest SetToken(string token)
        {
            this.token = token;
            return this;
        }

        /// <summary>
        /// A later call with the same key overwrites the earlier value.
        /// </summary>
        public IElrolixApiRequest SetHeader(string key, string value)
        {
            if (headers.ContainsKey(key))
                headers[key] = value;
            else
                headers.Add(key, value);

            return this;
        }

        /// <summary>
        /// Auth requests get no marking beyond being unsaveable.
        /// </summary>
        public IElrolixApiRequest MarkAsAuth()
        {
            return MarkAsUnsaveable();
        }

        public IElrolixApiRequest MarkAsUnsaveable()
        {
            savePost = false;
            return this;
        }

        public IElrolixApiRequest MarkImportant()
        {
            important = true;
            return this;
        }


        /// <summary>
        /// Delete and Patch override the method before sending; Post sends with the stored one.
        /// </summary>
        public void Delete()
        {
            method = ElrolixApiRequestsManager.Method.Delete;
            PrepareAndSendRequest();
        }

        public void Get()
        {
            savePost = false;
            PrepareAndSendRequest();
        }

        public void Post()
        {
            PrepareAndSendRequest();
        }

        public void Patch()
        {
            method = ElrolixApiRequestsManager.Method.Patch;
            PrepareAndSendRequest();
        }

        private void PrepareAndSendRequest()
        {
            var request = ConvertRequest();
            // Every verb call builds a fresh RequestData from the fields as they stand at that
            // moment.
            ElrolixApiRequestsManager.EnqueueRequest(request, important);
        }

        private ElrolixApiRequestsManager.RequestData ConvertRequest()
        {
            return new ElrolixApiRequestsManager.RequestData
            {
                Url = url,
                Token = token,
                Headers = headers,
                Body = body,
                DoneCallback = callback,
                NeedToSave = savePost,
                Method = method,
                Config = config,
                RequestType = requestType
            };
        }
    }
}
