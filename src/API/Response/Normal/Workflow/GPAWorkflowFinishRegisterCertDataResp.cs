/*
 * Holds a transaction id, a transaction code and a validity period; keys missing from the JSON
 * leave empty strings and zero.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowFinishRegisterCertDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("transaction_id")] public string TransactionId { get; set; } = string.Empty;
        [JsonProperty("transaction_code")] public string TransactionCode { get; set; } = string.Empty;

        [JsonProperty("validity_period")] public int ValidityPeriod { get; set; } = 0;
    }
}
