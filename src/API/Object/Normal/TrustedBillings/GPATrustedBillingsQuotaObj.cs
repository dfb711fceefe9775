/*
 * One quota record of a billing plan: bill id, rollover flag, status, type, start date and several
 * quota amounts held as nullable decimals. Null members are skipped when written.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingsQuotaObj
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("enabled_rollover")]
        public bool? EnabledRollover { get; set; }

        [JsonProperty("bill_id")]
        public string BillId { get; set; }

        [JsonProperty("original_quota")]
        public decimal? OriginalQuota { get; set; }

        [JsonProperty("rollover_quota")]
        public decimal? RolloverQuota { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Read as sent and not computed here from OriginalQuota and RolloverQuota. Like the other
        /// amounts, it stays null when the key is missing.
        /// </summary>
        [JsonProperty("total_quota")]
        public decimal? TotalQuota { get; set; }

        [JsonProperty("allocated_quota")]
        public decimal? AllocatedQuota { get; set; }

        [JsonProperty("reserved_quota")]
        public decimal? ReservedQuota { get; set; }

        [JsonProperty("consumed_quota")]
        public decimal? ConsumedQuota { get; set; }

        [JsonProperty("start_date")]
        public string StartDate { get; set; }
    }
}
