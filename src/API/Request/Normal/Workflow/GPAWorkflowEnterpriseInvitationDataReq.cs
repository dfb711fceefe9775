/*
 * Enterprise invitation body. User name, email, expiry time and token are plain strings with no
 * defaults, and enterprise_role defaults to the description of the USER invitation role.
 */
using ValleVia.Constants;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowEnterpriseInvitationDataReq
{
    [JsonProperty("user_name")]
    public string Username { get; set; }

    [JsonProperty("user_email")]
    public string UserEmail { get; set; }
    
    [JsonProperty("expired_time")]
    public string ExpiredTime { get; set; }
    
    [JsonProperty("invitation_token")]
    public string InvitationToken { get; set; }
    
    /// <summary>
    /// JSON-ignored: the action type is held on the object but never appears in the body.
    /// </summary>
    [JsonIgnore]
    public GPAAPIConstants.WorkflowEndpoints.RequestActionInvitationType InvitationActionType { get; set; }

    [JsonProperty("enterprise_role")]
    public string EnterpriseRole { get; set; } = GPAEnumExtension.GetDescription(GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitaionRole.USER);
}
