/*
 * Top-level tax lookup payload holding the legal representative, the company details and a list of
 * business activities, with null members dropped on output. The primary-industry getter scans that
 * list for the marker text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ValleVia.API.Object.Normal.TaxInfo
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATaxInfoDataObj
    {
        [JsonIgnore]
        public const string PRIMARY_INDUSTRY_CODE_KEY = "(Chính)";

        [JsonProperty("legal_representative_information")]
        public GPATaxInfoOwnerInfoDataObj LegalInfo { get; set; }

        [JsonProperty("company_information")]
        public GPATaxInfoCompanyInfoDataObj CompanyInfo { get; set; }

        [JsonProperty("business_activities")]
        public List<GPATaxInfoBusinessActivitieDataObj> BusinessActivities { get; set; }

        [JsonIgnore]
        public string GetPrimaryIndustryCode
        {
            get
            {
                // Takes the first non-null activity whose IndustryCode contains the marker and
                // returns that whole code, marker included. A null list or no match gives an empty
                // string. Example: codes "4711" and "6201 (Chính)" yield "6201 (Chính)".
                return BusinessActivities?.Where(b => b != null && !string.IsNullOrEmpty(b.IndustryCode) && b.IndustryCode.Contains(PRIMARY_INDUSTRY_CODE_KEY))?.Select(b => b.IndustryCode)?.FirstOrDefault() ?? string.Empty;
            }
        }
    }
}
