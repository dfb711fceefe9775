/*
 * Sign-hash request body. No member has an initializer, so each one, including the hashes list, is
 * sent as null unless assigned; the hashes keep their list order in the JSON array.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.TrustedSIC;

public class GPATrustedSICSignHashDataReq
{
    [JsonProperty("credentialID")]
    public string CredentialID { get; set; }
    
    [JsonProperty("SAD")]
    public string SAD { get; set; }
    
    [JsonProperty("hashes")]
    public List<string> Hashes { get; set; }
    
    [JsonProperty("hashAlgorithmOID")]
    public string HashAlgorithmOID { get; set; }
    
    [JsonProperty("signAlgo")]
    public string SignAlgo { get; set; }
}
