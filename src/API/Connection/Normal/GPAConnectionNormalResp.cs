/*
 * Holds one HTTP reply as raw text with its status, success and no-internet flags and headers, and
 * parses the body into any type on demand.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace ValleVia.API.Connection.Normal
{
    public class GPAConnectionNormalResp
    {
        public HttpStatusCode StatusCode { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsDisconnectedInternet { get; set; } = false;
        public string RawResponse { get; set; } = string.Empty;
        public Dictionary<string, string> ResponseHeaders { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Any parse exception yields default for T instead of throwing.
        /// </summary>
        public T? Deserialize<T>()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(RawResponse);
            }
            catch
            {
                return default;
            }
        }
    }
}
