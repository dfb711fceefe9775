/*
 * Describes a workflow settings profile as a set of nested JSON shapes: user details, a security
 * question, locale, application, a service plan with its billing and feature quotas, and the
 * customer key and billing id in TbsObj. ServicePlanObj links to FeaturesObj, which holds
 * SubQuotaAllowObj entries, each with a PriceRuleObj of tiered prices and a reset period. Two
 * computed, JSON-ignored properties turn raw strings into enums through GPAHelper.ToEnum: a plan's
 * Status and a sub-quota's Name. Most string fields start as empty strings, so absent keys leave
 * them empty rather than null.
 */
using static ValleVia.Constants.GPAAPIConstants;
using ValleVia.Enums;
using ValleVia.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ValleVia.API.Object.Normal.Workflow
{
    /// <summary>
    /// The outer type only scopes the nested shapes and declares no members of its own.
    /// </summary>
    public class GPAWorkflowSettingProfileDataObj
    {
        /// <summary>
        /// Value-type fields such as ProfileId default to 0 when their key is missing, while every
        /// string here starts empty.
        /// </summary>
        public class GeneralObj
        {
            [JsonProperty("profile_id")]
            public long ProfileId { get; set; }

            [JsonProperty("user_email")]
            public string UserEmail { get; set; } = string.Empty;

            [JsonProperty("user_name")]
            public string userName { get; set; } = string.Empty;

            [JsonProperty("user_first_name")]
            public string UserFirstName { get; set; } = string.Empty;

            [JsonProperty("user_last_name")]
            public string UserLastName { get; set; } = string.Empty;

            [JsonProperty("job_title")]
            public string JobTitle { get; set; } = string.Empty;

            [JsonProperty("company_name")]
            public string CompanyName { get; set; } = string.Empty;

            [JsonProperty("enterprise_role")]
            public string EnterpriseRole { get; set; } = string.Empty;

            [JsonProperty("enterprise_role_name")]
            public string EnterpriseRoleName { get; set; } = string.Empty;

            [JsonProperty("profile_role")]
            public string ProfileRole { get; set; } = string.Empty;

            [JsonProperty("user_national_id")]
            public string UserNationalId { get; set; } = string.Empty;

            [JsonProperty("gender")]
            public string Gender { get; set; } = string.Empty;

            [JsonProperty("date_of_birth")]
            public string DateOfBirth { get; set; } = string.Empty;

            [JsonProperty("full_name")]
            public string FullName { get; set; } = string.Empty;

            [JsonProperty("permanent_address")]
            public string PermanentAddress { get; set; } = string.Empty;

            [JsonProperty("residential_address")]
            public string ResidentialAddress { get; set; } = string.Empty;

            [JsonProperty("account_type")]
            public string AccountType { get; set; } = string.Empty;

            [JsonProperty("date_of_issue")]
            public string DateOfIssue { get; set; } = string.Empty;

            [JsonProperty("date_of_expiry")]
            public string DateOfExpiry { get; set; } = string.Empty;

            /// <summary>
            /// Starts true, so a profile whose JSON omits is_active counts as active.
            /// </summary>
            [JsonProperty("is_active")]
            public bool IsActive { get;  set; } = true;
        }
        public class SecurityObj
        {
            /// <summary>
            /// Holds only the question text; this shape has no answer field.
            /// </summary>
            [JsonProperty("question")]
            public string Question { get; set; } = string.Empty;
        }
        /// <summary>
        /// Country, time zone and language stay plain strings, with no parsing into time zone or
        /// culture types.
        /// </summary>
        public class LocaleObj
        {
            [JsonProperty("country")]
            public string Country { get; set; } = string.Empty;

            [JsonProperty("timezone")]
            public string TimeZone { get; set; } = string.Empty;

            [JsonProperty("language")]
            public string Language { get; set; } = string.Empty;
        }
        /// <summary>
        /// ApplicationId is a string, unlike the long ids on the profile and the plan.
        /// </summary>
        public class ApplicationObj
        {
            [JsonProperty("application_id")]
            public string ApplicationId { get; set; } = string.Empty;

            [JsonProperty("application_name")]
            public string ApplicationName { get; set; } = string.Empty;
        }
        /// <summary>
        /// Numeric fields here mix types: counts are long, Quantity is float, prices are decimal
        /// and discounts are double, so combining the decimal prices with the float or double
        /// fields needs explicit casts.
        /// </summary>
        public class ServicePlanObj
        {
            /// <summary>
            /// Stays -1 when the JSON has no id, which keeps a missing id apart from an id of 0.
            /// </summary>
            [JsonProperty("id")]
            public long Id { get; set; } = -1;

            [JsonProperty("billing_id")]
            public long BillingId { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; } = string.Empty;

            [JsonProperty("display_name")]
            public string DisplayName { get; set; } = string.Empty;

            [JsonProperty("type")]
            public string Type { get; set; } = string.Empty;

            [JsonProperty("billing_cycle_code")]
            public string BillingCycleCode { get; set; } = string.Empty;

            [JsonProperty("quantity")]
            public float Quantity { get; set; } = 0;

            /// <summary>
            /// Missing counts read as 0 because these are non-nullable longs.
            /// </summary>
            [JsonProperty("signatures")]
            public long Signatures { get; set; }
            [JsonProperty("users")]
            public long Users { get; set; }

            /// <summary>
            /// Both default to 0, so a price of 0 may mean either a free plan or a missing value.
            /// </summary>
            [JsonProperty("price")]
            public decimal Price { get; set; } = 0;

            [JsonProperty("unit_price")]
            public decimal UnitPrice { get; set; } = 0;

            /// <summary>
            /// Derived from Status and never written to JSON. An empty Status counts as ACTIVE, a
            /// parsed ACTIVE stays ACTIVE, and every other result, INACTIVE included, becomes
            /// DEACTIVE.
            /// </summary>
            [JsonIgnore]
            public GPAPlanBillingV2Enum.PlanStatus StatusConverted
            {
                get
                {
                    if (string.IsNullOrEmpty(this.Status))
                    {
                        return GPAPlanBillingV2Enum.PlanStatus.ACTIVE;
                    }

                    // The two enums are separate types, so this switch is the only link between
                    // them; a new workflow status falls into default and reads as DEACTIVE until
                    // it is given its own case.
                    var statusEnum = GPAHelper.ToEnum(this.Status, WorkflowEndpoints.PlanStatus.ACTIVE, true);

                    switch (statusEnum)
                    {
                        case WorkflowEndpoints.PlanStatus.ACTIVE:
                            {
                                return GPAPlanBillingV2Enum.PlanStatus.ACTIVE;
                            }
                        case WorkflowEndpoints.PlanStatus.INACTIVE:
                        default:
                            {
                                return GPAPlanBillingV2Enum.PlanStatus.DEACTIVE;
                            }
                    }
                }
            }

            /// <summary>
            /// Unlike Billing, Features has no initializer and stays null when the JSON lacks
            /// features, so callers must check it before reading quotas.
            /// </summary>
            [JsonProperty("features")]
            public FeaturesObj Features { get; set; }

            [JsonProperty("discount_amount")]
            public double DiscountAmount { get; set; } = 0;

            [JsonProperty("discount_rate")]
            public double DiscountRate { get; set; } = 0;

            [JsonProperty("currency_id")]
            public long CurrencyId { get; set; } = 0;

            [JsonProperty("is_public")]
            public bool IsPublic { get; set; } = false;

            [JsonProperty("customer_type")]
            public string CustomerType { get; set; } = string.Empty;

            [JsonProperty("industry_type")]
            public string IndustryType { get; set; } = string.Empty;

            [JsonProperty("billing_model")]
            public string BillingModel { get; set; } = string.Empty;

            /// <summary>
            /// StatusConverted reads this text; its empty default makes a plan without a status key
            /// count as ACTIVE.
            /// </summary>
            [JsonProperty("status")]
            public string Status { get; set; } = string.Empty;

            [JsonProperty("payment_type")]
            public string PaymentType { get; set; } = string.Empty;

            [JsonProperty("validity_period")]
            public string ValidityPeriod { get; set; } = string.Empty;

            /// <summary>
            /// Start and end dates stay unparsed strings, so ordering or comparing them needs
            /// parsing first.
            /// </summary>
            [JsonProperty("start_date")]
            public string StartDate { get; set; } = string.Empty;

            [JsonProperty("end_date")]
            public string EndDate { get; set; } = string.Empty;

            [JsonProperty("password_required_enabled")]
            public bool PwdRrequiredEnabled { get; set; }

            [JsonProperty("ordinary_id")]
            public long OrdinaryId { get; set; }

            [JsonProperty("trial_enabled")]
            public bool TrialEnabled { get; set; }

            /// <summary>
            /// Starts as an empty BillingObj, so it is non-null when billing is absent; an explicit
            /// JSON null still replaces it with null.
            /// </summary>
            [JsonProperty("billing")]
            public BillingObj Billing { get; set; } = new BillingObj();
        }
        /// <summary>
        /// Every member is nullable, so a missing billing key stays null and can be told apart from
        /// a zero price, unlike the non-nullable prices on ServicePlanObj.
        /// </summary>
        public class BillingObj
        {
            [JsonProperty("billing_cycle")]
            public string? BillingCycle { get; set; }

            [JsonProperty("price")]
            public decimal? Price { get; set; }

            [JsonProperty("unit_price")]
            public decimal? UnitPrice { get; set; }

            [JsonProperty("currency_id")]
            public long? CurrencyId { get; set; }

            [JsonProperty("currency")]
            public string? Currency { get; set; }

            [JsonProperty("next_billing_date")]
            public string? NextBillingDate { get; set; }
        }
        /// <summary>
        /// BillingId is a string here but a long on ServicePlanObj, so comparing the two needs a
        /// conversion.
        /// </summary>
        public class TbsObj
        {
            [JsonProperty("customer_key")]
            public string CustomerKey { get; set; } = string.Empty;

            [JsonProperty("billing_id")]
            public string BillingId { get; set; } = string.Empty;
        }
        /// <summary>
        /// All members are nullable; SubQuotaAllow is null, not empty, when its key is missing.
        /// </summary>
        public class FeaturesObj
        {
            [JsonProperty("package_type")]
            public string? PackageType { get; set; }
            [JsonProperty("quota_key")]
            public string? QuotaKey { get; set; }
            [JsonProperty("model")]
            public string? Model { get; set; }
            [JsonProperty("sub_quota_allow")]
            public List<SubQuotaAllowObj>? SubQuotaAllow { get; set; }
            [JsonProperty("note")]
            public string? Note { get; set; }
        }
        public class SubQuotaAllowObj
        {
            [JsonProperty("name")]
            public string? Name { get; set; }
            [JsonProperty("price_rule")]
            public PriceRuleObj? PriceRule { get; set; }
            [JsonProperty("price")]
            public decimal? Price { get; set; }
            /// <summary>
            /// Recomputed from Name on every read, with UNKNOWN as the fallback, and JSON-ignored,
            /// so it is never sent back.
            /// </summary>
            [JsonIgnore]
            public WorkflowEndpoints.Sub Type => Name.ToEnum(WorkflowEndpoints.Sub.UNKNOWN);
        }
        /// <summary>
        /// Groups the tiers and reset period for one sub-quota; both are null when absent.
        /// </summary>
        public class PriceRuleObj
        {
            [JsonProperty("tiered_pricing")]
            public List<TieredPricingObj>? TieredPricing { get; set; }
            [JsonProperty("reset_period")]
            public ResetPeriodObj? ResetPeriod { get; set; }
        }
        /// <summary>
        /// To is nullable while From is not, so a tier can arrive with no upper bound; a missing
        /// From reads as 0, and so does a missing Tier.
        /// </summary>
        public class TieredPricingObj
        {
            [JsonProperty("tier")]
            public int Tier { get; set; }
            [JsonProperty("from")]
            public int From { get; set; }
            [JsonProperty("to")]
            public int? To { get; set; }
            [JsonProperty("price")]
            public decimal Price { get; set; }
        }
        /// <summary>
        /// Interval reads 0 and Unit reads null when their keys are missing.
        /// </summary>
        public class ResetPeriodObj
        {
            [JsonProperty("interval")]
            public int Interval { get; set; }
            [JsonProperty("unit")]
            public string? Unit { get; set; }
        }
    }
}
