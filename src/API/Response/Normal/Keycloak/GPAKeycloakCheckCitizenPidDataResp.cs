/*
 * Keycloak response about a citizen PID. It holds three bools for sharing, permission and
 * ownership, which read false when their keys are absent, plus the PID and owner user ID, which
 * default to empty.
 */
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Keycloak;

public class GPAKeycloakCheckCitizenPidDataResp : ValleVia.API.Object.Normal.Keycloak.GPAKeycloakBaseObj
{
    [JsonProperty("citizenPid")]
    public string CitizenPid { get; set; } = string.Empty;

    [JsonProperty("alreadyShared")]
    public bool AlreadyShared { get; set; }
    
    [JsonProperty("allowed")]
    public bool Allowed { get; set; }
    
    [JsonProperty("currentUserIsOwner")]
    public bool CurrentUserIsOwner { get; set; }
    
    [JsonProperty("ownerUserId")]
    public string OwnerUserId { get; set; } = string.Empty;
}
