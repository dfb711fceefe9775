using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    /// <summary>
    /// The converter below reads a bare JSON array into EnterpriseInvitationData.
    /// </summary>
    [JsonConverter(typeof(EnterpriseInvitationRespConverter))]
    public class GPAWorkflowGetEnterpriseInvitationDataResp : GPAWorkflowBaseObj
    {
        /// <summary>
        /// The array reply carries no count, so this is never filled from JSON.
        /// </summary>
        [JsonIgnore]
        public long TotalRecords { get; set; }

        public List<GPAWorkflowGetEnterpriseInvitationDataObj> EnterpriseInvitationData { get; set; } = [];

        /// <summary>
        /// The converter never sets this, so after reading JSON it is always an empty new object.
        /// </summary>
        public GPAWorkflowGetEnterpriseInvitationDataObj EnterpriseInvitationDataById { get; set; } = new();
    }

    // this method just return the list() directly instead of {listdata: []}
    public class EnterpriseInvitationRespConverter : JsonConverter<GPAWorkflowGetEnterpriseInvitationDataResp>
    {
        public override GPAWorkflowGetEnterpriseInvitationDataResp? ReadJson(JsonReader reader, Type objectType, GPAWorkflowGetEnterpriseInvitationDataResp? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Deserialize the JSON directly as a list and map it to the Data property
            var listData = serializer.Deserialize<List<GPAWorkflowGetEnterpriseInvitationDataObj>>(reader);
            // A JSON null gives an empty list. The by-id object and base fields are left at their
            // defaults.
            return new GPAWorkflowGetEnterpriseInvitationDataResp
            {
                // If the list is null, set Data to an empty list
                EnterpriseInvitationData = listData ?? [],
            };
        }

        /// <summary>
        /// Writes only the list, so the by-id object and count are dropped.
        /// </summary>
        public override void WriteJson(JsonWriter writer, GPAWorkflowGetEnterpriseInvitationDataResp? value, JsonSerializer serializer)
        {
            // Serialize only the Data property
            serializer.Serialize(writer, value?.EnterpriseInvitationData);
        }
    }
}
