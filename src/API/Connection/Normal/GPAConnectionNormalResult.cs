/*
 * Typed outcome of an API call, carrying parsed Data plus status code, headers and failure flags.
 */
using ValleVia.Services;
using System.Collections.Generic;
using System.Net;

namespace ValleVia.API.Connection.Normal
{
    public class GPAConnectionNormalResult<T>
    {
        public bool IsSuccess { get; set; }
        public bool IsDisconnectedInternet { get; set; } = false;
        public bool IsExpiredRefreshToken { get; set; }
        public Dictionary<string, string> ResponseHeaders { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Defaults to the localized MsgSystemError text, read from the language service each time
        /// an instance is constructed.
        /// </summary>
        public string ErrorMessage
        {
            get; set;
        } = GPALanguageService.Instance.GetValue("MsgSystemError");
        public int ErrorCode { get; set; } = 0;
        public T? Data { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
