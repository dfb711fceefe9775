/*
 * Holds the "reason" string of a signer's pdf object, empty when absent.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Getway
{
    public class GPAGetwayPdfInfoObj
    {
        #region Properties

        [JsonProperty("reason")]
        public string Reason { get; set; } = string.Empty;

        #endregion
    }
}
