/*
 * Binds the camel-cased credentialIDs array to a list, which stays empty when that key is missing
 * from the JSON.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowCredentialsCertDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("credentialIDs")]
        public List<GPAWorkflowCredentialsCerrtDataObj> CredentialIDs { get; set; } = [];
    }
}
