/*
 * Request body for a Keycloak user check: username, email, citizen pid and mode are each sent only
 * when non-null, because null values are skipped on serialization.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.Keycloak
{
    public class GPAKeycloakCheckUserObj
    {
        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Username { get; set; }

        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Email { get; set; }

        [JsonProperty("citizenPid", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string CitizenPid { get; set; }

        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string Mode { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so it never enters the JSON body; it stays a local flag, false unless
        /// set.
        /// </summary>
        [JsonIgnore]
        public bool IsCheckEmail { get; set; } = false;
    }
}
