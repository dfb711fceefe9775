/*
 * Nullable template id, language, font size, redirect URL and expiry under camelCase keys; unset
 * fields are written as JSON null.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICViewDataObj
    {
        [JsonProperty("templateUiId")]
        public string? TemplateUiId { get; set; }

        [JsonProperty("lang")]
        public string? Lang { get; set; }

        [JsonProperty("fontSize")]
        public int? FontSize { get; set; }

        [JsonProperty("redirectUrl")]
        public string? RedirectUrl { get; set; }

        [JsonProperty("expiresIn")]
        public int? ExpiresIn { get; set; }
    }
}
