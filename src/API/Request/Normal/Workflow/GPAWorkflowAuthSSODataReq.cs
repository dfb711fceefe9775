/*
 * SSO auth body whose method field defaults to the literal "AuthSso" and whose token starts empty.
 */
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowAuthSSODataReq
{
    [JsonProperty("method")]
    public string Method { get; set; } = "AuthSso";

    [JsonProperty("token")]
    public string Token { get; set; } = string.Empty;
}
