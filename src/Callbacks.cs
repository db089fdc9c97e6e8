using System;

namespace Elrolix
{
    /// <summary>
    /// Hooks the game may set to watch the SDK's network downloads. WebUtils raises them for the
    /// requests it reports: Started once per mirror tried, Finished once per request.
    /// </summary>
    public static class Callbacks
    {
        public static Action<NetworkDownloadInfo> OnNetworkDownloadStarted;
        public static Action<NetworkDownloadCompletedInfo> OnNetworkDownloadFinished;

        public class NetworkDownloadInfo
        {
            /// <summary>
            /// Full address: mirror base URL plus the relative path.
            /// </summary>
            public string Url { get; }
            public string RelativePath { get; }
            /// <summary>
            /// The mirror base URL, ending in "/".
            /// </summary>
            public string Domain { get; }
            public bool IsCDNRequest { get; }

            public NetworkDownloadInfo(string url, string relativePath, string domain, bool isCDNRequest)
            {
                Url = url;
                RelativePath = relativePath;
                Domain = domain;
                IsCDNRequest = isCDNRequest;
            }
        }

        /// <summary>
        /// Outcome of a whole request over every mirror and attempt; Url and Domain are those of
        /// the last mirror tried.
        /// </summary>
        public class NetworkDownloadCompletedInfo : NetworkDownloadInfo
        {
            public float TotalTimeMs { get; }
            public float SpeedKBps { get; }
            /// <summary>
            /// UTF-8 byte count of the reply text.
            /// </summary>
            public long DataSize { get; }
            public bool Success { get; }
            /// <summary>
            /// HTTP status, 408 for the SDK's own timeout, 0 for no reply, -1 when nothing ran.
            /// </summary>
            public int Code { get; }
            public string Error { get; }
            public int Attempts { get; }

            public NetworkDownloadCompletedInfo(string url, string relativePath, string domain, bool isCDNRequest,
                float totalTimeMs, float speedKBps, long dataSize, bool success, int code, string error, int attempts)
                : base(url, relativePath, domain, isCDNRequest)
            {
                TotalTimeMs = totalTimeMs;
                SpeedKBps = speedKBps;
                DataSize = dataSize;
                Success = success;
                Code = code;
                Error = error;
                Attempts = attempts;
            }
        }
    }
}
