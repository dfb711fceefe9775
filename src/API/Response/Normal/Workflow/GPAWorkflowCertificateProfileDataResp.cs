/*
 * Holds the certificate_profiles array in an ObservableCollection, which raises change
 * notifications and stays empty when the key is absent.
 */
using ValleVia.API.Object.Normal.Workflow;
using Newtonsoft.Json;

namespace ValleVia.API.Response.Normal.Workflow
{
    public class GPAWorkflowCertificateProfileDataResp : GPAWorkflowBaseObj
    {
        [JsonProperty("certificate_profiles")] public System.Collections.ObjectModel.ObservableCollection<GPAWorkflowCertProfileDataObj> CertProfiles { get; set; } = [];
    }
}
