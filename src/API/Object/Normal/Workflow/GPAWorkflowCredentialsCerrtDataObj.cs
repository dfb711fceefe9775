/*
 * Holds one credential's certificate data as read from JSON: its id, mode, status and certificate
 * text, its validity bounds kept as raw strings, and the issuer and subject distinguished names as
 * nested objects. Every string starts empty and both nested objects start as new instances, so a
 * key absent from the JSON still leaves a non-null value.
 */
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowCredentialsCerrtDataObj
    {
        [JsonProperty("credential_id")]
        public string CredentialId { get; set; } = string.Empty;
        [JsonProperty("Mode")]
        public string Mode { get; set; } = string.Empty;
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;
        [JsonProperty("cert")]
        public string Cert { get; set; } = string.Empty;
        [JsonProperty("issuer_dn")]
        public IssuerDN Issuer { get; set; } = new IssuerDN();
        [JsonProperty("subject_dn")]
        public SubjectDN Subject { get; set; } = new SubjectDN();
        [JsonProperty("valid_from")]
        public string ValidFrom { get; set; } = string.Empty;
        [JsonProperty("valid_to")]
        public string ValidTo { get; set; } = string.Empty;

        /// <summary>
        /// These nested properties have no JsonProperty names, so JSON keys are matched to the
        /// property names C, CN and O themselves.
        /// </summary>
        public class IssuerDN
        {
            public string C { get; set; } = string.Empty;
            public string CN { get; set; } = string.Empty;
            public string O { get; set; } = string.Empty;
        }

        public class SubjectDN
        {
            public string UID { get; set; } = string.Empty;
            public string ST { get; set; } = string.Empty;
            public string C { get; set; } = string.Empty;
            public string CN { get; set; } = string.Empty;
        }
    }
}
