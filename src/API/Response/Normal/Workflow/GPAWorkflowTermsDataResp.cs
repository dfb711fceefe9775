/*
 * Workflow response that lists terms of service under "terms_of_service", empty by default.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow;

public class GPAWorkflowTermsDataResp : GPAWorkflowBaseObj
{
    [JsonProperty("terms_of_service")]
    public List<GPAWorkflowTermsDataObj> TermsOfService { get; set; } = new();
}
