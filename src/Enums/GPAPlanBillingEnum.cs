/*
 * Groups the plan and billing enumerations, each member with an explicit number, so its value does
 * not depend on its position. Most members carry either a Description with literal English text or
 * a GPALangDescriptionAttributeHelper with a key name. The two pricing enums store their figures
 * as preformatted strings in paired amount and signature members, while PlanSubscriptionType and
 * PlanPackageType carry no attributes.
 */
using ValleVia.Helpers;
using System.ComponentModel;

namespace ValleVia.Enums
{
    public static class GPAPlanBillingEnum
    {
        /// <summary>
        /// Each attribute takes a key name such as PlanBillingsPaid, not the English wording that
        /// BillingType's Description attributes use.
        /// </summary>
        public enum BillingStatus
        {
            [GPALangDescriptionAttributeHelper("PlanBillingsPaid")]
            PAID = 0,

            [GPALangDescriptionAttributeHelper("PlanBillingsUnpaid")]
            UNPAID = 1,

            [GPALangDescriptionAttributeHelper("PlanBillingsOverdue")]
            OVERDUE = 2

        }

        /// <summary>
        /// These labels are fixed English text in Description attributes, so they are not looked up
        /// by key.
        /// </summary>
        public enum BillingType
        {
            [Description("Certificate creation")]
            CERT_CREATION = 0,

            [Description("Certificate renewal")]
            CERT_RENEWAL = 1,

            [Description("Certificate update")]
            CERT_UPDATE = 2,

            [Description("Upgrade")]
            UPGRADE = 3
        }

        /// <summary>
        /// CREATE is 3, after the three change kinds, so an unassigned PlanConfirmType holds
        /// UPGRADE (0).
        /// </summary>
        public enum PlanConfirmType
        {
            [GPALangDescriptionAttributeHelper("PlanBillingsUpgradePlan")]
            UPGRADE = 0,
            [GPALangDescriptionAttributeHelper("PlanBillingsDowngradePlan")]
            DOWNGRADE = 1,
            [GPALangDescriptionAttributeHelper("PlanBillingsSwitchPlan")]
            SWITCH = 2,
            [GPALangDescriptionAttributeHelper("Create")]
            CREATE = 3,
        }

        public enum PlanStatus
        {
            [GPALangDescriptionAttributeHelper("Active")]
            ACTIVE = 0,

            [GPALangDescriptionAttributeHelper("Deactive")]
            DEACTIVE = 1
        }

        /// <summary>
        /// With no attributes, only the names and the numbers 0 to 2 identify each kind.
        /// </summary>
        public enum PlanSubscriptionType
        {
            INDIVIDUAL = 0,
            BUSINESS = 1,
            PAY_AS_YOU_SIGN = 2
        }

        /// <summary>
        /// The DISPLAY members reuse the keys "Month" and "Annually" from MONTHLY and ANNUALLY, so
        /// a key-based label cannot tell them apart. Only the PAYMENT pair (4, 5) uses the
        /// different keys "Monthly" and "Yearly".
        /// </summary>
        public enum PlanType
        {
            [GPALangDescriptionAttributeHelper("Month")]
            MONTHLY = 0,
            [GPALangDescriptionAttributeHelper("Annually")]
            ANNUALLY = 1,
            [GPALangDescriptionAttributeHelper("Month")]
            MONTHLY_DISPLAY = 2,
            [GPALangDescriptionAttributeHelper("Annually")]
            ANNUALLY_DISPLAY = 3,
            [GPALangDescriptionAttributeHelper("Monthly")]
            MONTHLY_DISPLAY_PAYMENT = 4,
            [GPALangDescriptionAttributeHelper("Yearly")]
            ANNUALLY_DISPLAY_PAYMENT = 5
        }

        /// <summary>
        /// Each figure is a string with comma separators, not a number. Each even value holds a
        /// total amount and the next odd value holds its signature count, for example 0 with 1.
        /// Pay-as-you-sign amounts are just "-".
        /// </summary>
        public enum PlanPricingPersonal
        {
            [Description("188,400")]
            BASIC_MONTHLY_TOTAL_AMOUNT = 0,

            [Description("50")]
            BASIC_MONTHLY_TOTAL_SIGNATURES = 1,

            [Description("493,200")]
            BASIC_YEARLY_TOTAL_AMOUNT = 2,
            [Description("150")]
            BASIC_YEARLY_TOTAL_SIGNATURES = 3,
            [Description("1,844,000")]
            PRO_MONTHLY_TOTAL_AMOUNT = 4,

            [Description("600")]
            PRO_MONTHLY_TOTAL_SIGNATURES = 5,


            [Description("4,392,000")]
            PRO_YEARLY_TOTAL_AMOUNT = 6,
            [Description("1,800")]
            PRO_YEARLY_TOTAL_SIGNATURES = 7,

            [Description("-")]
            PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT = 8,
            [Description("6,168")]
            PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES = 9,

            [Description("-")]
            PAY_AS_SIGN_YEARLY_TOTAL_AMOUNT = 10,
            [Description("6,168")]
            PAY_AS_SIGN_YEARLY_TOTAL_SIGNATURES = 11,
        }

        /// <summary>
        /// Uses the same even/odd pairing over 0 to 19, ordered Small, Medium, Large, Extra Large,
        /// with monthly before yearly and the pay-as-you-sign rows last. Parsing a figure requires
        /// stripping its commas first.
        /// </summary>
        public enum PlanPricingEnterprise
        {
            [Description("967,200")]
            SMALL_MONTHLY_TOTAL_AMOUNT = 0,
            [Description("500")]
            SMALL_MONTHLY_TOTAL_SIGNATURES = 1,

            [Description("967,200,000")]
            SMALL_YEARLY_TOTAL_AMOUNT = 2,
            [Description("6,000")]
            SMALL_YEARLY_TOTAL_SIGNATURES = 3,

            [Description("2,400,000")]
            MEDIUM_MONTHLY_TOTAL_AMOUNT = 4,
            [Description("2,000")]
            MEDIUM_MONTHLY_TOTAL_SIGNATURES = 5,

            [Description("24,000,000")]
            MEDIUM_YEARLY_TOTAL_AMOUNT = 6,
            [Description("2,000")]
            MEDIUM_YEARLY_TOTAL_SIGNATURES = 7,

            [Description("5,500,000")]
            LARGE_MONTHLY_TOTAL_AMOUNT = 8,
            [Description("5,000")]
            LARGE_MONTHLY_TOTAL_SIGNATURES = 9,

            [Description("55,000,000")]
            LARGE_YEARLY_TOTAL_AMOUNT = 10,
            [Description("5,000")]
            LARGE_YEARLY_TOTAL_SIGNATURES = 11,

            [Description("9,000,000")]
            EXTRA_LARGE_MONTHLY_TOTAL_AMOUNT = 12,
            [Description("10,000")]
            EXTRA_LARGE_MONTHLY_TOTAL_SIGNATURES = 13,

            [Description("90,000,000")]
            EXTRA_LARGE_YEARLY_TOTAL_AMOUNT = 14,
            [Description("10,000")]
            EXTRA_LARGE_YEARLY_TOTAL_SIGNATURES = 15,

            [Description("-")]
            PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT = 16,
            [Description("3,000")]
            PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES = 17,

            [Description("-")]
            PAY_AS_SIGN_YEARLY_TOTAL_AMOUNT = 18,
            [Description("3,000")]
            PAY_AS_SIGN_YEARLY_TOTAL_SIGNATURES = 19,
        }

        /// <summary>
        /// NONE is 0, so an unset field reads as NONE. Values 1 to 5 are personal packages and 6 to
        /// 14 are enterprise packages, with monthly before yearly in each tier.
        /// </summary>
        public enum PlanPackageType
        {
            NONE = 0,
            PERSONAL_BASIC_MONTHLY = 1,
            PERSONAL_BASIC_YEARLY = 2,
            PERSONAL_PROFESSIONAL_MONTHLY = 3,
            PERSONAL_PROFESSIONAL_YEARLY = 4,
            PERSONAL_PAY_AS_YOU_SIGN = 5,
            ENTERPRISE_SMALL_MONTHLY = 6,
            ENTERPRISE_SMALL_YEARLY = 7,
            ENTERPRISE_MEDIUM_MONTHLY = 8,
            ENTERPRISE_MEDIUM_YEARLY = 9,
            ENTERPRISE_LARGE_MONTHLY = 10,
            ENTERPRISE_LARGE_YEARLY = 11,
            ENTERPRISE_EXTRA_LARGE_MONTHLY = 12,
            ENTERPRISE_EXTRA_LARGE_YEARLY = 13,
            ENTERPRISE_PAY_AS_YOU_SIGN = 14
        }
    }
}
