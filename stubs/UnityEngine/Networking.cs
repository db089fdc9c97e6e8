// Stand-in for the game engine: its web requests, done as real HTTP through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest starts the request on a task; isDone turns true when it ends.
    /// responseCode is 0 after a transport error; error is set for a transport error and for a
    /// status of 400 or more.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly string _url;
        private readonly string _method;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private volatile bool _isDone;
        private bool _aborted;

        public UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Stored only: the stand-in's handlers hold nothing that needs freeing.</summary>
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        /// <summary>Stored only: the stand-in's handlers hold nothing that needs freeing.</summary>
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }

        public bool isDone => _isDone;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        /// <summary>0 while the request runs, 1 once it is done.</summary>
        public float downloadProgress => _isDone ? 1f : 0f;

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (timeout > 0)
                _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(_method), _url))
                {
                    if (uploadHandler != null)
                        message.Content = new ByteArrayContent(uploadHandler.data);
                    // Content-* headers go with the body.
                    foreach (var header in _headers)
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                            message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);

                    using (var response = await Client.SendAsync(message, _cancel.Token))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler?.Receive(await response.Content.ReadAsByteArrayAsync());
                        if (responseCode >= 400)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                            result = Result.ProtocolError;
                        }
                        else
                        {
                            result = Result.Success;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                responseCode = 0;
                error = _aborted ? "Request aborted" : _cancel.IsCancellationRequested ? "Request timeout" : Message(e);
                result = Result.ConnectionError;
            }
            _isDone = true;
        }

        private static string Message(Exception e)
        {
            while (e.InnerException != null)
                e = e.InnerException;
            return e.Message;
        }

        /// <summary>Stops a running request; it ends with the error "Request aborted".</summary>
        public void Abort()
        {
            _aborted = true;
            _cancel.Cancel();
        }

        public void Dispose()
        {
            if (!_isDone)
                Abort();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
        }

        internal override bool Done => _request.isDone;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    public class DownloadHandler
    {
        /// <summary>The body received; null until the response has been read.</summary>
        public byte[] data { get; private set; }

        /// <summary>The body as UTF-8 text; empty when there is none.</summary>
        public string text => data == null || data.Length == 0 ? "" : Encoding.UTF8.GetString(data);

        internal void Receive(byte[] body)
        {
            data = body;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;

        /// <summary>The received image, or null when the body is not a PNG or JPEG.</summary>
        public Texture2D texture
        {
            get
            {
                if (_texture == null && data != null)
                {
                    var loaded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (loaded.LoadImage(data))
                        _texture = loaded;
                }
                return _texture;
            }
        }
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
