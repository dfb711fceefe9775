/*
 * Workflow response that lists signing apps under "app_names", empty by default.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow;

public class GPAWorkflowSigningAppsDataResp : GPAWorkflowBaseObj
{
    [JsonProperty("app_names")]
    public List<GPAWorkflowSigningAppDataObj> AppNames { get; set; } = new();
}
