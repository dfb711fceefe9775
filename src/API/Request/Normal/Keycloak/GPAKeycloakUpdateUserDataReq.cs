/*
 * Body for updating a Keycloak user, serialized with camelCase keys. The names default to empty
 * strings and Attributes to a new GPAKeycloakUpdateUserAttributesObj, so none of them is sent as
 * null unless set to null.
 */
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Keycloak;

public class GPAKeycloakUpdateUserDataReq
{
    [JsonProperty("firstName")]
    public string FirstName { get; set; } = string.Empty;
    
    [JsonProperty("lastName")]
    public string LastName { get; set; } = string.Empty;
    
    [JsonProperty("username")]
    public string Username { get; set; } = string.Empty;
    
    [JsonProperty("attributes")]
    public GPAKeycloakUpdateUserAttributesObj Attributes { get; set; } = new();
}
