/*
 * One business-activity entry of a tax lookup. The display order and both industry fields are kept
 * as strings, and null members are dropped on output.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TaxInfo
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATaxInfoBusinessActivitieDataObj
    {
        [JsonProperty("display_order")]
        public string DisplayOrder { get; set; }

        [JsonProperty("industry_name")]
        public string IndustryName { get; set; }

        [JsonProperty("industry_code")]
        public string IndustryCode { get; set; }
    }
}
