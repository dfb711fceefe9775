/*
 * Common result for Keycloak requests. The class is opt-in, so Json.NET reads and writes only
 * error_code and error_description. The success, expired-refresh-token and no-internet flags and
 * Message have no JSON mapping and are set in code.
 */
using ValleVia.Services;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.Keycloak
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class GPAKeycloakBaseObj
    {
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ErrorCode { get; set; }

        /// <summary>
        /// A null error_description in the response is skipped, so this stays an empty string
        /// rather than null.
        /// </summary>
        [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string ErrorDescription { get; set; } = string.Empty;

        public bool IsSuccess { get; set; } = false;

        public bool IsExpiredRefreshToken { get; set; } = false;

        public bool IsDisconnectedInternet { get; set; } = false;

        /// <summary>
        /// Starts as the localized system-error text, looked up each time an instance is
        /// constructed, and is shown unless code replaces it.
        /// </summary>
        public string Message { get; set; } = GPALanguageService.Instance.GetValue(@"MsgSystemError");
    }
}
