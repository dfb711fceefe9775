/*
 * Customer list response. Data starts as an empty list but a JSON null still overwrites it;
 * TotalRecords is JSON-ignored and stays 0.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingCustomersDataResp : GPATrustedBillingsBaseObj
{
    [JsonIgnore]
    public long TotalRecords { get; set; }
    
    [JsonProperty("data")]
    public List<GPATrustedBillingCustomerDataObj>? Data { get; set; } = new();
}
