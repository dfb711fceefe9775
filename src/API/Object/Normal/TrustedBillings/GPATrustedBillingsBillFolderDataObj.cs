/*
 * Bill folder as the billing API lists it. With no JsonObject attribute, a null Status or
 * FolderType is written out as null. Id and Name start empty and both flags start false, so these
 * keep their defaults when their keys are missing.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedBillings
{
    public class GPATrustedBillingsBillFolderDataObj
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = false;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("folder_type")]
        public string? FolderType { get; set; }

        [JsonProperty("is_selected")]
        public bool IsSelected { get; set; } = false;
    }
}
