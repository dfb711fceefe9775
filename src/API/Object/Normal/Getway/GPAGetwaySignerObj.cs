/*
 * Describes one signer in gateway JSON as identity strings plus a list of signing options and a
 * nested pdf object. Every member starts non-null, so a payload missing a key still yields empty
 * strings, an empty list and an empty GPAGetwayPdfInfoObj rather than null.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Getway
{
    public class GPAGetwaySignerObj
    {
        #region Properties

        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;
        
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("surname")]
        public string Surname { get; set; } = string.Empty;
        
        [JsonProperty("signing_purpose")]
        public string SigningPurpose { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;
        
        [JsonProperty("signing_options")]
        public List<GPAGetwaySigningOptionObj> SigningOptions { get; set; } = new List<GPAGetwaySigningOptionObj>();
        
        [JsonProperty("pdf")]
        public GPAGetwayPdfInfoObj Pdf { get; set; } = new GPAGetwayPdfInfoObj();

        #endregion
    }
}
