/*
 * Holds the compile-time constants and enums used when talking to several remote services, grouped
 * by service into nested classes: header and parameter keys, language codes, status and plan
 * values, error codes, algorithm identifiers and action names. Nothing here runs. Every value is a
 * const or an enum member, so another assembly that uses a const keeps the value it was built with
 * until it is rebuilt. Params is the one group tied to another: its page keys take their text from
 * WorkflowEndpoints. Several groups redeclare the same language codes and header names on their
 * own, and several enums reuse member names with different numbers, so read each value through the
 * group it came from.
 */
namespace ValleVia.Constants
{
    /// <summary>
    /// The nested classes only group constants. General, KeycloakEndpoints and BankCode are
    /// ordinary classes and the rest are static, but none has instance members, so creating an
    /// instance gives nothing.
    /// </summary>
    public class GPAAPIConstants
    {
        public class General
        {
            /// <summary>
            /// These are the header names for a client id and secret pair, written as plain keys
            /// rather than in the x- form used by the other headers; they hold key names only,
            /// never the credential values.
            /// </summary>
            public const string KEY_HEAER_CLIENT_ID = "client_id";
            public const string KEY_HEAER_CLIENT_SECRET = "client_secret";

            /// <summary>
            /// Unlike the two keys above, the billcode and transaction id headers use the x- prefix
            /// shared with the request headers of the other groups.
            /// </summary>
            public const string KEY_HEAER_BILLCODE_ID = "x-billcode-id";
            public const string KEY_HEAER_TRANSACTION_ID = "x-transaction-id";
        }

        /// <summary>
        /// URL parameter names of the paged history lists; StartDate and EndDate are the date range.
        /// </summary>
        public static class Params
        {
            /// <summary>
            /// Both keys are bound to WorkflowEndpoints constants rather than written out, so
            /// PageNo always equals "pageNo" and PerPage "recordPerPage"; editing either Workflow
            /// constant changes these as well.
            /// </summary>
            public const string PageNo = WorkflowEndpoints.KEY_PAGE_NO;
            public const string PerPage = WorkflowEndpoints.KEY_RECORD_PER_PAGE;
            /// <summary>
            /// The date-range keys are camelCase literals, while WorkflowEndpoints carries its date
            /// range in x-from-date and x-to-date headers instead.
            /// </summary>
            public const string StartDate = "startDate";
            public const string EndDate = "endDate";
        }

        public class KeycloakEndpoints
        {
            /// <summary>
            /// These are two-letter language codes, with "vi" for Vietnamese rather than a country
            /// code. Each group redeclares this pair, so changing one group's copy leaves the
            /// others as they are.
            /// </summary>
            public const string LANG_EN = "en";
            public const string LANG_VN = "vi";

            /// <summary>
            /// id_token_hint is the OpenID Connect parameter name for handing an earlier id token
            /// back to the identity server.
            /// </summary>
            public const string KEY_ID = "id";
            public const string KEY_ID_TOKEN_HINT = "id_token_hint";

            public const string MODE_POSTBACK = "POSTBACK";

            // update status tenant
            public const string UPDATE_USER_STATUS_SUCCESS = "SUCCESS";
            /// <summary>
            /// Together with SUCCESS above, these are upper-case status words. REJECTED has an
            /// ERROR prefix in its constant name but is a plain string like the other four, and
            /// comparing with string equality is case-sensitive.
            /// </summary>
            public const string UPDATE_USER_STATUS_PENDING = "PENDING";
            public const string UPDATE_USER_STATUS_FAILED  = "FAILED";
            public const string UPDATE_USER_STATUS_NONE    = "NONE";
            public const string UPDATE_USER_ERROR_REJECTED = "REJECTED";

            // Keycloak Action
            public const string SIGN_UP       = "SignUp";                   // keycloak- keycloak
            /// <summary>
            /// Action names are lookup keys, not paths. Only the string value leaves this file; the
            /// constant name exists only in source, so renaming a constant changes nothing at run
            /// time, while editing its text does.
            /// </summary>
            public const string AUTH          = "Auth";                     // keycloak - keycloak
            public const string TOKEN         = "Token";                    // keycloak - keycloak
            public const string LOGOUT        = "Logout";                   // keycloak - keycloak

            // Email Action
            public const string EMAIL_SEND_OTP   = "MailSendOTP";           // keycloak - keycloak 
            public const string EMAIL_VERIFY_OTP = "MailVerifyOTP";         // keycloak - keycloak 

            // Other Action
            public const string CALLBACK_DEEPLINK   = "CallbackDeepLink";               // keycloak - keycloak
            /// <summary>
            /// The three deep-link callback keys differ only by suffix, and each is a separate
            /// string, so a lookup by one never finds the others.
            /// </summary>
            public const string CALLBACK_DEEPLINK_HOSTED_LIVE = "CallbackDeepLinkHostedLive";   // keycloak - keycloak
            public const string CALLBACK_DEEPLINK_HOSTED_PRD  = "CallbackDeepLinkHostedPrd";    // keycloak - keycloak

            // User Info
            public const string USER_INFO     = "UserInfo";                 // keycloak - agent

            // Edit user Action
            public const string USER_UPDATE           = "UserUpdate";       // keycloak - agent
            public const string USER_CHECK            = "UserCheck";        // keycloak - agent

            // get system info
            public const string GET_SYSTEM_INFO       = "SystemInfo";       // keycloak - agent

            // Auto Sync Tenant Action
            public const string VNEID_CITIZEN_CHECK            = "VneidCitizenCheck";      // keycloak - agent
            /// <summary>
            /// The citizen check, the auto-sync and the auto-sync status are three separate keys,
            /// each matched by its exact text.
            /// </summary>
            public const string VNEID_CITIZEN_AUTO_SYNC        = "VneidCitizenAutoSync";   // keycloak - agent
            public const string VNEID_CITIZEN_GET_STATUS_AUTO_SYNC = "VneidCitizenGetStatusAutoSync";   // keycloak - agent

        }

        /// <summary>
        /// Groups the billing enums and keys. Where these enums carry Description attributes, the
        /// attribute text can hold spaces and hyphens that a member name cannot.
        /// </summary>
        public static class TrustedBillingsEndpoints
        {
            /// <summary>
            /// UNKNOWN is 0, so default(PlanStatus) and an unset field read as UNKNOWN.
            /// WorkflowEndpoints.PlanStatus puts ACTIVE at 0 instead, so a numeric cast from that
            /// enum turns ACTIVE into UNKNOWN here.
            /// </summary>
            public enum PlanStatus
            {
                /// <summary>
                /// Description text can be read at run time through reflection on the enum field;
                /// in this enum it matches each member name letter for letter.
                /// </summary>
                [System.ComponentModel.Description("UNKNOWN")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("ACTIVE")]
                ACTIVE = 1,
                [System.ComponentModel.Description("INACTIVE")]
                INACTIVE = 2,
                [System.ComponentModel.Description("RENEW")]
                RENEW = 3,
                [System.ComponentModel.Description("UPGRADE")]
                UPGRADE = 4,
                [System.ComponentModel.Description("DOWNGRADE")]
                DOWNGRADE = 5
            }

            /// <summary>
            /// Descriptions such as "YT GD" have a space, which an identifier can't hold, so code
            /// that needs that text must read the attribute; ToString on the value returns YT_GD.
            /// </summary>
            public enum IndustryId
            {
                [System.ComponentModel.Description("Everyone")]
                EVERYONE = 0,
                [System.ComponentModel.Description("YT GD")]
                YT_GD = 1,
                [System.ComponentModel.Description("TC BH")]
                TC_BH = 2,
            }

            /// <summary>
            /// ENTERPRISE is described as "Business", so for this member the attribute text and
            /// ToString differ by more than case.
            /// </summary>
            public enum ProductLine
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("Personal")]
                PERSONAL = 1, 
                [System.ComponentModel.Description("Business")]
                ENTERPRISE = 2
            }

            /// <summary>
            /// PRO is 1 and BASIC is 2, the reverse of WorkflowEndpoints.ServicePlanType, where
            /// BASIC is 1 and PROFRESONAL is 2. Values 3 to 7 line up with SMALL through
            /// PAY_AS_YOU_SIGN, so a numeric cast between the two enums swaps only the first two
            /// tiers.
            /// </summary>
            public enum PackageTierId
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("Pro")]
                PRO = 1,
                [System.ComponentModel.Description("Basic")]
                BASIC = 2, 
                [System.ComponentModel.Description("S")]
                S = 3, 
                [System.ComponentModel.Description("M")]
                M = 4, 
                [System.ComponentModel.Description("L")]
                L = 5, 
                [System.ComponentModel.Description("Xl")]
                Xl = 6, 
                [System.ComponentModel.Description("Payg")]
                PAYG = 7
            }

            /// <summary>
            /// YEAR is 1 and MONTH is 2, while WorkflowEndpoints.PlanBillingCycleType has MONTHLY
            /// at 1 and YEARLY at 2, so casting a yearly PricingMode by number yields MONTHLY; map
            /// between them by name.
            /// </summary>
            public enum PricingMode
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0, 
                [System.ComponentModel.Description("Year")]
                YEAR = 1, 
                [System.ComponentModel.Description("Month")]
                MONTH = 2, 
                [System.ComponentModel.Description("Payg")]
                PAYG = 3, 
                [System.ComponentModel.Description("Topup")]
                TOPUP = 4
            }

            /// <summary>
            /// ALL is numbered 1, in the middle of the list, unlike the Workflow history enums
            /// where ALL is the highest value. The description "In progress" holds a space that
            /// IN_PROGRESS can't.
            /// </summary>
            public enum BillStatus
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0, 
                [System.ComponentModel.Description("All")]
                ALL = 1, 
                [System.ComponentModel.Description("Draft")]
                DRAFT = 2, 
                [System.ComponentModel.Description("Scheduled")]
                SCHEDULED = 3, 
                [System.ComponentModel.Description("In progress")]
                IN_PROGRESS = 4, 
                [System.ComponentModel.Description("Closed")]
                CLOSED = 5, 
                [System.ComponentModel.Description("Paid")]
                PAID = 6,
                [System.ComponentModel.Description("Overdue")]
                OVERDUE = 7,
                [System.ComponentModel.Description("Postpaid")]
                POSTPAID = 8
            }

            public const string LANG_VN = "vi";
            public const string LANG_EN = "en";

            /// <summary>
            /// These are unit symbols. The currency value is the single non-ASCII character đ, so
            /// any text it is written to needs a Unicode encoding for it to survive.
            /// </summary>
            public const string UNIT_VND = "đ";
            public const string UNIT_PRECNTAGE = "%";

            /// <summary>
            /// The agent bill folder and the agent customer group currently share the same text,
            /// including its space, but they are separate constants, so either can change without
            /// the other.
            /// </summary>
            public const string KEY_BILL_FOLDER_GOPAPERLESS       = "GOPAPERLESS";
            public const string KEY_BILL_FOLDER_GOPAPERLESS_AGENT = "GOPAPERLESS AGENT";
            public const string KEY_CUSTOMER_GROUP_GOPAPERLESS_AGENT = "GOPAPERLESS AGENT";

            /// <summary>
            /// These are JSON property keys, two upper-case and two lower-case, each kept in exact
            /// case.
            /// </summary>
            public const string KEY_JSON_VNEID_EDUMED = "VNEID_EDUMED";
            public const string KEY_JSON_VNEID_BIZ = "VNEID_BIZ";
            public const string KEY_JSON_PRICE = "price";
            public const string KEY_JSON_NAME = "name";

            /// <summary>
            /// The recurring mode is a plain int rather than an enum, so the type itself accepts
            /// any number. Only 0, 1 and 2 are defined here.
            /// </summary>
            public const int BILL_RECURRING_NONE = 0;
            public const int BILL_RECURRING_FULL = 1;
            public const int BILL_RECURRING_ITEMS_ONLY = 2;

            /// <summary>
            /// Members fall in three contiguous number ranges: 1 to 5 personal, 6 to 12 business
            /// and 13 to 19 the EDUMED family. Each description is the hyphenated code; for
            /// example, PERSONAL_ON_DEMAND_500K is described as "PERSONAL-ON-DEMAND-500K". Adding a
            /// tier to one family while keeping the ranges contiguous would mean renumbering every
            /// later member.
            /// </summary>
            public enum ItemCode
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("PERSONAL-ON-DEMAND")]
                PERSONAL_ON_DEMAND = 1,
                [System.ComponentModel.Description("PERSONAL-ON-DEMAND-500K")]
                PERSONAL_ON_DEMAND_500K = 2,
                [System.ComponentModel.Description("PERSONAL-ON-DEMAND-1M")]
                PERSONAL_ON_DEMAND_1M = 3,
                [System.ComponentModel.Description("PERSONAL-ON-DEMAND-2M")]
                PERSONAL_ON_DEMAND_2M = 4,
                [System.ComponentModel.Description("PERSONAL-ON-DEMAND-5M")]
                PERSONAL_ON_DEMAND_5M = 5,

                [System.ComponentModel.Description("BIZ-ON-DEMAND")]
                BIZ_ON_DEMAND = 6,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-1M")]
                BIZ_ON_DEMAND_1M = 7,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-2M")]
                BIZ_ON_DEMAND_2M = 8,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-5M")]
                BIZ_ON_DEMAND_5M = 9,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-10M")]
                BIZ_ON_DEMAND_10M = 10,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-20M")]
                BIZ_ON_DEMAND_20M = 11,
                [System.ComponentModel.Description("BIZ-ON-DEMAND-50M")]
                BIZ_ON_DEMAND_50M = 12,

                [System.ComponentModel.Description("EDUMED-ON-DEMAND")]
                EDUMED_ON_DEMAND = 13,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-1M")]
                EDUMED_ON_DEMAND_1M = 14,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-2M")]
                EDUMED_ON_DEMAND_2M = 15,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-5M")]
                EDUMED_ON_DEMAND_5M = 16,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-10M")]
                EDUMED_ON_DEMAND_10M = 17,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-20M")]
                EDUMED_ON_DEMAND_20M = 18,
                [System.ComponentModel.Description("EDUMED-ON-DEMAND-50M")]
                EDUMED_ON_DEMAND_50M = 19,
            }

            /// <summary>
            /// DAYS is 0, so an unset due-date type reads as days.
            /// </summary>
            public enum DueDateType
            {
                [System.ComponentModel.Description("DAYS")]
                DAYS = 0, 
                [System.ComponentModel.Description("HOURS")]
                HOURS = 1,
                [System.ComponentModel.Description("HOURS")]
                MINUTES = 2
            }

            /// <summary>
            /// NEW is 0 and RENEW is 1, whereas PlanStatus above puts RENEW at 3, UPGRADE at 4 and
            /// DOWNGRADE at 5; the shared names don't share numbers, so convert between the two
            /// enums by name.
            /// </summary>
            public enum BillActionType
            {
                [System.ComponentModel.Description("NEW")]
                NEW = 0, 
                [System.ComponentModel.Description("RENEW")]
                RENEW = 1, 
                [System.ComponentModel.Description("UPGRADE")]
                UPGRADE = 2, 
                [System.ComponentModel.Description("DOWNGRADE")]
                DOWNGRADE = 3, 
                [System.ComponentModel.Description("TOPUP")]
                TOPUP = 4, 
                [System.ComponentModel.Description("SWITCH")]
                SWITCH = 5
            }

            /// <summary>
            /// Each of these two enums has a single member at 0, so the default value of either
            /// type equals that member, and an unset field can't be told apart from one set on
            /// purpose.
            /// </summary>
            public enum BankAccType
            {
                [System.ComponentModel.Description("BUSINESS")]
                BUSINESS = 0
            }

            public enum BankAccState
            {
                [System.ComponentModel.Description("ACTIVE")]
                ACTIVE = 0
            }

            // error code
            public const string ERROR_CODE_CREATE_BILL_CONFLICT = "412403010";
            /// <summary>
            /// Error codes are kept as digit strings, so they must be compared as text with the
            /// code as received rather than parsed into numbers.
            /// </summary>
            public const string ERROR_CODE_NOT_FOUND_CUSTOMER_BY_TAX_ID = "412601013";

            // header key
            public const string KEY_HEADER_PAGE_NO                  = "x-page-no";
            /// <summary>
            /// The paging and language header keys repeat the same text as in TaxInfoEndpoints and
            /// TrustedSICEndpoints; each copy stands alone, so a change here doesn't reach those
            /// groups.
            /// </summary>
            public const string KEY_HEADER_RECORDS_PER_PAGE         = "x-records-per-page";
            public const string KEY_HEADER_LANG                     = "x-language-name";
            /// <summary>
            /// KEY_HEADER_RESP_CUSTOMER_ID below holds the same "x-customer-id"; one constant is
            /// named for requests and the other for responses.
            /// </summary>
            public const string KEY_HEADER_CUSTOMER_ID              = "x-customer-id";
            public const string KEY_HEADER_BANK_ACCOUNT_ID          = "x-bank-account-id";
            public const string KEY_HEADER_ITEM_ID                  = "x-item-id";
            public const string KEY_HEADER_TAX_ID                   = "x-tax-id";
            public const string KEY_HEADER_CITIZEN_ID               = "x-citizen-id";
            public const string KEY_HEADER_ITEM_GROUP_ID            = "x-item-group-id";
            public const string KEY_HEADER_CUSTOMER_EMAIL           = "x-customer-email";
            public const string KEY_HEADER_CUSTOMER_GROUP_ID        = "x-customer-group-id";
            public const string KEY_HEADER_COMPANY_ID               = "x-company-id";
            public const string KEY_HEADER_BILL_ID                  = "x-bill-id";

            public const string KEY_HEADER_BILL_FOLDER_ID           = "x-bill-folder-id";
            /// <summary>
            /// The issue-date range and the created-at range use separate header pairs.
            /// </summary>
            public const string KEY_HEADER_FROM_ISSUE_DATE          = "x-from-issue-date";
            public const string KEY_HEADER_TO_ISSUE_DATE            = "x-to-issue-date";
            public const string KEY_HEADER_FROM_CREATED_AT          = "x-from-created-at";
            public const string KEY_HEADER_TO_CREATED_AT            = "x-to-created-at";
            /// <summary>
            /// KEY_HEADER_RESP_TOTAL_RECORDS below and the one in WorkflowEndpoints spell this same
            /// header.
            /// </summary>
            public const string KEY_HEADER_TOTAL_RECORDS            = "x-total-records";

            /// <summary>
            /// These hold exactly the same text as KEY_HEADER_FROM_CREATED_AT and
            /// KEY_HEADER_TO_CREATED_AT, so setting a header under both names writes one header.
            /// </summary>
            public const string KEY_HEADER_FROM_TIME                = "x-from-created-at";
            public const string KEY_HEADER_TO_TIME                  = "x-to-created-at";

            public const string KEY_HEADER_BANK_NAME                = "x-bank-name";

            public const string KEY_HEADER_STATUS                   = "x-status";
            public const string KEY_HEADER_RELATED_BILL_ID                 = "x-related-bill-id";

            public const string KEY_HEADER_RESP_TOTAL_RECORDS       = "x-total-records";
            public const string KEY_HEADER_RESP_CUSTOMER_ID         = "x-customer-id";

            /// <summary>
            /// The values mix short codes with full names that contain spaces or mixed case, and
            /// several constant names differ from the text they hold, so look a bank up by value
            /// rather than by constant name.
            /// </summary>
            public class BankCode
            {
                public const string ACB = "ACB";
                public const string MB = "MBB";
                public const string ABB = "ABB";
                public const string AGRI = "VBA";
                public const string BIDV = "BIDV";
                public const string HD = "HDB";
                public const string HONGLEONG = "Hong Leong";
                public const string HSBC = "HSBC";
                public const string KIENLONG = "Kienlongbank";
                public const string LINEVIETPOST = "LPB";
                public const string MSB = "MSB";
                public const string OCB = "OCB";
                public const string PV = "PVcomBank";
                public const string SACOM = "STB";
                public const string SBV = "SBV";
                public const string SCB = "SCB";
                public const string SEAB = "SEAB";
                public const string SHB = "SHB";
                public const string SHINHAN = "ShinhanBank";
                public const string STADARDCHARTERED = "Standard Chartered";
                public const string TCB = "TCB";
                public const string TPB = "TPBank";
                public const string UOB = "UOB";
                public const string VCB = "VCB";
                public const string VIB = "VIB";
                public const string VIETCAPTIAL = "BAOVIET Bank";
                public const string VIETIN = "CTG";
                public const string VB = "VPB";
            }

            // end point
            public const string GET_TIEM_GROUPS                     = "GetItemGroups";
            /// <summary>
            /// As with the other action lists, the string is what identifies the call; keep the
            /// values as written even when renaming the constants.
            /// </summary>
            public const string GET_TIEMS                           = "GetItems";
            public const string GET_BANKS                           = "GetBanks";
            public const string GET_BANK_ACCOUNTS                   = "GetBankAccounts";
            public const string GET_CUSTOMERS                       = "GetCustomers";
            public const string GET_CUSTOMER                        = "GetCustomer";
            public const string GET_CUSTOMER_GROUPS                 = "GetCustomerGroups";
            public const string CREATE_CUSTOMER                     = "CreateCustomer";
            public const string UPDATE_CUSTOMER                     = "UpdateCustomer";
            public const string GET_BILLS                           = "GetBills";
            public const string GET_BILL_FOLDERS                    = "GetBillFolders";
            public const string GET_BILL_DETAIL                     = "GetBillDetail";
            public const string CREATE_BILL                         = "CreateBill";
            public const string UPDATE_BILL                         = "UpdateBill";
            public const string DELETE_BILLS                        = "DeleteBills";
            public const string GET_CURRENT_PLAN                    = "GetCurrentPlan";
        }

        public static class GetwayEndpoints
        {
            // key
            public const string KEY_PARAM_ACCESS_TOKEN = "access_token";
            /// <summary>
            /// access_token matches the OAuth 2.0 parameter name for passing a bearer token.
            /// </summary>
            public const string KEY_PATH_TOKEN_UPLOAD  = "tokenUpload";

            public const string LANG_EN = "en";
            public const string LANG_VN = "vi";
                     
            /// <summary>
            /// These status and purpose words differ in case (UPLOADED is upper case and signature
            /// is lower case), so each must be compared in its own case.
            /// </summary>
            public const string CHECK_UPLOAD_FILE_STATUS_UPLOADED = "UPLOADED";
            public const string SIGNING_PURPOSE_SIGNATURE         = "signature";

            public const string SMART_ID_VNEID = "SMART_ID_VNEID";

            /// <summary>
            /// The process type value is the lower-case word "parallel".
            /// </summary>
            public const string CREATE_WORKFLOW_PROCECSS_TYPE_PARALLEL = "parallel";

            // EndPoint
            public const string UPLOAD_FILE        = "UploadFile";
            public const string CHECK_UPLOAD_FILE  = "CheckUploadFile";
            public const string CREATE_WORKFLOW    = "CreateWorkflow";
        }

        /// <summary>
        /// Has a single action. The tax code travels in the x-tax-code header, alongside the same
        /// paging and language header names used by the billing group.
        /// </summary>
        public static class TaxInfoEndpoints
        {
            public const string LANG_VN = "vi";
            public const string LANG_EN = "en";

            // key
            public const string KEY_HEADER_PAGE_NO = "x-page-no";
            public const string KEY_HEADER_RECORDS_PER_PAGE = "x-records-per-page";
            public const string KEY_HEADER_LANG = "x-language-name";
            public const string KEY_HEADER_TAX_CODE = "x-tax-code";

            // end point
            public const string GET_TAX_INFO                    = "GetTaxInfo";
        }

        public static class TrustedSICEndpoints
        {
            public const string LANG_VN = "vi";
            public const string LANG_EN = "en";

            /// <summary>
            /// An opaque GUID string passed as it stands; nothing in this file derives it or checks
            /// it.
            /// </summary>
            public const string LIGHT_THEME_ID = "247c384e-bb5f-4b11-b3b3-9003ad801727";

            /// <summary>
            /// Signing and hashing algorithms are named here by dotted object identifier strings,
            /// not by words like SHA256, so comparisons are on these exact digit strings.
            /// </summary>
            public const string SIGN_ALGO_ECDSA = "1.2.840.10045.4" ;
            public const string SIGN_ALGO_RSA   = "1.2.840.113549.1.1.1" ;

            /// <summary>
            /// In the hash arc the last digit does not follow digest size: SHA-256 ends in .1,
            /// SHA-384 in .2, SHA-512 in .3 and SHA-224 in .4, while SHA-1 sits in a separate,
            /// shorter arc.
            /// </summary>
            public const string HASH_ALGO_SHA256 = "2.16.840.1.101.3.4.2.1";
            public const string HASH_ALGO_SHA1   = "1.3.14.3.2.26";
            public const string HASH_ALGO_SHA224 = "2.16.840.1.101.3.4.2.4";
            public const string HASH_ALGO_SHA384 = "2.16.840.1.101.3.4.2.2";
            public const string HASH_ALGO_SHA512 = "2.16.840.1.101.3.4.2.3";

            // key
            public const string KEY_HEADER_PAGE_NO = "x-page-no";
            public const string KEY_HEADER_RECORDS_PER_PAGE = "x-records-per-page";
            public const string KEY_HEADER_LANG = "x-language-name";

            // transaction
            public const string CREATE_MANAGEMENT_V1      = "CreateManagementV1";
            /// <summary>
            /// V1 and V2 are separate actions; the version suffix is part of the matched text.
            /// </summary>
            public const string CREATE_MANAGEMENT_V2      = "CreateManagementV2";
            public const string AUTH_LOGIN_V2             = "AuthLoginV2";
            public const string GET_CREDENTIALS_V2        = "GetCredentialsV2";
            public const string AUTHORIZE_V2              = "AuthorizeV2";
            public const string AUTHORIZE_CHECK_V2        = "AuthorizeCheckV2";
            public const string SIGN_HASH_V2              = "SignHashV2";
        }

        /// <summary>
        /// The largest group: status enums for signing and certificate history, enterprise
        /// membership and invitations, plans and roles, plus error codes, keys, headers and action
        /// names.
        /// </summary>
        public static class WorkflowEndpoints
        {
            /// <summary>
            /// NOT_FOUND is described with a space, "NOT FOUND", where the member name uses an
            /// underscore.
            /// </summary>
            public enum CheckUserEmailStatus
            {
                [System.ComponentModel.Description("UNKNOWN")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("ACTIVE")]
                ACTIVE = 1,
                [System.ComponentModel.Description("NOT FOUND")]
                NOT_FOUND = 2
            }

            /// <summary>
            /// This enum has no Description attributes, so any text for its values comes from
            /// member names. ALL is the highest value, 6, after the outcome states.
            /// </summary>
            public enum HistorySigningStatus
            {
                UNKNOWN = 0,
                SUCCESS = 1,
                FAILED = 2,
                EXPIRED = 3,
                REJECTED = 4, 
                CANCELED = 5,
                ALL = 6
            }

            /// <summary>
            /// Names of the sub-quotas a service plan allows, matched without regard to case.
            /// </summary>
            public enum Sub
            {
                /// <summary>
                /// UNKNOWN at 0 is the default. The other member names are the sub-quota names
                /// themselves, so their spelling matters as much as their numbers.
                /// </summary>
                UNKNOWN = 0,
                SIGN_CERT_PERMONTH = 1,
                DIGISIGN_STANDARD = 2
            }

            /// <summary>
            /// There is no UNKNOWN member: HEALTHCARE is 0, so default(IndustryType) reads as
            /// HEALTHCARE.
            /// </summary>
            public enum IndustryType
            {
                [System.ComponentModel.Description("HEALTHCARE")]
                HEALTHCARE = 0,
                [System.ComponentModel.Description("EDUCATION")]
                EDUCATION = 1,
                [System.ComponentModel.Description("FINANCE")]
                FINANCE = 2, 
                [System.ComponentModel.Description("INSURANCE")]
                INSURANCE = 3
            }

            /// <summary>
            /// ALL is last, at 10. Every number is explicit, so a new member needs its own number,
            /// 11 or above, to keep the existing numbers unchanged.
            /// </summary>
            public enum HistoryCertStatus
            {
                UNKNOWN = 0,
                DONE = 1,
                FAILED = 2, 
                EXPIRED = 3,
                REJECTED = 4, 
                WAITING_FOR_APPROVAL_IN_VNEID = 5,
                GENERATE_SESSION_SUCCESS = 6,
                WAITING_EMAIL_VERIFY = 7,
                WAITING_MOBILE_VERIFY = 8,
                NOT_VERIFIED = 9,
                ALL = 10
            }

            /// <summary>
            /// The member at 0 has a hyphenated description that its name can't hold. With no
            /// UNKNOWN member, an unset value reads as that first provider.
            /// </summary>
            public enum TermsProviderName
            {
                [System.ComponentModel.Description("MOBILE-ID")]
                MOBILE_ID = 0, 
                [System.ComponentModel.Description("FPT")]
                FPT = 1, 
                [System.ComponentModel.Description("MISA")]
                MISA = 2,
                [System.ComponentModel.Description("NACENCOMM")]
                NACENCOMM = 3,
                [System.ComponentModel.Description("VNPT")]
                VNPT = 4
            }

            /// <summary>
            /// UNKNOWN at 0 makes the default an unknown status, and the named statuses run from 1
            /// to 5.
            /// </summary>
            public enum EnterpriseInvitationStatus
            {
                UNKNOWN = 0,
                PENDING = 1,
                ACCEPTED = 2,
                REJECTED = 3,
                EXPIRED = 4, 
                CANCELLED = 5
            }

            public enum EnterpriseMemberStatus
            {
                UNKNOWN = 0,
                ACTIVE = 1,
                INACTIVE = 2
            }

            /// <summary>
            /// OWNER is 1, USER 2 and ADMIN 3, the same numbers as ProfileRoleType but not as
            /// EnterpriseInvitationRole below, where USER is 1, ADMIN 2 and OWNER 3; casting OWNER
            /// by number into that enum yields USER.
            /// </summary>
            public enum EnterpriseInvitaionRole
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("Owner")]
                OWNER = 1, 
                [System.ComponentModel.Description("User")]
                USER = 2, 
                [System.ComponentModel.Description("Admin")]
                ADMIN = 3
            }

            /// <summary>
            /// Both role enums describe their members with the same words (Unknown, User, Admin,
            /// Owner), so the description text is the one form that maps between them unchanged.
            /// </summary>
            public enum EnterpriseInvitationRole
            {
                [System.ComponentModel.Description("Unknown")]
                UNKNOWN = 0,
                [System.ComponentModel.Description("User")]
                USER = 1,
                [System.ComponentModel.Description("Admin")]
                ADMIN = 2,
                [System.ComponentModel.Description("Owner")]
                OWNER = 3
            }

            public enum PlanBillingCycleType
            {
                UNKNOWN = 0,
                MONTHLY = 1,
                YEARLY = 2
            }

            /// <summary>
            /// PERSONAL at 4 goes beyond the enterprise roles. Neither invitation role enum has a
            /// member numbered 4, so casting PERSONAL into one gives an unnamed value whose
            /// ToString is "4".
            /// </summary>
            public enum ProfileRoleType
            {
                UNKNOWN = 0, 
                OWNER = 1, 
                USER = 2, 
                ADMIN = 3, 
                PERSONAL = 4
            }

            /// <summary>
            /// Has only two members, with ACTIVE at 0, so default(PlanStatus) in this group is
            /// ACTIVE.
            /// </summary>
            public enum PlanStatus
            {
                [System.ComponentModel.Description("ACTIVE")]
                ACTIVE = 0,
                [System.ComponentModel.Description("INACTIVE")]
                INACTIVE = 1
            }

            public enum ServicePlanType
            {
                UNKNOWN = 0,
                BASIC = 1,
                PROFRESONAL = 2, 
                SMALL = 3, 
                MEDIUM = 4, 
                LARGE = 5,
                EXTRA_LARGE = 6,
                PAY_AS_YOU_SIGN = 7
            }

            /// <summary>
            /// ACCEPT is 0, so a default or unset value of this type reads as ACCEPT rather than as
            /// no choice.
            /// </summary>
            public enum RequestActionInvitationType
            {
                ACCEPT = 0,
                REJECT = 1
            }

            /// <summary>
            /// A long sentinel of -1 that marks no profile; compare with this constant, since 0 is
            /// not the marker here.
            /// </summary>
            public const long UNKNOWN_PROFILE_ID = -1;

            /// <summary>
            /// The first two codes share a name stem and differ only by the _I suffix, but they
            /// hold different digit strings, so a check for one does not match the other.
            /// </summary>
            public const string ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE = "273";
            public const string ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE_I = "1102633";
            public const string ERROR_CODE_NOT_CONFIG_DATA_ERROR = "295";

            public const string ERROR_CODE_INVALID_SESSTION_ROLE = "533";
            public const string ERROR_CODE_ADD_CERT_DENIED = "4528";
            public const string ERROR_CODE_LIST_CERT_EMPTY = "4539";
            public const string ERROR_CODE_EMAIL_NOT_EXIST = "1101011";

            /// <summary>
            /// NEW matches the description of BillActionType.NEW. MONTH and YEAR are upper case
            /// while the PricingMode descriptions read Month and Year, so a case-sensitive
            /// comparison between the two fails.
            /// </summary>
            public const string HIS_CERT_REQ_TYPE_NEW          = "NEW";
            public const string MONTH = "MONTH";
            public const string YEAR = "YEAR";

            public const string AUTH_OAUTH2_METHOD = "OAUTH2";

            /// <summary>
            /// These two keys also supply Params.PageNo and Params.PerPage, so editing either one
            /// changes both groups.
            /// </summary>
            public const string KEY_PAGE_NO                         = "pageNo";
            public const string KEY_SESSION                         = "session";
            public const string KEY_INVITATION_ID                   = "invitationId";
            public const string KEY_RECORD_PER_PAGE                 = "recordPerPage";

            // Response header
            public const string KEY_HEADER_RESP_TOTAL_RECORDS       = "x-total-records";
            public const string KEY_HEADER_RESP_PROFILE_ID          = "x-profile-id";

            // Request header
            public const string KEY_HEADER_REQ_CONNECTOR_NAME       = "x-connector-name";
            public const string KEY_HEADER_REQ_LANG                 = "x-language-name";
            /// <summary>
            /// Workflow carries its date range in these headers, unlike the billing group's
            /// issue-date and created-at header pairs.
            /// </summary>
            public const string KEY_HEADER_REQ_FROM_DATE            = "x-from-date";
            public const string KEY_HEADER_REQ_TO_DATE              = "x-to-date";
            public const string KEY_HEADER_REQ_CA_NAME              = "x-ca-name";
            public const string KEY_HEADER_REQ_CITIZEN_ID           = "x-citizen-id";
            public const string KEY_HEADER_REQ_CRITERIA_STATUS      = "x-criteria-status";
            /// <summary>
            /// This constant's text is x-app-name, so the constant name and the header it writes
            /// differ.
            /// </summary>
            public const string KEY_HEADER_REQ_SIGNING_APPS         = "x-app-name";
            public const string KEY_HEADER_REQ_SEARCH_TEXT          = "x-search-text";

            public const string LANG_EN = "en";
            public const string LANG_VN = "vi";

            /// <summary>
            /// Sync mode is the single letter S; no other operation mode is defined here.
            /// </summary>
            public const string OPERATION_MODE_SYNC = "S";

            // list api support
            public const string GET_INFO_SERVICE                    = "Info";
            public const string GET_TERMS_OF_SERVICE                = "Terms";
            public const string AUTH_SSO                            = "AuthSso";
            public const string CREDENTIALS_LIST                    = "CredentialsList";
            public const string CHECK_USER_EMAIL                    = "CheckUserEmail";
            public const string SIGNING_TRANSACTIONS                = "SigningTransactions";
            public const string CERTIFICATE_TRANSACTIONS            = "CertificateTransactions";
            public const string CERTIFICATE_PROFILES                = "CertificateProfiles";
            public const string CERTIFICATE_REGISTER                = "CertificateRegister";
            public const string CERTIFICATE_FINISH                  = "CertificateFinish";
            /// <summary>
            /// The text reads CertificateCancelRegister, in a different word order from the
            /// constant name; matching is on the text.
            /// </summary>
            public const string CANCEL_CERTIFICATE_REGISTER                = "CertificateCancelRegister";
            public const string ACCOUNT_STATISTICS                  = "AccountStatistics";
            public const string SETTING_PROFILE                     = "SettingProfile";
            public const string ACCOUNT_PROFILES                    = "AccountProfiles";
            public const string ACCOUNT_SWITCH                      = "AccountSwitch";
            public const string SIGNING_APPS                        = "SigningApps";

            public const string CREATE_COMPANY                      = "CreateCompany";

            /// <summary>
            /// Invitation actions appear under two naming styles, these two and the CREATE_/GET_
            /// forms below, and each is a separate string.
            /// </summary>
            public const string ENTERPRISE_INVITATIONS              = "EnterpriseInvitations";
            public const string ENTERPRISE_AGENT_INVITE             = "EnterpriseAgentInvite";

            public const string CREATE_ENTERPRISE_INVITATIONS       = "CreateEnterpriseInvitations";
            public const string GET_ENTERPRISE_INVITATIONS          = "GetEnterpriseInvitations";
            public const string RESEND_ENTERPRISE_INVITATION        = "ResendEnterpriseInvitation";
            public const string DELETE_ENTERPRISE_INVITATION        = "DeleteEnterpriseInvitation";
            public const string GET_MEMBERS                         = "GetMemebers";

            public const string GET_ENTERPRISE_INVITATIONS_PENDING  = "GetInvitaionPending";
            public const string GET_ENTERPRISE_INVITATIONS_PENDING_WITH_ID = "GetInvitaionPendingWithId";   
            public const string ENTERPRISE_INVITATIONS_ACCEPT       = "AcceptInvitation";
            public const string ENTERPRISE_INVITATIONS_REJECT       = "RejectInvitation";
            /// <summary>
            /// Every action needs a string distinct from all the others, because two constants with
            /// equal text could not be told apart by anything matching on the value.
            /// </summary>
            public const string GET_CONSUME_HISTORY                 = "ConsumeHistory";
            public const string GET_ENTERPRISE_ROLE                 = "EnterpriseRoles";
        }
    }
}
