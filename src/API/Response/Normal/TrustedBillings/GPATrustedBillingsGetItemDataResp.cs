/*
 * Billing item list response. Data starts empty, so a missing "data" key yields an empty list
 * rather than null.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingsGetItemDataResp : GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public List<GPATrustedBillingsItemDataObj>? Data { get; set; } = new();
}
