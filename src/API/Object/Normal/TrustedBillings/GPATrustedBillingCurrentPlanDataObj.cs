/*
 * Current billing plan as the API returns it: type, effective date, quota per period, cycle value,
 * status and a list of quota records. Null members are skipped on output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATrustedBillingCurrentPlanDataObj
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("effective_from")]
        public string EffectiveFrom { get; set; }

        [JsonProperty("quota_per_period")]
        public decimal? QuotaPerPeriod { get; set; }

        [JsonProperty("quota_cycle_value")]
        public int? QuotaCycleValue { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Here item_properties is a single string, whereas the bill object reads the same key as a
        /// list of items.
        /// </summary>
        [JsonProperty("item_properties")]
        public string ItemProperties { get; set; }

        [JsonProperty("bill_quotas")]
        public List<GPATrustedBillingsQuotaObj> BillQuotas { get; set; }
    }
}
