/*
 * Groups the nested shapes of a workflow account's usage statistics response for Newtonsoft.Json;
 * the outer class has no members of its own and only acts as a container for the types.
 * EnterpriseQuota combines a UsageItem for signatures with a ServicePlanDuration, and UploadSize
 * nests a ServicePlan. All counts, periods and amounts are kept as strings, so callers must parse
 * them before doing any arithmetic.
 */
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowAccountStatisticsDataObj
    {
        /// <summary>
        /// Consumed, allowed and remaining counts for one quota, each held as raw text that
        /// defaults to empty; no code here checks that consumed plus remaining equals allowed.
        /// </summary>
        public class UsageItem
        {
            [JsonProperty("consumed")]
            public string Consumed { get; set; } = string.Empty;

            [JsonProperty("allowed")]
            public string Allowed { get; set; } = string.Empty;

            [JsonProperty("remaining")]
            public string Remaining { get; set; } = string.Empty;
        }

        public class UploadSize
        {
            [JsonProperty("allowed")]
            public string Allowed { get; set; } = string.Empty;
            [JsonProperty("serviceplan")]
            public ServicePlan ServicePlan { get; set; } = new ServicePlan();
        }

        public class ServicePlan
        {
            [JsonProperty("allowed")]
            public string Allowed { get; set; } = string.Empty;
        }

        public class ServicePlanDuration
        {
            [JsonProperty("days_remaining")]
            public string DaysRemaining { get; set; } = string.Empty;
            [JsonProperty("validity_period")]
            public string ValidityPeriod { get; set; } = string.Empty;
        }

        public class EnterpriseQuota
        {
            [JsonProperty("signature")]
            public UsageItem Signature { get; set; } = new UsageItem();
            [JsonProperty("service_plan_duration")]
            public ServicePlanDuration PlanDuration { get; set; } = new ServicePlanDuration();
        }

        /// <summary>
        /// Unlike the other types here, these start as default!, which is null despite the
        /// non-nullable string type, until JSON supplies a value.
        /// </summary>
        public class Balance
        {
            [JsonProperty("total_balance")]
            public string TotalBalance { get; set; } = default!;
            [JsonProperty("used_balance")]
            public string UsedBalance { get; set; } = default!;
            [JsonProperty("available_balance")]
            public string AvailableBalance { get; set; } = default!;
        }
    }
}
