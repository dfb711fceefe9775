/*
 * Binds signing_transactions to a list of GPAWorkflowHistoryDataObj. TotalRecords is marked
 * JsonIgnore and is never filled from the response.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowHistorySingedDataResp : GPAWorkflowBaseObj
    {
        [JsonIgnore]
        public long TotalRecords { get; set; }
        [JsonProperty("signing_transactions")] public List<GPAWorkflowHistoryDataObj> SigningTransactions { get; set; } = [];
    }
}
