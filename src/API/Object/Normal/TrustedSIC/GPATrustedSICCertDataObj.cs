/*
 * Carries certificate details read from JSON: status, a list of certificate strings, issuer and
 * subject names, serial number and validity bounds. ValidFrom and ValidTo are kept as unparsed
 * strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICCertDataObj
    {
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("certificates")]
        public List<string>? Certificates { get; set; }
        [JsonProperty("issuerDN")]
        public string? IssuerDN { get; set; }
        [JsonProperty("serialNumber")]
        public string? SerialNumber { get; set; }
        [JsonProperty("subjectDN")]
        public string? SubjectDN { get; set; }
        [JsonProperty("validFrom")]
        public string? ValidFrom { get; set; }
        [JsonProperty("validTo")]
        public string? ValidTo { get; set; }
    }
}
