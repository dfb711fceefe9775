/*
 * Single-field body that sends the email under the "email" key.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowCheckUserEmailDataReq
{
    [JsonProperty("email")]
    public string UserEmail { get; set; }
}
