/*
 * Sign-hash response with a nullable signature list and a response ID, each null when its key is
 * missing.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedSIC;

public class GPATrustedSICSignHashDataResp : ValleVia.API.Object.Normal.TrustedSIC.GPATrustedSICBaseObj
{
    [JsonProperty("signatures")]
    public List<string>? Signatures { get; set; }
    
    [JsonProperty("responseID")]
    public string? ResponseId { get; set; }
}
