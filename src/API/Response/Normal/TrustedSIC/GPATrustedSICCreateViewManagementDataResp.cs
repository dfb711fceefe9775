/*
 * Response that carries a token and a view URL, each null when its key is absent.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedSIC;

public class GPATrustedSICCreateViewManagementDataResp : ValleVia.API.Object.Normal.TrustedSIC.GPATrustedSICBaseObj
{
    [JsonProperty("token")]
    public string Token { get; set; }

    [JsonProperty("viewUrl")]
    public string ViewUrl { get; set; }
}
