/*
 * Body for creating an enterprise and its owning user, serialized under snake_case keys. Only
 * IndustryType has a default: the text GPAEnumExtension.GetDescription returns for
 * IndustryType.FINANCE. The other strings start null and the bools start false, so with default
 * serializer settings unset members are sent as null or false.
 */
using ValleVia.Constants;
using ValleVia.Extensions;
using Newtonsoft.Json;

namespace ValleVia.API.Request.Normal.Workflow;

public class GPAWorkflowCreateCompanyDataReq
{
    [JsonProperty("user_email")]
    public string UserEmail { get; set; }

    /// <summary>
    /// JSON-ignored, so this value is never sent; only CitizenId reaches the citizen_id key.
    /// </summary>
    [JsonIgnore]
    public string OwnerIdNumber { get; set; }
    
    [JsonProperty("citizen_id")]
    public string CitizenId { get; set; }
    
    [JsonProperty("user_first_name")]
    public string UserFirstName { get; set; }

	[JsonProperty("user_last_name")]
    public string UserLastName { get; set; }

	[JsonProperty("user_password")]
    public string UserPassword { get; set; }

	[JsonProperty("enterprise_name")]
    public string EnterpriseName { get; set; }

    /// <summary>
    /// Computed once per instance at construction; assigning a new value replaces it.
    /// </summary>
    [JsonProperty("industry_type")]
    public string IndustryType { get; set; } = GPAEnumExtension.GetDescription(GPAAPIConstants.WorkflowEndpoints.IndustryType.FINANCE);

	[JsonProperty("job_title")]
    public string JobTitle { get; set; }

	[JsonProperty("mobile_number")]
    public string MobileNumber { get; set; }

	[JsonProperty("service_plan")]
    public string ServicePlan { get; set; }

	/// <summary>
	/// Bools have no null state, so leaving Notifications or ServiceAgreements unset sends false
	/// rather than leaving the key out.
	/// </summary>
	[JsonProperty("notifications")]
    public bool Notifications { get; set; }

	[JsonProperty("security_question")]
    public string SecurityQuestion { get; set; }

	[JsonProperty("security_answer")]
    public string SecurityAnswer { get; set; }

	[JsonProperty("service_agreements")]
    public bool ServiceAgreements { get; set; }

	[JsonProperty("tax_code")]
    public string TaxCode { get; set; }

	[JsonProperty("contact_address")]
    public string ContactAddress { get; set; }

	[JsonProperty("contact_email")]
    public string ContactEmail { get; set; }

	[JsonProperty("invoice_address")]
    public string InvoiceAddress { get; set; }

	[JsonProperty("invoice_email")]
    public string InvoiceEmail { get; set; }
}
