using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    /// <summary>
    /// The server sends a bare JSON array, which this converter maps into ConsumeHistoryList.
    /// </summary>
    [JsonConverter(typeof(ConsumeHistoryRespConverter))]
    public class GPAWorkflowConsumeHistoryDataResp : GPAWorkflowBaseObj
    {
        /// <summary>
        /// Not read from JSON; the array reply has no count, so it must be set by the caller.
        /// </summary>
        [JsonIgnore]
        public long TotalRecords { get; set; }

        public List<GPAWorkflowConsumeHistoryDataObj> ConsumeHistoryList { get; set; } = [];
    }

    // this method just return the list() directly instead of {listdata: []}
    public class ConsumeHistoryRespConverter : JsonConverter<GPAWorkflowConsumeHistoryDataResp>
    {
        public override GPAWorkflowConsumeHistoryDataResp? ReadJson(JsonReader reader, Type objectType, GPAWorkflowConsumeHistoryDataResp? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Deserialize the JSON directly as a list and map it to the Data property
            var listData = serializer.Deserialize<List<GPAWorkflowConsumeHistoryDataObj>>(reader);
            // A JSON null gives an empty list. Base fields keep their defaults since the array
            // carries none.
            return new GPAWorkflowConsumeHistoryDataResp
            {
                // If the list is null, set Data to an empty list
                ConsumeHistoryList = listData ?? [],
            };
        }

        /// <summary>
        /// Only the list is written, so TotalRecords and base fields are dropped.
        /// </summary>
        public override void WriteJson(JsonWriter writer, GPAWorkflowConsumeHistoryDataResp? value, JsonSerializer serializer)
        {
            // Serialize only the Data property
            serializer.Serialize(writer, value?.ConsumeHistoryList);
        }
    }
}
