/*
 * Billing response with one nullable bill object and a status string. TotalRecords is
 * JSON-ignored, so it stays 0 after deserialization unless code sets it.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingBillDataResp : ValleVia.API.Object.Normal.TrustedBillings.GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public GPATrustedBillingBilllDataObj? Data { get; set; }
    
    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonIgnore]
    public long TotalRecords { get; set; }
}
