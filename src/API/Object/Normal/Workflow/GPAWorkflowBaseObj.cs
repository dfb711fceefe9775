/*
 * Common envelope for workflow API responses. Because of opt-in serialization, only the four
 * JsonProperty strings take part in JSON, and any of them that are null are left out when writing.
 * The JsonIgnore flags and ProfileId are set in code only.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.Workflow
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GPAWorkflowBaseObj
    {
        [DefaultValue(null)]
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string? Message { get; set; } = null;
        [DefaultValue(null)]
        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
        public string? ErrorDescription { get; set; } = null;
        /// <summary>
        /// Unlike its siblings this starts as "0", so a fresh object writes error_code unless the
        /// value is cleared to null.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        public string? ErrorCode { get; set; } = "0";
        [DefaultValue(null)]
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public string? Status { get; set; } = null;
        [JsonIgnore]
        public bool IsSuccess { get; set; } = false;
        [JsonIgnore]
        public bool IsExpiredRefreshToken { get; set; } = false;
        [JsonIgnore]
        public bool IsDisconnectedInternet { get; set; } = false;
        [JsonIgnore]
        public long ProfileId { get; set; } = 0;

    }
}
