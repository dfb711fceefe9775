/*
 * Holds the common reply fields of a trusted-signing call: handle, token, messages, error codes
 * and access token. Under opt-in serialization, only the members that carry JsonProperty are
 * written to or read from JSON. The remaining flags and the header value are set in code.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GPATrustedSICBaseObj
    {
        [JsonProperty("handle", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? Handle { get; set; }
        [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? token { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? Message { get; set; }

        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ErrorDescription { get; set; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? Description { get; set; }

        /// <summary>
        /// Without JsonProperty, opt-in serialization skips these flags, so they stay false after
        /// deserialization until code sets them.
        /// </summary>
        public bool IsSuccess { get; set; } = false;
        public bool IsExpiredRefreshToken { get; set; } = false;
        public bool IsDisconnectedInternet { get; set; } = false;
        [JsonIgnore]
        public string? RespHeaderCustomerId { get; set; }

        /// <summary>
        /// A JSON null is ignored on read, so ErrorCode and Code keep "0" when the reply sends null
        /// or leaves them out.
        /// </summary>
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ErrorCode { get; set; } = "0";

        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? Code { get; set; } = "0";

        [JsonProperty("access_token", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? AccessToken { get; set; } = string.Empty;
    }
}
