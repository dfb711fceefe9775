using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    /// <summary>
    /// The server sends a bare JSON array, mapped into EnterpriseRoles by the converter below.
    /// </summary>
    [JsonConverter(typeof(EnterpriseRolesRespConverter))]
    public class GPAWorkflowEnterpriseRolesDataResp : GPAWorkflowBaseObj
    {
        /// <summary>
        /// Ignored in JSON because the array reply has no count; set elsewhere.
        /// </summary>
        [JsonIgnore]
        public long TotalRecords { get; set; }
        public List<GPAWorkflowGetEnterpriseRolesDataObj> EnterpriseRoles { get; set; } = [];
    }

    // this method just return the list() directly instead of {listdata: []}
    public class EnterpriseRolesRespConverter : JsonConverter<GPAWorkflowEnterpriseRolesDataResp>
    {
        public override GPAWorkflowEnterpriseRolesDataResp? ReadJson(JsonReader reader, Type objectType, GPAWorkflowEnterpriseRolesDataResp? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Deserialize the JSON directly as a list and map it to the Data property
            var listData = serializer.Deserialize<List<GPAWorkflowGetEnterpriseRolesDataObj>>(reader);
            // A JSON null gives an empty list, and base fields keep their defaults because the
            // array carries none.
            return new GPAWorkflowEnterpriseRolesDataResp
            {
                // If the list is null, set Data to an empty list
                EnterpriseRoles = listData ?? [],
            };
        }

        /// <summary>
        /// Only the list is written, so the record count and base fields do not survive a round
        /// trip.
        /// </summary>
        public override void WriteJson(JsonWriter writer, GPAWorkflowEnterpriseRolesDataResp? value, JsonSerializer serializer)
        {
            // Serialize only the Data property
            serializer.Serialize(writer, value?.EnterpriseRoles);
        }
    }
}
