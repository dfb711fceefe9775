/*
 * Carries the body of a Getway workflow-creation request, serialized by Newtonsoft.Json under the
 * snake_case key on each property. Every string defaults to empty and both lists default to new
 * empty lists, so an unset member is sent as "" or [] rather than null.
 */
using ValleVia.API.Object.Normal.Getway;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Getway;

public class GPAGetwayCreateWorkflowDataReq
{
    [JsonProperty("arrangement_enabled")]
    public bool ArrangementEnabled { get; set; }

    [JsonProperty("visible_header_footer")]
    public bool VisibleHeaderFooter { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;
    
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;
    
    [JsonProperty("domain")]
    public string Domain { get; set; } = string.Empty;

    [JsonProperty("process_type")]
    public string ProcessType { get; set; } = string.Empty;

    /// <summary>
    /// Signers and files are written as JSON arrays in the same order as the lists.
    /// </summary>
    [JsonProperty("signers")]
    public List<GPAGetwaySignerObj> Signers { get; set; } = new();
    
    [JsonProperty("files")]
    public List<GPAGetwayFileItemObj> Files { get; set; } = new();
}
