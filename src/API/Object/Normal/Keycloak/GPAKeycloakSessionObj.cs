/*
 * Wraps the token object that Json.NET reads from the "token" key.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Keycloak
{
    public class GPAKeycloakSessionObj
    {
        [JsonProperty("token")]
        public GPAKeycloakTokenObj Token { get; set; }
    }
}
