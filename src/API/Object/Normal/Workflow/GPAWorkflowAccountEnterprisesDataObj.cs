/*
 * Models one enterprise membership of a workflow account as Newtonsoft.Json reads and writes it,
 * with each JSON key mapped to a property. Every string starts empty rather than null, so callers
 * can read fields the payload left out without null checks. The one computed member turns the
 * industry_type text into the IndustryType enum. It falls back to FINANCE, which is also the
 * initial text, so an absent key, a blank value and a fresh object all end up as FINANCE.
 * ServicePlan reuses the nested type of GPAWorkflowSettingProfileDataObj, so both objects share
 * one shape for it.
 */
using ValleVia.Constants;
using ValleVia.Extensions;
using ValleVia.Helpers;
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowAccountEnterprisesDataObj
    {
        [JsonProperty("profile_id")]
        public long ProfileId { get; set; }
        [JsonProperty("enterprise_id")]
        public long EnterpriseId { get; set; }
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }
        [JsonProperty("is_owner")]
        public bool IsOwner { get; set; }
        [JsonProperty("enterprise_name")]
        public string EnterpriseName { get; set; } = string.Empty;
        [JsonProperty("role")]
        public string Role { get; set; } = string.Empty;
        [JsonProperty("owner_email")]
        public string OwnerEmail { get; set; } = string.Empty;
        [JsonProperty("mobile_number")]
        public string MobileNumber { get; set; } = string.Empty;
        [JsonProperty("address")]
        public string Address { get; set; } = string.Empty;
        [JsonProperty("tax_code")]
        public string TaxCode { get; set; } = string.Empty;
        [JsonProperty("contact_address")]
        public string ContactAddress { get; set; } = string.Empty;
        [JsonProperty("contact_email")]
        public string ContactEmail { get; set; } = string.Empty;
        [JsonProperty("invoice_address")]
        public string InvoiceAddress { get; set; } = string.Empty;
        [JsonProperty("invoice_email")]
        public string InvoiceEmail { get; set; } = string.Empty;
        [JsonProperty("notification_email")]
        public string NotificationEmail { get; set; } = string.Empty;
        [JsonProperty("domain")]
        public string Domain { get; set; } = string.Empty;
        [JsonProperty("logo")]
        public string Logo { get; set; } = string.Empty;
        [JsonProperty("subdomain")]
        public string Subdomain { get; set; } = string.Empty;
        [JsonProperty("industry_type")]
        public string IndustryType { get; set; } = GPAAPIConstants.WorkflowEndpoints.IndustryType.FINANCE.GetDescription();
        /// <summary>
        /// Not serialized; this read-only view is recomputed from IndustryType on every get, so it
        /// always follows the latest text.
        /// </summary>
        [JsonIgnore]
        public GPAAPIConstants.WorkflowEndpoints.IndustryType IndustryTypeConvertedEnum
        {
            get
            {
                // Null or empty text, for example after a JSON null, short-circuits to FINANCE
                // without calling ToEnum.
                if (string.IsNullOrEmpty(IndustryType))
                {
                    return GPAAPIConstants.WorkflowEndpoints.IndustryType.FINANCE;
                }
                else
                {
                    // Otherwise ToEnum receives FINANCE as its fallback argument along with true;
                    // how the text is matched is decided inside that extension.
                    return IndustryType.ToEnum(GPAAPIConstants.WorkflowEndpoints.IndustryType.FINANCE, true);
                }
            }
        }
        /// <summary>
        /// Starts as a fresh instance, so ServicePlan is non-null even when the key is absent from
        /// the payload.
        /// </summary>
        [JsonProperty("service_plan")]
        public GPAWorkflowSettingProfileDataObj.ServicePlanObj ServicePlan { get; set; } = new GPAWorkflowSettingProfileDataObj.ServicePlanObj();
        [JsonProperty("created_by")]
        public string CreatedBy { get; set; } = string.Empty;
        /// <summary>
        /// The audit timestamps stay as raw strings; nothing here parses or validates them.
        /// </summary>
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; } = string.Empty;
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; } = string.Empty;
        [JsonProperty("modified_at")]
        public string ModifiedAt { get; set; } = string.Empty;
    }
}
