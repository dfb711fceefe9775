/*
 * Sends only profile_id. IsShowLoading is JSON-ignored, so it is never serialized, and it defaults
 * to false.
 */
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowAccountSwitchDataReq
{
    [JsonProperty("profile_id")]
    public long ProfileId { get; set; }
    
    [JsonIgnore]
    public bool IsShowLoading { get; set; } = false;
}
