/*
 * Keycloak response for an automatic citizen update. All five strings default to empty, so a key
 * missing from the JSON leaves "" rather than null; the mode key is written as "Mode".
 */
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Keycloak;

public class GPAKeycloakAutoUpdateCitizenDataResp : GPAKeycloakBaseObj
{
    [JsonProperty("state")]
    public string State { get; set; } = string.Empty;
    
    [JsonProperty("Mode")]
    public string Mode { get; set; } = string.Empty;
    
    [JsonProperty("transactionId")]
    public string TransactionId { get; set; } = string.Empty;
    
    [JsonProperty("status")]
    public string Status { get; set; } = string.Empty;

    [JsonProperty("lastError")]
    public string LastError { get; set; } = string.Empty;
}
