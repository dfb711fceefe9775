/*
 * Holds the "smartid" string array of one signing option, an empty list when absent.
 */
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Getway
{
    public class GPAGetwaySigningOptionObj
    {
        #region Properties

        [JsonProperty("smartid")]
        public List<string> SmartId { get; set; } = new List<string>();

        #endregion
    }
}
