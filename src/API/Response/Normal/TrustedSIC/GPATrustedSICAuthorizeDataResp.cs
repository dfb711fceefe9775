/*
 * Adds no members and reuses the token and view URL fields of its base unchanged.
 */
using ValleVia.API.Object.Normal.TrustedSIC;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.TrustedSIC;

public class GPATrustedSICAuthorizeDataResp : GPATrustedSICCreateViewManagementDataResp
{

}
