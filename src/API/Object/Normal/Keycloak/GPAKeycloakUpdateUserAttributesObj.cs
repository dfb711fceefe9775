/*
 * Builds a JSON object of user profile attributes with camelCase keys. Every property defaults to
 * an empty string, so a field the caller never sets is still written, as "" rather than null or
 * omitted. The payload is flat: identity data, document dates and two address groups sit side by
 * side with no nesting.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Keycloak
{
    public class GPAKeycloakUpdateUserAttributesObj
    {
        [JsonProperty("fullName")]
        public string FullName { get; set; } = string.Empty;
        
        /// <summary>
        /// Dates are plain strings, sent exactly as the caller sets them; no format is applied or
        /// checked here.
        /// </summary>
        [JsonProperty("birthDate")]
        public string BirthDate { get; set; } = string.Empty;
        
        [JsonProperty("nationalityCode")]
        public string NationalityCode { get; set; } = string.Empty;
        
        [JsonProperty("citizenPid")]
        public string CitizenPid { get; set; } = string.Empty;
        
        [JsonProperty("dateOfIssue")]
        public string DateOfIssue { get; set; } = string.Empty;
        
        [JsonProperty("issuingAuthority")]
        public string IssuingAuthority { get; set; } = string.Empty;
        
        /// <summary>
        /// The living-place and permanent groups each carry free address text plus village,
        /// district and city codes.
        /// </summary>
        [JsonProperty("livingPlaceAddress")]
        public string LivingPlaceAddress { get; set; } = string.Empty;
        
        [JsonProperty("livingPlaceVillageCode")]
        public string LivingPlaceVillageCode { get; set; } = string.Empty;
        
        [JsonProperty("livingPlaceDistrictCode")]
        public string LivingPlaceDistrictCode { get; set; } = string.Empty;

        [JsonProperty("livingPlaceCityCode")]
        public string LivingPlaceCityCode { get; set; } = string.Empty;

        [JsonProperty("permanentAddress")]
        public string PermanentAddress { get; set; } = string.Empty;

        [JsonProperty("permanentVillageCode")]
        public string PermanentVillageCode { get; set; } = string.Empty;
        
        [JsonProperty("permanentDistrictCode")]
        public string PermanentDistrictCode { get; set; } = string.Empty;
        
        [JsonProperty("permanentCityCode")]
        public string PermanentCityCode { get; set; } = string.Empty;
        
        [JsonProperty("idCardExpireDate")]
        public string IdCardExpireDate { get; set; } = string.Empty;
    }
}
