/*
 * Holds the outcome of one web request: a text result, a numeric status code and an error message.
 * Success is true only for code 200, and the code starts at -1 and returns to -1 on Reset, so a
 * fresh or reset result never counts as success. SetResult clears the error, but SetError keeps
 * any earlier result.
 */
using System.Net.Http;
using System.Security.Cryptography;
using Elrolix.Data.v2;
using UnityEngine.Networking;

namespace Elrolix.Dictionaries
{
    public class WWWResult
    {
        private long _code = -1;
        private string _result;
        private string _error;

        public bool Success => _code == CODE_SUCCESS;

        private const long CODE_SUCCESS = 200;

        public void SetResult(string result, long code = CODE_SUCCESS)
        {
            _result = result;
            _code = code;
            _error = null;
        }

        public void SetError(string error, long code)
        {
            _error = error;
            _code = code;
        }

        public string GetResult()
        {
            return _result;
        }

        public long GetCode()
        {
            return _code;
        }

        public void Reset()
        {
            _code = -1;
            _result = null;
            _error = null;
        }

        public string GetError()
        {
            return _error;
        }

        /// <summary>
        /// Joins the code and the message, so code 404 with "Not Found" gives "[404] Not Found".
        /// </summary>
        public string GetFullError()
        {
            return $"[{_code}] {_error}";
        }
    }
}
