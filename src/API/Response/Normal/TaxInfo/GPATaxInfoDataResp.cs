/*
 * Null members are ignored, so "tax_informations": null in the JSON leaves the default empty list
 * in place instead of null.
 */
using ValleVia.API.Object.Normal.TaxInfo;
using ValleVia.Constants;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TaxInfo;

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class GPATaxInfoDataResp : GPATaxInfoBaseObj
{
    [JsonProperty("tax_informations")]
    public List<GPATaxInfoDataObj>? TaxInformations { get; set; } = new();
}
