/*
 * A key with a remark and a list of string values; Values starts empty, so it is non-null unless
 * the JSON sends values as null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowSigningAppDataObj
    {
        [JsonProperty("key")]
        public string Key { get; set; } = string.Empty;

        [JsonProperty("remark")]
        public string Remark { get; set; } = string.Empty;

        [JsonProperty("values")]
        public List<string> Values { get; set; } = new List<string>();
    }
}
