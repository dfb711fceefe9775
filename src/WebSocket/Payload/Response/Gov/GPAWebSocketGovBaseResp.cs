/*
 * Outgoing reply shape. Members left null are omitted from the JSON, but empty strings are still
 * written.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;

namespace ValleVia.WebSocket.Payload.Response.Gov
{
    public class GPAWebSocketGovBaseResp
    {
        /// <summary>
        /// Nullable, so an unset code is omitted instead of being written as 0.
        /// </summary>
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public int? Code { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string Error { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string Data { get; set; }

        /// <summary>
        /// The only member without a DefaultValue attribute. It is omitted when null, like the
        /// others.
        /// </summary>
        [JsonProperty("args", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Args { get; set; }

        [JsonProperty("funcCallback", NullValueHandling = NullValueHandling.Ignore), DefaultValue(null)]
        public string FuncCallback { get; set; }
    }

}
