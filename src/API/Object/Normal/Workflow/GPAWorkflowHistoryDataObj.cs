/*
 * Describes one signing-history record from JSON: its identifiers, status, timestamps, certificate
 * details and the client's device metadata, plus four search fields kept out of the JSON. Every
 * JSON property is nullable and marked NullValueHandling.Ignore, so a property left null is
 * omitted when the object is serialized, and a JSON null leaves it null. Status, certificate
 * profile, credential info and metadata are nested objects. The profile and credential types both
 * extend GPAWorkflowCertProfileDataObj and add fields of their own.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowHistoryDataObj
    {
        /// <summary>
        /// DefaultValue(null) records null as the default for serializer settings that consult it;
        /// it does not set the property, which starts null anyway.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public long? Id { get; set; }
        [JsonProperty("citizen_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? CitizenId { get; set; }
        [JsonProperty("transaction_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? TransactionId { get; set; }
        [JsonProperty("user_email", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? UserEmail { get; set; }
        [JsonProperty("application_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ApplicationId { get; set; }
        [JsonProperty("credential_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? CredentialId { get; set; }
        [JsonProperty("request_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? RequestId { get; set; }
        [JsonProperty("connector_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ConnectorName { get; set; }
        [JsonProperty("citizen_id_number", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? CitizenIdNumber { get; set; }
        [JsonProperty("auth_mode", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? AuthMode { get; set; }
        /// <summary>
        /// Status is an object rather than a plain string: it carries the status id, name, code and
        /// two flags defined in GPAWorkflowSigningStatus.
        /// </summary>
        [JsonProperty("status", NullValueHandling= NullValueHandling.Ignore), DefaultValue(null)]
        public GPAWorkflowSigningStatus? Status { get; set; }
        /// <summary>
        /// Expiry and CreatedAt are kept as the raw strings received; nothing here parses them.
        /// </summary>
        [JsonProperty("expiry", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? Expiry { get; set; }
        [JsonProperty("created_at", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? CreatedAt { get; set; }
        [JsonProperty("application_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ApplicationName { get; set; }
        [JsonProperty("session_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? SessionId { get; set; }
        [JsonProperty("process_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? ProcessId { get; set; }
        [JsonProperty("certificate_authority_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? CertificateAuthorityName { get; set; }
        [JsonProperty("request_type", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string? RequestType { get; set; }
        [JsonProperty("certificate_profile", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public CertProfile? CertificateProfile { get; set; }
        [JsonProperty("credential_info", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public CredentialInfo? CredentialInformation { get; set; }
        [JsonProperty("metadata", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public Metadata? HistorySignedMetadata { get; set; }
        /// <summary>
        /// The four search fields are JsonIgnore, so they are neither written to nor read from the
        /// JSON. Unlike the record fields above, they start empty rather than null.
        /// </summary>
        [JsonIgnore]
        public string FromDateToSearch { get; set; } = string.Empty;
        [JsonIgnore]
        public string ToDateToSearch { get; set; } = string.Empty;
        [JsonIgnore]
        public string CAName { get; set; } = string.Empty;
        [JsonIgnore]
        public string SigningAppName { get; set; } = string.Empty;

        /// <summary>
        /// Nested status object; Enabled and IsContinueProcessing are nullable so a missing flag is
        /// told apart from false.
        /// </summary>
        public class GPAWorkflowSigningStatus
        {
            [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public long? Id { get; set; }
            [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? Name { get; set; }
            [JsonProperty("rssp_code", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? RsspCode { get; set; }
            [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public bool? Enabled { get; set; }
            [JsonProperty("is_continue_processing", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public bool? IsContinueProcessing { get; set; }
        }

        /// <summary>
        /// Adds the profile name to everything GPAWorkflowCertProfileDataObj already maps, so a
        /// certificate_profile object is read with both sets of keys.
        /// </summary>
        public class CertProfile : GPAWorkflowCertProfileDataObj
        {
            [JsonProperty("certificate_profile_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? CertProfileName { get; set; }
        }

        /// <summary>
        /// Extends the same base as CertProfile with the serial number and a list of certificate
        /// strings; Certificates stays null, not empty, when the key is absent.
        /// </summary>
        public class CredentialInfo : GPAWorkflowCertProfileDataObj
        {
            [JsonProperty("serial_number", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? CertSerialNumber { get; set; }
            [JsonProperty("certificates", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public List<string>? Certificates { get; set; }
        }

        /// <summary>
        /// Describes the client behind the record: application and agent versions, device and OS,
        /// network addresses, an agent checksum, and the client's own timestamp and time zone, all
        /// as strings.
        /// </summary>
        public class Metadata
        {
            [JsonProperty("app_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? AppName { get; set; }
            [JsonProperty("app_version", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? AppVersion { get; set; }
            [JsonProperty("agent_version", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? AgentVersion { get; set; }
            [JsonProperty("device_name", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? DeviceName { get; set; }
            [JsonProperty("os_info", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? OSInfo { get; set; }
            [JsonProperty("hardware_id", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? HardwareId { get; set; }
            [JsonProperty("ip_address", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? IPDddress { get; set; }
            [JsonProperty("mac_address", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? MacAddress { get; set; }
            [JsonProperty("agent_checksum", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? AgentChecksum { get; set; }
            /// <summary>
            /// ClientTimestamp and TimeZone are kept as the strings the client sent, with no
            /// conversion here.
            /// </summary>
            [JsonProperty("client_timestamp", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? ClientTimestamp { get; set; }
            [JsonProperty("timezone", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
            public string? TimeZone { get; set; }
        }
    }
}
