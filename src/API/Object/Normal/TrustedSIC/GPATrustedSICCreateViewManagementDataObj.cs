/*
 * Nullable expiry, template id, language and font size, written under camelCase keys;
 * TemplateGUIId maps to templateUiId, and any unset field is written as JSON null.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICCreateViewManagementDataObj
    {
        [JsonProperty("expiresIn")]
        public int? ExpiresIn { get; set; }
        
        [JsonProperty("templateUiId")]
        public string? TemplateGUIId { get; set; }

        [JsonProperty("lang")]
        public string? Lang { get; set; }

        [JsonProperty("fontSize")]
        public int? FontSize { get; set; }
    }
}
