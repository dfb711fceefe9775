/*
 * Account usage statistics, with each JSON key bound to a nested type of
 * GPAWorkflowAccountStatisticsDataObj. Every property starts as a new object, so a key missing
 * from the JSON leaves an empty default rather than null.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowAccountStatisticsDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("storage")]
        public GPAWorkflowAccountStatisticsDataObj.UsageItem Storage { get; set; } = new();

        [JsonProperty("signature")]
        public GPAWorkflowAccountStatisticsDataObj.UsageItem Signature { get; set; } = new();

        [JsonProperty("workflow")]
        public GPAWorkflowAccountStatisticsDataObj.UsageItem Workflow { get; set; } = new();

        [JsonProperty("template")]
        public GPAWorkflowAccountStatisticsDataObj.UsageItem Template { get; set; } = new();

        [JsonProperty("upload_size")]
        public GPAWorkflowAccountStatisticsDataObj.UploadSize UploadSize { get; set; } = new();

        /// <summary>
        /// The C# names differ from the keys here and below: "service_plan_duration" fills
        /// PlanDuration and "balance" fills BalanceAccount.
        /// </summary>
        [JsonProperty("service_plan_duration")]
        public GPAWorkflowAccountStatisticsDataObj.ServicePlanDuration PlanDuration { get; set; } = new();

        [JsonProperty("enterprise_quota")]
        public GPAWorkflowAccountStatisticsDataObj.EnterpriseQuota EnterpriseQuota { get; set; } = new();

        [JsonProperty("balance")]
        public GPAWorkflowAccountStatisticsDataObj.Balance BalanceAccount { get; set; } = new();
    }
}
