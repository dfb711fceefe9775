/*
 * Holds the application's shared literals as constants: the temp folder, balance warning
 * thresholds, limits kept as numeric strings, window and dialog titles, and nested groups. The
 * groups cover certificate field keys, WPF pack-URI asset paths with an image lookup per issuer
 * key, parallel bank id and bank code tables, and cache keys. Only two members run code, the temp
 * path and the issuer image dictionary, and each is built once when its class is first used. Every
 * other member is const, so its value is copied into each compiled caller and a change only
 * reaches dependents after they are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValleVia.Constants
{
    /// <summary>
    /// Outer holder for the constants; nested classes group related values and are reached as
    /// GPAConstants.Assets, GPAConstants.Cache and so on.
    /// </summary>
    public class GPAConstants
    {
        /// <summary>
        /// Static readonly rather than const because it depends on the machine's temp directory;
        /// Path.Combine joins that directory with the fixed folder name, so a temp path of C:\Temp\
        /// gives C:\Temp\GoPaperlessAgent. The folder is only named here, not created.
        /// </summary>
        public readonly static string TEMP_PATH_APP = Path.Combine(Path.GetTempPath(), "GoPaperlessAgent");
        /// <summary>
        /// Scheme word for an HTTP Authorization header, which by the bearer-token convention is
        /// sent as this word, one space, then the token.
        /// </summary>
        public const string BEARER = "Bearer";
        /// <summary>
        /// Width threshold typed as double so it compares with layout widths of type double without
        /// a cast.
        /// </summary>
        public const double MAX_WIDTH_ALLOW_PANE_NAVIVIEW = 1000;
        /// <summary>
        /// The enterprise threshold below is ten times this one: 100000 against 1000000, both held
        /// as long.
        /// </summary>
        public const long WARNING_BLANCE_PERSONAL = 100000;
        public const long WARNING_BLANCE_ENTERPRISE = 1000000;
        /// <summary>
        /// Sentinel long value -1 for an id that is not known; compare against this constant rather
        /// than the literal so the sentinel can be changed in one place.
        /// </summary>
        public const long UNKNOWN_ID = -1;
        /// <summary>
        /// Fixed remark text for test QR transfers, written without diacritics so it stays plain
        /// ASCII.
        /// </summary>
        public const string REMARK_QR_TEST = "Chuyen Khoan Test Du An Trusted Pay theo Quyet Dinh 02-07.2025.QD-TELVALIO";
        /// <summary>
        /// Icon symbol names passed as strings; a misspelled name is not caught at compile time.
        /// </summary>
        public const string SYMBOL_ICON_ALERT24 = "Alert24";
        public const string SYMBOL_ICON_ALERTSNOOZE24 = "AlertSnooze24";

        /// <summary>
        /// Extensions include the leading dot and are lower case, the same form Path.GetExtension
        /// returns for such names, so they can be compared with its result directly.
        /// </summary>
        public const string FILE_SUBFIX_PNG = ".png";
        public const string FILE_SUBFIX_JPG = ".jpg";
        public const string FILE_SUBFIX_BMP = ".bmp";

        /// <summary>
        /// Log file
        /// </summary>
        public const string FILE_SUBFIX_LOG = ".LOG";

        /// <summary>
        /// Generic option values held as strings, so they can be bound or compared as text without
        /// conversion.
        /// </summary>
        public const string TAG_ALL = "ALL";
        public const string ZERO_NUMBER = "0";
        /// <summary>
        /// Signature minimums are the text "10" and "100", not numbers, so a numeric check must
        /// parse them first.
        /// </summary>
        public const string MIN_SIGNATURE_10 = "10";
        public const string MIN_SIGNATURE_100 = "100";
        /// <summary>
        /// Amount limits are digit strings: MIN_AMOUNT_500K parses to 500000 and MAX_AMOUNT_450M to
        /// 450000000, which still fits an int. Comparing the raw strings instead would order
        /// "1000000" before "500000", so always parse before comparing.
        /// </summary>
        public const string MIN_AMOUNT_500K = "500000";
        public const string MIN_AMOUNT_1M = "1000000";
        public const string MAX_AMOUNT_450M = "450000000";
        /// <summary>
        /// Contact and naming values. APP_NAME_WITHOUT_WHITE_SPACE matches the folder name used in
        /// TEMP_PATH_APP, but the two are separate literals and must be changed together.
        /// </summary>
        public const string MAIL_SUPORT = "info@publisher.example";
        public const string PUBLISHER = "TelvaLio";
        public const string APP_NAME = "GoPaperless Agent";
        public const string APP_NAME_ABBREVIATED = "GPA";
        public const string APP_NAME_WITHOUT_WHITE_SPACE = "GoPaperlessAgent";
        public const string APP_VERSION_SUFFIX_BETA = "Beta";
        /// <summary>
        /// Fixed lookup name; changing it means anything stored under the old value is no longer
        /// found by it.
        /// </summary>
        public const string WIN_CREDENTIAL_TARGET_NAME_SESSION = "GoPaperless.Agent.Session";
        public const string WHITE_SPACE = " ";
        public const string NA = "N/A";
        public const string VND = "VND";
        public const string PERCENT = "%";
        /// <summary>
        /// Gender values are upper-case words. GENDER_UNKOWN's value is spelled "UNKNOWN" even
        /// though the member name is not, so string comparisons see the correct spelling.
        /// </summary>
        public const string GENDER_MALE = "MALE";
        public const string GENDER_FEMALE = "FEMALE";
        public const string GENDER_OTHER = "OTHER";
        public const string GENDER_UNKOWN = "UNKNOWN";
        public const string SYMBOL_ICON_QRCODE20 = "QRCode20";
        /// <summary>
        /// English window and dialog titles fixed at compile time as plain strings.
        /// </summary>
        public const string WINDOW_TITLE_LOGIN = "Login";
        public const string WINDOW_TITLE_CERTIFICATE = "Certificates";
        public const string WINDOW_TITLE_SETTINGS = "Settings";
        public const string WINDOW_TITLE_PLAN_BILLING = "Plans And Billing";
        public const string WINDOW_DIALOG_TITLE_ADD_CERTIFICATE = "Register Certificate";
        public const string WINDOW_DIALOG_TITLE_RENEW_CERTIFICATE = "Renew Certificate";
        public const string WINDOW_DIALOG_TITLE_UPDATE_CERTIFICATE = "Update Certificate";
        public const string WINDOW_DIALOG_TITLE_FILTER_HISTORY_SINGING = "Signing History Filter";
        public const string WINDOW_DIALOG_TITLE_FILTER_HISTORY_CERT = "Certificate History Filter";
        public const string WINDOW_DIALOG_TITLE_DETAIL_HISTORY_CERT_SIGNING = "Signing History";
        public const string WINDOW_DIALOG_TITLE_DETAIL_HISTORY_CERT = "Certificate History";
        public const string WINDOW_DIALOG_TITLE_LOGOUT = "Logout";
        public const string WINDOW_DIALOG_TITLE_SHARE_DATA = "Information Sharing";
        public const string WINDOW_DIALOG_TITLE_SWITCH_ROLE = "Switch Role";
        public const string WINDOW_DIALOG_TITLE_CREATE_COMPANY = "Create Company";
        public const string WINDOW_DIALOG_TITLE_EDIT_ENTERPRISE = "Edit Enterprise";
        public const string WINDOW_DIALOG_TITLE_EDIT_ENTERPRISE_MEMBER = "Edit Member";
        public const string WINDOW_DIALOG_TITLE_DELETE_ENTERPRISE_MEMBER = "Delete Member";
        public const string WINDOW_DIALOG_TITLE_SEND_ENTERPRISE_INVITATION = "Send Invitation";
        public const string WINDOW_DIALOG_TITLE_DELETE_ENTERPRISE_INVITATION = "Delete Invitation";
        public const string WINDOW_DIALOG_TITLE_FILTER_BILLING = "Billings Filter";
        public const string WINDOW_DIALOG_TITLE_EDIT_BILLING_INFORMATION = "Edit Billing Information";
        public const string WINDOW_DIALOG_TITLE_SIGN_UP = "Sign up";
        public const string WINDOW_DIALOG_TITLE_ENTERPRISE_INVITATION = "Enterprise Invitation";

        /// <summary>
        /// Industry-code prefixes kept as two-digit strings: one for education and three separate
        /// members for health (86, 87 and 88), so a health check has to test all three.
        /// </summary>
        public const string TAX_INFO_INDUSTRY_CODE_EDU_PREFIX = "85";
        public const string TAX_INFO_INDUSTRY_CODE_HEALTH_PREFIX_86 = "86";
        public const string TAX_INFO_INDUSTRY_CODE_HEALTH_PREFIX_87 = "87";
        public const string TAX_INFO_INDUSTRY_CODE_HEALTH_PREFIX_88 = "88";

        /// <summary>
        /// Keys for certificate fields. The short ones are X.500 attribute types as written in a
        /// distinguished name such as "CN=..., O=..., C=...", and the longer ones name whole
        /// certificate fields.
        /// </summary>
        public class Certificate
        {
            public const string KEY_C = "C";
            public const string KEY_CN = "CN";
            public const string KEY_O = "O";
            public const string KEY_UID = "UID";
            public const string KEY_ST = "ST";
            public const string KEY_SUBJECT = "Subject";
            public const string KEY_ISSUER = "Issuer";
            public const string KEY_SERIAL_NUMBER = "SerialNumber";
            public const string KEY_VERSION = "Version";
            public const string KEY_NOT_BEFORE = "NotBefore";
            public const string KEY_NOT_AFTER = "NotAfter";
            public const string KEY_THUMBPRINT = "Thumbprint";
            /// <summary>
            /// These two hold the signature and public key algorithm field names; the NOT in the
            /// member names does not appear in the values.
            /// </summary>
            public const string KEY_NOT_SIGN_ALG = "SignatureAlgorithm";
            public const string KEY_NOT_PUBKEY_ALG = "PublicKeyAlgorithm";
            public const string KEY_SUBJECT_NAME = "SubjectName";
            public const string KEY_ISSUER_NAME = "IssuerName";
        }

        /// <summary>
        /// Asset locations as WPF pack URIs, where "application:,,," refers to resources compiled
        /// into the application's own assembly and the path after it is the resource folder.
        /// </summary>
        public class Assets
        {
            /// <summary>
            /// Despite the names, these hold file extensions with a leading dot, the same strings
            /// as FILE_SUBFIX_PNG and FILE_SUBFIX_JPG, not MIME types.
            /// </summary>
            public const string PNG_MIME = ".png";
            public const string JPG_MIME = ".jpg";
            public const string ICO_MIME = ".ico";

            /// <summary>
            /// Each deeper path repeats its parent as a literal instead of building on it, so
            /// moving a folder means editing every string that contains it.
            /// </summary>
            public const string BASE_PATH = "pack://application:,,,/Assets";
            public const string ICON_PATH = "pack://application:,,,/Assets/Icons";
            public const string IMG_DEV_PATH = "pack://application:,,,/Assets/ImagesDev";
            public const string IMG_CA_PATH = "pack://application:,,,/Assets/ImagesDev/CA";

            public const string ICO_GOPAPERLESS_PATH = "pack://application:,,,/Assets/Icons/GopaperlessAgent.ico";
            /// <summary>
            /// Maps an issuer key to its logo image path and is built once, when Assets is first
            /// touched. The default string comparer is case-sensitive, so keys must match exactly.
            /// The indexer throws KeyNotFoundException for an unknown key, while TryGetValue
            /// returns false. Several keys share one image file. A duplicate key in this
            /// initializer would throw during type initialization and make all of Assets unusable.
            /// </summary>
            public static readonly Dictionary<string, string> CAImages = new()
            {
                { "FPT", $"{IMG_CA_PATH}/FPT-CA.png" },
                { "NACENCOMM", $"{IMG_CA_PATH}/NACENCOMM-CA.png" },
                { "BKAV",       $"{IMG_CA_PATH}/BKAV-CA.png" },
                { "CA2",        $"{IMG_CA_PATH}/NACENCOMM-CA.png" },
                { "CMC",        $"{IMG_CA_PATH}/CMC-CA.png" },
                { "EASY",       $"{IMG_CA_PATH}/EASY-CA.png" },
                { "SDS",        $"{IMG_CA_PATH}/EASY-CA.png" },
                { "ECA",        $"{IMG_CA_PATH}/ECA.png" },
                { "EFY",        $"{IMG_CA_PATH}/EFY-CA.png" },
                { "FAST", $"{IMG_CA_PATH}/FAST-CA.png" },
                { "HILO", $"{IMG_CA_PATH}/HILO-CA.png" },
                { "ICA", $"{IMG_CA_PATH}/I-CA.png" },
                { "LAO", $"{IMG_CA_PATH}/LAO-CA.png" },
                { "MAT-BAO", $"{IMG_CA_PATH}/MAT-BAO-CA.png" },
                { "MISA", $"{IMG_CA_PATH}/MISA-CA.png" },
                { "MOBIFONE", $"{IMG_CA_PATH}/MOBIFONE-CA.png" },
                { "NC",         $"{IMG_CA_PATH}/NC-CA.png" },
                { "NEWTEL",     $"{IMG_CA_PATH}/NEWTEL-CA.png" },
                { "SAFEA",      $"{IMG_CA_PATH}/SAFE-CA.png" },
                { "SMART-SIGN", $"{IMG_CA_PATH}/SMART-SIGN-CA.png" },
                { "TRUST",      $"{IMG_CA_PATH}/TRUST-CA.png" },
                { "VG",         $"{IMG_CA_PATH}/VG-CA.png" },
                { "VIETTEL", $"{IMG_CA_PATH}/VIETTEL-CA.png" },
                { "VT",         $"{IMG_CA_PATH}/VIETTEL-CA.png" },
                { "VNPAY",      $"{IMG_CA_PATH}/VNPAY-CA.png" },
                { "VNPT", $"{IMG_CA_PATH}/VNPT-CA.png" },
                { "WIN", $"{IMG_CA_PATH}/WIN-CA.png" },
            };
        }

        /// <summary>
        /// Numeric bank ids 1 through 28 with no gaps, in the same member names and order as
        /// BankCode. The two classes are paired only by matching member names, so adding a bank
        /// means adding it to both under the same name.
        /// </summary>
        public class BankId
        {
            public const int ACB = 1;
            public const int MB = 2;
            public const int ABB = 3;
            public const int AGRI = 4;
            public const int BIDV = 5;
            public const int HD = 6;
            public const int HONGLEONG = 7;
            public const int HSBC = 8;
            public const int KIENLONG = 9;
            public const int LINEVIETPOST = 10;
            public const int MSB = 11;
            public const int OCB = 12;
            public const int PV = 13;
            public const int SACOM = 14;
            public const int SBV = 15;
            public const int SCB = 16;
            public const int SEAB = 17;
            public const int SHB = 18;
            public const int SHINHAN = 19;
            public const int STADARDCHARTERED = 20;
            public const int TCB = 21;
            public const int TPB = 22;
            public const int UOB = 23;
            public const int VCB = 24;
            public const int VIB = 25;
            public const int VIETCAPTIAL = 26;
            public const int VIETIN = 27;
            public const int VB = 28;
        }
        /// <summary>
        /// Cache key strings grouped by screen. Each value must stay unique across the group,
        /// because two keys with the same value would address the same entry.
        /// </summary>
        public class Cache
        {
            /// <summary>
            /// Invitation Manager View Model
            /// </summary>
            public const string KEY_VM_INVITATION_MANAGER = "InvitationManager";
            /// <summary>
            /// Member Manager View Model
            /// </summary>
            public const string KEY_VM_MEMBER_MANAGER = "MemberManager";
            /// <summary>
            /// Main Login View Model
            /// </summary>
            public const string KEY_VM_MAIN_LOGIN = "MainLogin";
            /// <summary>
            /// Main Login Class
            /// </summary>
            public const string KEY_VM_MAIN_LOGIN_CLASS = "MainLoginClass";
            /// <summary>
            /// Payment Plan View Model
            /// </summary>
            public const string KEY_VM_PAYMENT_PLAN = "PaymentPlan";
            /// <summary>
            /// History Invoices View Model
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES = "HistoryInvoices";

            /// <summary>
            /// History Consume View Model
            /// </summary>
            public const string KEY_VM_HISTORY_CONSUME = "HistoryConsume";
            /// <summary>
            /// History Invoices Model Filter
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES_FILTER = "HistoryInvoicesFilter";
            /// <summary>
            /// Start Date Filter
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES_FILTER_START_DATE = "HistoryInvoicesFilterStartDate";
            /// <summary>
            /// End Date Filter
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES_FILTER_END_DATE = "HistoryInvoicesFilterEndDate";
            /// <summary>
            /// Status Filter
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES_FILTER_STATUS = "HistoryInvoicesFilterStatus";
            /// <summary>
            /// Bank Filter
            /// </summary>
            public const string KEY_VM_HISTORY_INVOICES_FILTER_BANK = "HistoryInvoicesFilterBank";

            #region major value

            /// <summary>
            /// Rows per page
            /// </summary>
            public const string KEY_HIS_CERT_ROW_PER_PAGE = "HistoryCertRowPerPage";
            /// <summary>
            /// Rows per page
            /// </summary>
            public const string KEY_HIS_SIGNING_ROW_PER_PAGE = "HistorySigningRowPerPage";
            /// <summary>
            /// Filter action
            /// </summary>
            public const string KEY_HIS_FILETER_ACTION = "HistoryFilterAction";

            /// <summary>
            /// Start Date Filter
            /// </summary>
            public const string KEY_HIS_SIGNING_FILTER_START_DATE = "HistorySigningFilterStartDate";
            /// <summary>
            /// End Date Filter
            /// </summary>
            public const string KEY_HIS_SIGNING_FILTER_END_DATE = "HistorySigningFilterEndDate";

            /// <summary>
            /// Start Date Filter
            /// </summary>
            public const string KEY_HIS_CERT_START_DATE = "HistoryCertFilterStartDate";
            /// <summary>
            /// End Date Filter
            /// </summary>
            public const string KEY_HIS_CERT_END_DATE = "HistoryCertFilterEndDate";
            /// <summary>
            /// Issuer by filter
            /// </summary>
            public const string KEY_HIS_CERT_FILTER_ISSUE_BY = "HistoryCertFilterIssuerBy";
            /// <summary>
            /// HUD
            /// </summary>
            public const string KEY_HIS_CERT_FILTER_ISSUE_HUD = "HistoryCertFilterIssueHUD";
            /// <summary>
            /// Signing Status
            /// </summary>
            public const string KEY_HIS_CERT_FILTER_SIGNING_STATUS = "HistoryCertFilterSigningStatus";
            /// <summary>
            /// Valid or Revoke
            /// </summary>
            public const string KEY_HIS_CERT_FILTER_STATUS = "HistoryCertFilterStatus";
            /// <summary>
            /// App Signing
            /// </summary>
            public const string KEY_HIS_CERT_FILTER_SIGNING_APP = "HistoryCertFilterSigningApp";

            /// <summary>
            /// list item group of TrustebBilling
            /// </summary>
            public const string KEY_TRUSTEB_BILLINGS_ITEM_GROUPS = "TrustebBillingItemGroups";
            /// <summary>
            /// TrustebBilling's create bill request
            /// </summary>
            public const string KEY_TRUSTEB_BILLINGS_CREATE_BILL_REQ = "TrustebBillingCreateBillReq";
            /// <summary>
            /// TrustebBilling's create bill response
            /// </summary>
            public const string KEY_TRUSTEB_BILLINGS_CREATE_BILL_RESP = "TrustebBillingCreateBillResp";

            /// <summary>
            /// Rows per page
            /// </summary>
            public const string KEY_TRUSTEB_BILLINGS_INVOICES_ROW_PER_PAGE = "TrustedBillingInvoicesRowPerPage";
            /// <summary>
            /// Selected invoice
            /// </summary>
            public const string KEY_TRUSTEB_BILLINGS_INVOICES_SELECTED = "TrustedBillingInvoicesSelectedInvoice";

            /// <summary>
            /// Invitation Manager Rows per page
            /// </summary>
            public const string KEY_INVITATION_MANAGER_ROW_PER_PAGE = "InvitationManagerRowPerPage";
            /// <summary>
            /// Invitation Manager selected invitation
            /// </summary>
            public const string KEY_INVITATION_MANAGER_SELECTED_INVITATION = "InvitationManagerSelectedInvite";

            /// <summary>
            /// Member Manager Rows per page
            /// </summary>
            public const string KEY_MEMBER_MANAGER_ROW_PER_PAGE = "MemberManagerRowPerPage";

            /// <summary>
            /// Member Manager Rows selected member
            /// </summary>
            public const string KEY_MEMBER_MANAGER_SELECTED_MEMBER = "MemberManagerSelectedMember";

            /// <summary>
            /// History Conusme Rows per page
            /// </summary>
            public const string KEY_HIS_CONSUME_ROW_PER_PAGE = "HistoryConsumeRowPerPage";

            /// <summary>
            /// Start Date Filter
            /// </summary>
            public const string KEY_HIS_CONSUME_FILTER_START_DATE = "HistoryConsumeFilterStartDate";

            /// <summary>
            /// End Date Filter
            /// </summary>
            public const string KEY_HIS_CONSUME_FILTER_END_DATE = "HistoryConsumeFilterEndDate";

            #endregion major value
        }
        /// <summary>
        /// Bank code strings paired by member name with BankId. Values often differ from the member
        /// name, and some contain spaces, so they must be matched exactly as written rather than
        /// derived from the names.
        /// </summary>
        public class BankCode
        {
            public const string ACB          = "ACB";
            public const string MB           = "MBB";
            public const string ABB          = "ABB";
            public const string AGRI = "VBA";
            public const string BIDV         = "BIDV";
            public const string HD           = "HDB";
            public const string HONGLEONG    = "Hong Leong";
            public const string HSBC         = "HSBC";
            public const string KIENLONG     = "Kienlongbank";
            public const string LINEVIETPOST = "LPB";
            public const string MSB          = "MSB";
            public const string OCB          = "OCB";
            public const string PV           = "PVcomBank";
            public const string SACOM        = "STB";
            public const string SBV          = "SBV";
            public const string SCB          = "SCB";
            public const string SEAB         = "SEAB";
            public const string SHB          = "SHB";
            public const string SHINHAN      = "ShinhanBank";
            public const string STADARDCHARTERED = "Standard Chartered";
            public const string TCB          = "TCB";
            public const string TPB          = "TPBank";
            public const string UOB          = "UOB";
            public const string VCB          = "VCB";
            public const string VIB          = "VIB";
            public const string VIETCAPTIAL  = "BAOVIET Bank";
            public const string VIETIN       = "CTG";
            public const string VB           = "VPB";
        }
    }
}
