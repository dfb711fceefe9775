/*
 * Request for the credentials of one user ID. credentialInfo and certInfo default to true, so both
 * flags are sent as true unless set to false.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.TrustedSIC;

public class GPATrustedSICGetCredentialsDataReq
{
    [JsonProperty("userID")]
    public string UserID { get; set; }
    
    [JsonProperty("credentialInfo")]
    public bool CredentialInfo { get; set; } = true;
    
    [JsonProperty("certInfo")]
    public bool CertInfo { get; set; } = true;
}
