/*
 * The dotted keys are matched as whole literal property names, not as nested paths. All four
 * values are nullable strings that stay null when absent, and the server timestamp is kept
 * unparsed.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowInfoServiceDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("gopaperless.workflow.app.logo")] public string? Logo { get; set; }
        [JsonProperty("gopaperless.workflow.app.langs")] public string? Langs { get; set; }
        [JsonProperty("gopaperless.workflow.app.version")] public string? Version { get; set; }
        [JsonProperty("server_timestamp")] public string? Timestamp { get; set; }
    }
}
