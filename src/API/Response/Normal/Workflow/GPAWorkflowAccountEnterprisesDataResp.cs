using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    /// <summary>
    /// The server sends a bare JSON array here, not an object, so this converter maps the array
    /// into AccountEnterprisesData.
    /// </summary>
    [JsonConverter(typeof(AccountEnterprisesRespConverter))]
    public class GPAWorkflowAccountEnterprisesDataResp : GPAWorkflowBaseObj
    {
        public List<GPAWorkflowAccountEnterprisesDataObj> AccountEnterprisesData { get; set; } = [];
    }

    // this method just return the list() directly instead of {listdata: []}
    public class AccountEnterprisesRespConverter : JsonConverter<GPAWorkflowAccountEnterprisesDataResp>
    {
        public override GPAWorkflowAccountEnterprisesDataResp? ReadJson(JsonReader reader, Type objectType, GPAWorkflowAccountEnterprisesDataResp? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Deserialize the JSON directly as a list and map it to the Data property
            var listData = serializer.Deserialize<List<GPAWorkflowAccountEnterprisesDataObj>>(reader);
            // A JSON null yields an empty list, so callers never see a null list. Base fields stay
            // at their defaults because the array has no place for them.
            return new GPAWorkflowAccountEnterprisesDataResp
            {
                // If the list is null, set Data to an empty list
                AccountEnterprisesData = listData ?? [],
            };
        }

        /// <summary>
        /// Writes back only the array, so base fields are lost on a round trip.
        /// </summary>
        public override void WriteJson(JsonWriter writer, GPAWorkflowAccountEnterprisesDataResp? value, JsonSerializer serializer)
        {
            // Serialize only the Data property
            serializer.Serialize(writer, value?.AccountEnterprisesData);
        }
    }
}
