/*
 * Bill folder list response. TotalRecords is a JSON-ignored public field set to 0, and the
 * nullable data list has no default.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

public class GPATrustedBillingsBillFolderDataResp : GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public List<GPATrustedBillingsBillFolderDataObj>? Data { get; set; }
    
    [JsonIgnore]
    public long TotalRecords = 0;
}
