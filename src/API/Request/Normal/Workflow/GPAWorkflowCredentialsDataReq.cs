/*
 * Credential lookup body. connector_name and document_type default to the enum descriptions of
 * CONNECTOR_VNEID and CITIZEN_ID_CARD, so Value, which starts empty, is the only field without a
 * meaningful default.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowCredentialsDataReq
{
    [JsonProperty("connector_name")]
    public string ConnectorName { get; set; } = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID);

    [JsonProperty("document_type")]
    public string DocumentType { get; set; } = GPAEnumExtension.GetDescription(GPAAPIEnum.DocumentType.CITIZEN_ID_CARD);

    [JsonProperty("value")]
    public string Value { get; set; } = string.Empty;
}
