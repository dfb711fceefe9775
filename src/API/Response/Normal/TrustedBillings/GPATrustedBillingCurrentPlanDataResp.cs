/*
 * Current-plan response whose data list is a public field, with null members ignored.
 * GetPlanResultEnum is JSON-ignored, so it stays ISSUE_FOUND after deserialization until code
 * assigns it.
 */
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Enums;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedBillings;

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class GPATrustedBillingCurrentPlanDataResp : ValleVia.API.Object.Normal.TrustedBillings.GPATrustedBillingsBaseObj
{
    [JsonProperty("data")]
    public List<GPATrustedBillingCurrentPlanDataObj>? Data;
    
    [JsonIgnore]
    public GPAAPIEnum.GetPlanResult GetPlanResultEnum = GPAAPIEnum.GetPlanResult.ISSUE_FOUND;
}
