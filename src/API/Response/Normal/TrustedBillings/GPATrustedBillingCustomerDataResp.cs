/*
 * Billing response that holds one nullable customer object under "data".
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingCustomerDataResp : GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public GPATrustedBillingCustomerDataObj? Data { get; set; }
}
