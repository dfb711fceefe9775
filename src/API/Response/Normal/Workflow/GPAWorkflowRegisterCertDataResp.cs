/*
 * Three flags and a session id; missing flags default to false and a missing id to an empty
 * string. MobileVerified binds only to the exact key is_mobile_veriried as written.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowRegisterCertDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("is_mobile_veriried")] public bool MobileVerified { get; set; } = false;
        [JsonProperty("is_email_verified")] public bool EmailVerified { get; set; } = false;
        [JsonProperty("taxcode_enabled")] public bool TaxCodeEnabled { get; set; } = false;
        [JsonProperty("session_id")] public string SessionId { get; set; } = string.Empty;
    }
}
