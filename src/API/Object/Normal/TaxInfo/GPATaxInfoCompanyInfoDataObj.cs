/*
 * Company details of a tax lookup, mapped one-to-one from snake_case keys. Every field is a
 * string, so numbers and dates arrive unparsed, and null members are left out when written.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TaxInfo
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATaxInfoCompanyInfoDataObj
    {
        [JsonProperty("official_name")]
        public string OfficialName { get; set; }

        [JsonProperty("english_name")]
        public string EnglishName { get; set; }

        [JsonProperty("short_name")]
        public string ShortName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Kept as text, so any arithmetic or formatting needs a parse first.
        /// </summary>
        [JsonProperty("charter_capital")]
        public string CharterCapital { get; set; }

        [JsonProperty("tax_code")]
        public string TaxCode { get; set; }

        [JsonProperty("tax_state")]
        public string TaxState { get; set; }

        /// <summary>
        /// Mapped from the business-license issuance-place key despite the shorter property name.
        /// </summary>
        [JsonProperty("business_license_issuance_place")]
        public string IssuancePlace { get; set; }

        [JsonProperty("operation_start_date")]
        public string OperationDate { get; set; }
    }
}
