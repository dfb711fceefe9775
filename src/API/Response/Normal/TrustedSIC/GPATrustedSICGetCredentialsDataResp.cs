/*
 * Credentials response that holds an ID list and an info list. Neither has a default, so either
 * one is null when its key is absent.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedSIC;

public class GPATrustedSICGetCredentialsDataResp : ValleVia.API.Object.Normal.TrustedSIC.GPATrustedSICBaseObj
{
    [JsonProperty("credentialIDs")]
    public List<string> CredentialIDs { get; set; }

    [JsonProperty("credentialInfos")]
    public List<GPATrustedSICCredentialInfoDataObj> CredentialInfos { get; set; }
}
