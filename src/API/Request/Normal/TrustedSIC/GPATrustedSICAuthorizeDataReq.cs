/*
 * Authorization body for one credential. The signature count is a string, so a count of 1 is sent
 * as "1"; the digests and view objects are nullable and are sent as null when unset.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.TrustedSIC;

public class GPATrustedSICAuthorizeDataReq
{
    [JsonProperty("credentialID")]
    public string CredentialId { get; set; }
    
    [JsonProperty("numSignatures")]
    public string NumSignatures { get; set; }
    
    [JsonProperty("documentDigests")]
    public GPATrustedSICDocDigestsDataObj? DocumentDigests { get; set; }
    
    [JsonProperty("view")]
    public GPATrustedSICViewDataObj? View { get; set; }
}
