/*
 * Receives the JSON of a Keycloak token response, binding each OAuth 2.0 and OpenID Connect field
 * by its exact key name.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Keycloak
{
    public class GPAKeycloakTokenObj
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        /// <summary>
        /// Seconds until the access token expires, per OAuth 2.0; 0 when the key is absent.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("refresh_expires_in")]
        public int RefreshExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;
     
        [JsonProperty("token_type")]
        public string TokenType { get; set; } = string.Empty;
      
        [JsonProperty("id_token")]
        public string IdToken { get; set; } = string.Empty;
   
        /// <summary>
        /// The key contains hyphens, so this explicit name is the only way to bind it.
        /// </summary>
        [JsonProperty("not-before-policy")]
        public int NotBeforePolicy { get; set; }
      
        [JsonProperty("session_state")]
        public string SessionState { get; set; } = string.Empty;

        [JsonProperty("scope")]
        public string Scope { get; set; } = string.Empty;
    }
}
