/*
 * Carries outcome flags for gateway calls; with opt-in serialization and no JsonProperty
 * attributes, none of them travels in JSON.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Getway
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GPAGetwayBaseObj
    {
        #region Properties

        public bool IsSuccess { get; set; } = false;

        public bool IsExpiredRefreshToken { get; set; } = false;

        public bool IsDisconnectedInternet { get; set; } = false;

        #endregion
    }
}
