/*
 * Joins a credential id and description with nested key and certificate objects.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICCredentialInfoDataObj
    {
        [JsonProperty("credentialID")]
        public string? CredentialID { get; set; }
        [JsonProperty("description")]
        public string? Description { get; set; }
        [JsonProperty("key")]
        public GPATrustedSICKeyDataObj? Key { get; set; }
        [JsonProperty("cert")]
        public GPATrustedSICCertDataObj? Cert { get; set; }

        /// <summary>
        /// SCAL has no JsonProperty but still maps under its own name, because this class uses
        /// default opt-out serialization.
        /// </summary>
        public string? SCAL { get; set; }
    }
}
