/*
 * Body that finishes a certificate registration. SessionId is JSON-ignored and stays out of the
 * body, operation_mode defaults to the literal "S", and the other two fields default to empty.
 */
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowFinishRegisterCertDataReq
{
    [JsonIgnore]
    public string SessionId { get; set; } = string.Empty;
    
    [JsonProperty("certificate_profile")]
    public string CertProfile { get; set; } = string.Empty;
    
    [JsonProperty("issuing_provider")]
    public string IssuingProvider { get; set; } = string.Empty;
    
    [JsonProperty("operation_mode")]
    public string OperationMode { get; set; } = "S";
}
