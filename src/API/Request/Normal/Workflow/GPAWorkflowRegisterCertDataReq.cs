/*
 * Certificate registration body with defaults for connector, document type and level of assurance.
 * Each default is the GPAEnumExtension.GetDescription text of an enum member, and only Value
 * starts empty.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowRegisterCertDataReq
{
    /// <summary>
    /// Uses the same connector default as GPAWorkflowCredentialsDataReq but is serialized under
    /// "enrollment_connector" instead of "connector_name".
    /// </summary>
    [JsonProperty("enrollment_connector")]
    public string ConnectorName { get; set; } = GPAEnumExtension.GetDescription(GPAAPIEnum.WorkflowConnector.CONNECTOR_VNEID);
    
    [JsonProperty("document_type")]
    public string DocumentType { get; set; } = GPAEnumExtension.GetDescription(GPAAPIEnum.DocumentType.CITIZEN_ID_CARD);
    
    [JsonProperty("level_of_assurance")]
    public string LevelOfAssurance { get; set; } = GPAEnumExtension.GetDescription(GPAAPIEnum.LevelOfAssurance.ADVANCED_ELECTRONIC);
    
    [JsonProperty("value")]
    public string Value { get; set; } = string.Empty;
}
