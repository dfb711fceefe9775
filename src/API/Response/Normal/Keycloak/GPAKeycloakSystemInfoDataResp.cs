/*
 * Keycloak system info response that carries the version and the server time as strings, each
 * empty when its key is missing.
 */
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Keycloak;

public class GPAKeycloakSystemInfoDataResp : ValleVia.API.Object.Normal.Keycloak.GPAKeycloakBaseObj
{
    [JsonProperty("version")]
    public string Version { get; set; } = string.Empty;
    
    [JsonProperty("server_time")]
    public string ServerTime { get; set; } = string.Empty;
}
