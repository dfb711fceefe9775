/*
 * Describes one enterprise role from JSON, with its id, name, owning enterprise and two enabled
 * flags, and turns the free-text role name into an enterprise user type. The ids start at -1 and
 * the flags at false, so missing keys leave those values.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowGetEnterpriseRolesDataObj
    {
        [JsonProperty("id")]
        public long Id { get; set; } = -1;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("enterprise_id")]
        public long EnterpriseId { get; set; } = -1;
        [JsonProperty("default_enabled")]
        public bool DefaultEnabled { get; set; } = false;
        [JsonProperty("assign_enabled")]
        public bool AssignEnabled { get; set; } = false;
        [JsonIgnore]
        public GPAAuthEnum.EnterpriseUserType NameConverted
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    // Name is passed to GPAHelper.ToEnum with UNKNOWN and ignoreCase: true. OWNER,
                    // USER and ADMIN map to the matching user types, and a null or empty name or
                    // any other result gives UNKNOWN.
                    switch (GPAHelper.ToEnum(Name, GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitaionRole.UNKNOWN, ignoreCase:true))
                    {
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitaionRole.OWNER:
                            return GPAAuthEnum.EnterpriseUserType.OWNER;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitaionRole.USER:
                            return GPAAuthEnum.EnterpriseUserType.USER;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitaionRole.ADMIN:
                            return GPAAuthEnum.EnterpriseUserType.ADMIN;
                        default:
                            return GPAAuthEnum.EnterpriseUserType.UNKNOWN;
                    }
                }
                else
                {
                    return GPAAuthEnum.EnterpriseUserType.UNKNOWN;
                }
            }
        }
    }
}
