/*
 * Groups the plan-and-billing enums as nested types inside one class, so callers write names such
 * as GPAPlanBillingV2Enum.PlanActionChooseType. Most members carry a description string, given
 * either as plain English through DescriptionAttribute or as a string passed to
 * GPALangDescriptionAttributeHelper; PlanActionShowType and PlanSubscriptionType carry none. The
 * two converters read PlanActionChooseType to pick a brush and an enabled state.
 */
using ValleVia.Helpers;
using System.ComponentModel;

namespace ValleVia.Enums
{
    public class
        GPAPlanBillingV2Enum
    {
        /// <summary>
        /// InvoiceType puts display text directly in DescriptionAttribute, unlike the helper
        /// attribute that most enums here use.
        /// </summary>
        public enum InvoiceType
        {
            [Description ("Unknown")] UNKNOWN = 0,
            [Description ("Certificate creation")] CERT_CREATION = 1,
            [Description ("Certificate renewal")] CERT_RENEWAL = 2,
            [Description ("Certificate update")] CERT_UPDATE = 3,
            [Description ("Upgrade")] UPGRADE = 4,
        }

        /// <summary>
        /// UNKNOWN is 0, so an unset BillingMode field or default(BillingMode) reads as UNKNOWN.
        /// </summary>
        public enum BillingMode
        {
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("Month")] MONTHLY = 1,
            [GPALangDescriptionAttributeHelper ("Yearly")] YEARLY = 2,
            [GPALangDescriptionAttributeHelper ("UserRoleLevelPayAsYouSign")] ON_DEMAND = 3,
            [GPALangDescriptionAttributeHelper ("Topup")] TOPUP = 4,
        }

        public enum PlanStatus
        {
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("Active")] ACTIVE = 1,
            [GPALangDescriptionAttributeHelper ("Deactive")] DEACTIVE = 2,
        }
        /// <summary>
        /// PlanPackage and PlanPackageDisplay are numbered independently: 2 is PRO here but
        /// PROFESSIONAL there, and 3 is SMALL here but STANDARD there. Casting one enum to the
        /// other by value therefore does not keep the names paired.
        /// </summary>
        public enum PlanPackage
        {
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("PlanBillingsBasicPlan")] BASIC = 1,
            [GPALangDescriptionAttributeHelper ("PlanBillingsProPlan")] PRO = 2,
            [GPALangDescriptionAttributeHelper ("PlanBillingSmallPlan")] SMALL = 3,
            [GPALangDescriptionAttributeHelper ("PlanBillingMediumPlan")] MEDIUM = 4,
            [GPALangDescriptionAttributeHelper ("PlanBillingLargePlan")] LARGE = 5,
            [GPALangDescriptionAttributeHelper ("PlanBillingExtraLargePlan")] EX_LAGRE = 6,
            [GPALangDescriptionAttributeHelper ("PlanBillingsPayAsSignPlan")] PAY_AS_YOU_GO = 7,
        }

        public enum PlanPackageDisplay
        {
            [Description ("Unknown")] UNKNOWN = 0,
            [Description ("Basic")] BASIC = 1,
            [Description ("Professional")] PROFESSIONAL = 2,
            [Description ("Standard")] STANDARD = 3,
            [Description ("Enterprise")] ENTERPRISE = 4,
            [Description ("On-Demand")] ON_DEMAND = 5,
            [Description ("PAYG")] PAYG = 6,
            [Description ("COMMIT")] COMMIT = 7,
        }

        public enum InvoiceStatus
        {
            [GPALangDescriptionAttributeHelper ("Unknown")] UNKNOWN = 0,
            [GPALangDescriptionAttributeHelper ("All")] ALL = 1,
            [GPALangDescriptionAttributeHelper ("PlanBillingsPaid")] PAID = 2,
            [GPALangDescriptionAttributeHelper ("PlanBillingsUnpaid")] UNPAID = 3,
            [GPALangDescriptionAttributeHelper ("PlanBillingsOverdue")] OVERDUE = 4,
            [GPALangDescriptionAttributeHelper ("PlanBillingsScheduled")] SCHEDULED = 5,
            [GPALangDescriptionAttributeHelper ("PlanBillingsDraft")] DRAFT = 6,
            [GPALangDescriptionAttributeHelper ("PlanBillingClosed")] CLOSED = 7,
            [GPALangDescriptionAttributeHelper ("PlanBillingInprocess")] IN_PROCESS = 8,
            [GPALangDescriptionAttributeHelper ("PlanBillingPostPaid")] POSTPAID = 9,
        }

        /// <summary>
        /// No values are assigned, so members count up from UNKNOWN = 0 in declaration order, and
        /// inserting or reordering a member shifts every later value.
        /// </summary>
        public enum PlanActionShowType
        {
            UNKNOWN,
            NEW,
            CHANGE,
            INVITAION,
            TOPUP,
            RENEW,
            UPGRADE,
            DOWNGRADE,
        }

        /// <summary>
        /// ACTIVE_PLAN is 0, so an uninitialized value reads as ACTIVE_PLAN rather than SELECT. The
        /// brush converter gives UPGRADE, DOWNGRADE and SWITCH their own brushes, and the enabled
        /// converter disables only CURRENT.
        /// </summary>
        public enum PlanActionChooseType
        {
            [GPALangDescriptionAttributeHelper ("ActivePlan")] ACTIVE_PLAN = 0,
            [GPALangDescriptionAttributeHelper ("SelectPlan")] SELECT = 1,
            [GPALangDescriptionAttributeHelper ("PlanBillingsUpgradePlan")] UPGRADE = 2,
            [GPALangDescriptionAttributeHelper ("PlanBillingsDowngradePlan")] DOWNGRADE = 3,
            [GPALangDescriptionAttributeHelper ("PlanBillingsSwitchPlan")] SWITCH = 4,
            [GPALangDescriptionAttributeHelper ("PlanBillingsSwitchPlanBlue")] SWITCH_BLUE = 5,
            [GPALangDescriptionAttributeHelper ("PlanBillingsSwitchToMonthlyPlan")] SWITCH_TO_MONTH = 6,
            [GPALangDescriptionAttributeHelper ("PlanBillingsSwitchToAnnualPlan")] SWITCH_TO_YEAR = 7,
            [GPALangDescriptionAttributeHelper ("PlanBillingsCurrentPlan")] CURRENT = 8,
        }

        /// <summary>
        /// Values are explicit and start at 0, so INDIVIDUAL is the default.
        /// </summary>
        public enum PlanSubscriptionType
        {
            INDIVIDUAL = 0,
            BUSINESS = 1,
            ON_DEMAND = 2,
        }

        /// <summary>
        /// A new instance reports UNKNOWN for both the plan and the billing mode until they are
        /// set, because both enums put UNKNOWN at 0.
        /// </summary>
        public class UserSubscription
        {
            public PlanPackage CurrentPlanName { get; set; }
            public BillingMode CurrentBillingMode { get; set; }
        }
    }
}
