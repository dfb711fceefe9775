/*
 * Legal-representative details of a tax lookup, read from snake_case keys into plain strings, with
 * null members skipped on output; the date of birth stays unparsed text.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TaxInfo
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GPATaxInfoOwnerInfoDataObj
    {
        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("date_of_birth")]
        public string DateOfBirth { get; set; }

        [JsonProperty("ethnicity")]
        public string Ethnicity { get; set; }

        [JsonProperty("nationality")]
        public string Nationality { get; set; }

        [JsonProperty("id_card_number")]
        public string IdCardNumber { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// permanent_address and address are two distinct keys that map to separate properties;
        /// neither is filled from the other.
        /// </summary>
        [JsonProperty("permanent_address")]
        public string PermanentAddress { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }
    }
}
