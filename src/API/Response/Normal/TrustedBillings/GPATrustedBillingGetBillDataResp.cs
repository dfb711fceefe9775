/*
 * Bill list response whose nullable data list stays null when "data" is absent. TotalRecords is
 * JSON-ignored and stays 0.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingGetBillDataResp : ValleVia.API.Object.Normal.TrustedBillings.GPATrustedBillingsBankDataObj
{ 
    [JsonProperty("data")]
    public List<GPATrustedBillingBilllDataObj>? Data { get; set; }
    
    [JsonIgnore]
    public long TotalRecords { get; set; }
}
