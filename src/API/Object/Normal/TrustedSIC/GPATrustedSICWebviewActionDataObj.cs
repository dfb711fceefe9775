/*
 * Models a web view message as an action string plus a nested data block holding status, SAD, bill
 * code, expiry and credential id. Action and Status stay strings. The nested enums pair each
 * expected text with a number through a Description attribute equal to the member name.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICWebviewActionDataObj
    {
        /// <summary>
        /// UNKNOWN is zero, so a default-valued TrustedWebViewAction reads as UNKNOWN.
        /// </summary>
        public enum TrustedWebViewAction
        {
            [Description("UNKNOWN")]
            UNKNOWN = 0,
            [Description("OWNER_MANAGEMENT")]
            OWNER_MANAGEMENT = 1,
            [Description("CREDENTIALS_ISSUE")]
            CREDENTIALS_ISSUE = 2,
            [Description("CREDENTIALS_AUTHORIZE")]
            CREDENTIALS_AUTHORIZE = 3,
        }
        public enum TrustedWebViewStatus
        {
            [Description("UNKNOWN")]
            UNKNOWN = 0,
            [Description("CLOSED")]
            CLOSED = 1,
            [Description("ISSUE")]
            ISSUE = 2,
            [Description("SUCCESS")]
            SUCCESS = 3,
            [Description("FAILED")]
            FAILED = 4,
            [Description("CANCEL")]
            CANCEL = 5,
            [Description("TIMEOUT")]
            TIMEOUT = 6,
        }

        /// <summary>
        /// Kept as a string rather than the enum, so text outside TrustedWebViewAction still
        /// deserializes instead of failing.
        /// </summary>
        [JsonProperty("action")]
        public string? Action { get; set; }
        [JsonProperty("data")]
        public TrustedWebViewData? Data { get; set; }

        public class TrustedWebViewData
        {
            [JsonProperty("status")]
            public string? Status { get; set; }
            [JsonProperty("SAD")]
            public string? SAD { get; set; }
            [JsonProperty("authorizeBillcode")]
            public string? AuthorizeBillcode { get; set; }
            [JsonProperty("expiresIn")]
            public int? ExpiresIn { get; set; }
            [JsonProperty("credentialId")]
            public string? CredentialId { get; set; }
        }
    }
}
