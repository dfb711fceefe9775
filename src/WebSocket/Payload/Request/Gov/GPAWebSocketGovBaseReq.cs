/*
 * Incoming request shape, mapped by JSON names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValleVia.WebSocket.Payload.Request.Gov
{
    public class GPAWebSocketGovBaseReq
    {
        /// <summary>
        /// Defaults apply when a field is absent. FunctionId -1 routes to the handler's default
        /// case.
        /// </summary>
        [JsonProperty("functionID")]
        public int FunctionId { get; set; } = -1;

        [JsonProperty("funcCallback")]
        public string FuncCallback { get; set; } = string.Empty;

        [JsonProperty("args")]
        public List<string> Args { get; set; } = new List<string>();

        [JsonProperty("domain")]
        public string Domain { get; set; } = string.Empty;

    }

}
