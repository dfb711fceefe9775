/*
 * Binds certificate_enrollments to a list. TotalRecords is marked JsonIgnore, so it is never read
 * from or written to JSON and must be set in code.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowHistoryCertificateDataResp : GPAWorkflowBaseObj
    {
        [JsonIgnore]
        public long TotalRecords { get; set; }
        [JsonProperty("certificate_enrollments")] public List<GPAWorkflowHistoryDataObj> CertificateEnrollments { get; set; } = [];
    }
}
