/*
 * Terms provider record with an id, a provider name and two policy URLs; the terms URL starts from
 * the configured default.
 */
using static ValleVia.Constants.GPAAPIConstants;
using ValleVia.Helpers;
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowTermsDataObj
    {
        [JsonProperty("id")]
        public long Id { get; set; } = -1;

        [JsonProperty("name")]
        public string? Name { get; set; }
        /// <summary>
        /// It has a getter and no JsonIgnore, so Newtonsoft also writes it out; an empty Name
        /// yields MOBILE_ID.
        /// </summary>
        public WorkflowEndpoints.TermsProviderName NameConvertedEnum
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name))
                {
                    return WorkflowEndpoints.TermsProviderName.MOBILE_ID;
                }

                return GPAHelper.ToEnum(this.Name, WorkflowEndpoints.TermsProviderName.MOBILE_ID, true);
            }
        }

        /// <summary>
        /// Read from the configuration singleton each time an object is built; a
        /// terms_of_service_url in the JSON replaces it.
        /// </summary>
        [JsonProperty("terms_of_service_url")]
        public string? TermsOfServiceUrl { get; set; } = Configurations.Api.GPAAPIConfigurations.Instance.TermsOfPolicyUrl;

        [JsonProperty("privacy_policy_url")]
        public string? PrivacyPolicyUrl { get; set; }
    }
}
