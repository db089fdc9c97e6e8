using Newtonsoft.Json;

namespace Elrolix
{
    /// <summary>
    /// Base of every API, storage and load result. A reply body is read into it inside the
    /// envelope {"success": true, "data": ...}, so Success binds to "success" and each derived
    /// class keeps its own "data". Error is never sent by the server; it is set on the client when
    /// a call fails.
    /// </summary>
    public class ResponseData
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonIgnore]
        public Error Error { get; set; }

        public static T GetSuccessResponse<T>() where T : ResponseData, new()
        {
            return new T { Success = true };
        }

        public static T GetErrorResponse<T>(int code, string message) where T : ResponseData, new()
        {
            return new T { Success = false, Error = new Error { Code = code, Message = message } };
        }

        /// <summary>
        /// Hands the failure of one response on as another response type; the error object is
        /// shared, not copied.
        /// </summary>
        public static T GetErrorResponse<T>(ResponseData source) where T : ResponseData, new()
        {
            return new T { Success = false, Error = source.Error };
        }
    }
}
