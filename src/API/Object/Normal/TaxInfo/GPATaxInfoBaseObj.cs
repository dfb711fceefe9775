/*
 * Common result for tax-info requests. Because the class is opt-in, Json.NET maps only the five
 * annotated error and message fields; the success, expired-refresh-token and no-internet flags
 * have no JSON mapping and must be set in code.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.TaxInfo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class GPATaxInfoBaseObj
    {
        /// <summary>
        /// A missing or null error_code is skipped while reading, so this keeps "0"; the same holds
        /// for Code below. Null is written only when code assigns it, and then it is left out of
        /// the output.
        /// </summary>
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ErrorCode { get; set; } = "0";

        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Code { get; set; } = "0";

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Message { get; set; }

        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ErrorDescription { get; set; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Description { get; set; }

        public bool IsSuccess { get; set; } = false;

        public bool IsExpiredRefreshToken { get; set; } = false;

        public bool IsDisconnectedInternet { get; set; } = false;
    }
}
