/*
 * Wraps a view-management object under a single "view" key, which is null when unset.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.TrustedSIC;

public class GPATrustedSICCreateViewManagementDataReq
{
    [JsonProperty("view")]
    public GPATrustedSICCreateViewManagementDataObj? View { get; set; }
}
