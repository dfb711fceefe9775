/*
 * Getway response that adds status and token strings, both defaulting to empty, plus a single
 * GPAGetwayFileItemObj under "signers" that starts as a new instance.
 */
using ValleVia.API.Object.Normal.Getway;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Getway;

public class GPAGetwayBaseDataResp: ValleVia.API.Object.Normal.Getway.GPAGetwayBaseObj
{
    [JsonProperty("status")]
    public string Status { get; set; } = string.Empty;
    
    [JsonProperty("token")]
    public string Token { get; set; } = string.Empty;
    
    [JsonProperty("signers")]
    public GPAGetwayFileItemObj Signers { get; set; } = new();
}
