/*
 * Profile settings split into seven JSON sections, each bound to its own object and created up
 * front so a missing section yields a default instance. The enterprise section reuses
 * GPAWorkflowAccountEnterprisesDataObj, the same element type that AccountEnterprisesRespConverter
 * reads from a bare JSON list.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowSettingProfileDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("general")] public GPAWorkflowSettingProfileDataObj.GeneralObj General { get; set; } = new();
        [JsonProperty("security")] public GPAWorkflowSettingProfileDataObj.SecurityObj Security { get; set; } = new();
        [JsonProperty("locale")] public GPAWorkflowSettingProfileDataObj.LocaleObj Locale { get; set; } = new();
        [JsonProperty("enterprise")] public GPAWorkflowAccountEnterprisesDataObj AccountEnterprise { get; set; } = new();
        [JsonProperty("application")] public GPAWorkflowSettingProfileDataObj.ApplicationObj Application { get; set; } = new();
        [JsonProperty("service_plan")] public GPAWorkflowSettingProfileDataObj.ServicePlanObj ServicePlan { get; set; } = new();
        [JsonProperty("tbs")] public GPAWorkflowSettingProfileDataObj.TbsObj TBS { get; set; } = new();
    }
}
