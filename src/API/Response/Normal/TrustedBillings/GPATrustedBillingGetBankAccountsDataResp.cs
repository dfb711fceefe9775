/*
 * Bank accounts response. Data starts as an empty list, so a response with no "data" key yields no
 * accounts rather than null.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingGetBankAccountsDataResp : ValleVia.API.Object.Normal.TrustedBillings.GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public List<GPATrustedBillingsBankDataObj> Data { get; set; } = new();
}
