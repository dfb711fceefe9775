/*
 * Nullable key status and length, read from the status and len JSON keys.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.TrustedSIC
{
    public class GPATrustedSICKeyDataObj
    {
        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("len")]
        public long? Len { get; set; }
    }
}
