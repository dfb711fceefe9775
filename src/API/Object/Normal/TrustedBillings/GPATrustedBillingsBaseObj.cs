/*
 * Common result for billing requests. Because the class is opt-in, Json.NET maps only the five
 * annotated error and message fields, and the status flags and the header customer id are set in
 * code.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class GPATrustedBillingsBaseObj
    {
        /// <summary>
        /// A missing or null error_code is skipped while reading, so this keeps "0"; Code below
        /// behaves the same.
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

        /// <summary>
        /// Has no JSON mapping, so deserialization never fills it; code outside the serializer must
        /// set it.
        /// </summary>
        [JsonIgnore]
        public string RespHeaderCustomerId { get; set; }

        public bool IsDisconnectedInternet { get; set; } = false;
    }
}
