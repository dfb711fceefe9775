/*
 * Holds the "token" string from gateway JSON, empty when the key is absent.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Getway
{
    public class GPAGetwayFileItemObj
    {
        #region Properties

        [JsonProperty("token")]
        public string Token { get; set; } = string.Empty;

        #endregion
    }
}
