/*
 * Groups the user-interface enumerations for this program under one outer class, covering
 * certificate and dialog actions, guard states, icons, views, colours, history statuses and the
 * Trusted SIC signing steps. Nothing here runs; each enum only names a fixed set of values. Many
 * members carry a DescriptionAttribute holding a literal string, such as an icon name, a colour
 * code or a label, or a GPALangDescriptionAttributeHelper holding a key, which reflection can read
 * back, so that string may differ from the member name. Unless numbered explicitly, members take
 * values from 0 in declaration order, so the first member is each enum's default and inserting a
 * member shifts every one after it.
 */
using System.ComponentModel;
using ValleVia.Helpers;

namespace ValleVia.Enums
{
    /// <summary>
    /// Holds nothing but nested enum types, so callers name them as GPAGUIEnum.CertificateAction
    /// and so on; the System.ComponentModel import supplies DescriptionAttribute.
    /// </summary>
    public class GPAGUIEnum
    {
        public enum CertificateAction
        {
            /// <summary>
            /// ADD is value 0 and NONE is last at 3, so an unassigned CertificateAction field holds
            /// ADD, not NONE.
            /// </summary>
            [GPALangDescriptionAttributeHelper("Add")]
            ADD,
            /// <summary>
            /// Rogram khi certificate có trạng thái expired
            /// VNeID: Gửi lại
            /// TrustedSIC: Gia hạn
            /// </summary>
            [GPALangDescriptionAttributeHelper("Renew")]
            RENEW,
            /// <summary>
            /// Rogram khi certificate có trạng thái success
            /// Personal: Đăng ký
            /// Enterprise: Thêm
            /// </summary>
            [GPALangDescriptionAttributeHelper("Update")]
            UPDATE,
            /// <summary>
            /// NONE has no attribute, so looking up its attached string finds nothing, unlike the
            /// three members above it.
            /// </summary>
            NONE,
        }

        public enum DialogResultType
        {
            [DescriptionAttribute("None")]
            NONE,
            [DescriptionAttribute("Cancel")]
            CANCEL,
            [DescriptionAttribute("Confirm")]
            CONFIRM,
            [DescriptionAttribute("Timeout")]
            TIMEOUT,
            [DescriptionAttribute("Dowloading")]
            DOWNLOADING,
            [DescriptionAttribute("Updating")]
            UPDATING,
        }

        /// <summary>
        /// Plain members with no attributes, so only the member name and its number identify an
        /// action; NONE at 0 is the default.
        /// </summary>
        public enum DialogAction
        {
            NONE,
            CREATE_COMPANY,
            SWAP_ROLE,
            HISTORY_SIGNING_FILTER,
            HISTORY_SIGNING_DETAIL,
            HISTORY_CERT_FILTER,
            HISTORY_CERT_DETAIL,
            INFO_SHARING,
            EDIT_INFO_ENTERPRISE,
            EDIT_MEMBER,
            DELETE_MEMBER,
            SEND_INVITATION,
            DELETE_INVITATION,
            RIGISTER_CERTIFICATE,
            RIGISTER_CERTIFICATE_PAYMENT,
            RIGISTER_CERTIFICATE_AUTH,
            EIDT_BILLING_INFORMATION,
            HISTORY_INVOICES_FILTER,
            HISTORY_INVOICES_DETAIL,
            ENTERPRISE_INVITATION,
            ADD_EXTRA_SIGNATURES,

            /// <summary>
            /// Blank lines do not affect numbering: ADD_MONEY_WALLET is 21, straight after
            /// ADD_EXTRA_SIGNATURES at 20.
            /// </summary>
            ADD_MONEY_WALLET,
            CANCEL_PAYMENT_BUY_PLAN,
            CANCEL_PAYMENT_QR_INVALID,

            /// <summary>
            /// The six Trusted SIC confirmation actions run from 24 to 29 in the order listed; only
            /// a blank line sets them apart from the payment group.
            /// </summary>
            CONFIRM_CLOSE_SIGN_TRUSTED_SIC,
            CONFIRM_CANCEL_SIGN_TRUSTED_SIC_APP_ACTION,
            BLOCK_APP_ACTION_WHILE_SIGNING_TRUSTED_SIC,
            CONFIRM_CANCEL_SIGN_TRUSTED_SIC_LOGOUT,
            CONFIRM_CANCEL_SIGN_TRUSTED_SIC_QUIT,
            CANCEL_TRUSTED_SIC_AND_HIDE_TO_TRAY,
        }

        /// <summary>
        /// There is no NONE member, so INFO at 0 is what an unset message box type reads as.
        /// </summary>
        public enum MessageBoxType
        {
            INFO,
            SUCCESS,
            WARN,
            ERROR,
        }

        /// <summary>
        /// DEFAULT at 0 is the default; each description repeats the member name in title case.
        /// </summary>
        public enum Appearance
        {
            [DescriptionAttribute("Default")]
            DEFAULT,
            [DescriptionAttribute("Transparent")]
            TRANSPARENT,
            [DescriptionAttribute("Info")]
            INFO,
            [DescriptionAttribute("Secondary")]
            SECONDARY,
            [DescriptionAttribute("Warn")]
            WARN,
            [DescriptionAttribute("Error")]
            ERROR,
            [DescriptionAttribute("Success")]
            SUCCESS
        }

        /// <summary>
        /// UNKNOWN at 0 covers an action never assigned; the other members are plain names with no
        /// attached strings.
        /// </summary>
        public enum ApplicationAction
        {
            UNKNOWN,
            NAVIGATE,
            SETTINGS,
            LOGOUT,
            EXIT_APPLICATION,
            SWITCH_ACCOUNT,
            BACK,
            HIDE_TO_TRAY,
            CHECK_FOR_UPDATE,
        }

        /// <summary>
        /// The two Trusted SIC values differ only in the CANCELABLE or NON_CANCELABLE part of the
        /// name; NONE at 0 is the default state.
        /// </summary>
        public enum ApplicationGuardState
        {
            NONE,
            TRUSTED_SIC_CANCELABLE,
            TRUSTED_SIC_NON_CANCELABLE,
        }

        /// <summary>
        /// BLOCKED is value 0, so an ApplicationGuardResult left unassigned reads as BLOCKED;
        /// ALLOWED_AFTER_CANCEL_TRUSTED_SIC is its own value, not a flag combined with ALLOWED.
        /// </summary>
        public enum ApplicationGuardResult
        {
            BLOCKED,
            ALLOWED,
            ALLOWED_AFTER_CANCEL_TRUSTED_SIC,
        }

        /// <summary>
        /// Each description is an icon name whose case and spelling need not match the member:
        /// THREE_DOTS maps to "3dots", CLOSE to "X", INFO_1 to "info-1", so anything resolving
        /// icons by these strings depends on the attribute text exactly as written.
        /// </summary>
        public enum SvgIconName
        {
            [DescriptionAttribute("3dots")]
            THREE_DOTS,
            [DescriptionAttribute("Add")]
            ADD,
            [DescriptionAttribute("arrow_left")]
            ARROW_LEFT,
            [DescriptionAttribute("Back")]
            BACK,
            [DescriptionAttribute("Billing")]
            BILLING,
            [DescriptionAttribute("certificate")]
            CERTIFICATE,
            [DescriptionAttribute("check")]
            CHECK, // Dùng để check button active
            [DescriptionAttribute("copy")]
            COPY,
            [DescriptionAttribute("down")]
            DOWN,
            [DescriptionAttribute("download")]
            DOWNLOAD,
            [DescriptionAttribute("Edit")]
            EDIT,
            [DescriptionAttribute("error")]
            ERROR, // X tròn lỗi
            [DescriptionAttribute("filter")]
            FILTER,
            [DescriptionAttribute("Google")]
            GOOGLE,
            [DescriptionAttribute("History")]
            HISTORY,
            [DescriptionAttribute("info-1")]
            INFO_1, // Info tròn viền xám
            [DescriptionAttribute("info")]
            INFO, // Info tròn opacity
            [DescriptionAttribute("language")]
            LANGUAGE,
            [DescriptionAttribute("List")]
            LIST,
            [DescriptionAttribute("loading")]
            LOADING,
            [DescriptionAttribute("LogoGopaperless")]
            LOGO_GOPAPERLESS,
            [DescriptionAttribute("Logout")]
            LOGOUT,
            [DescriptionAttribute("logo_MID")]
            LOGO_MID,
            [DescriptionAttribute("minus")]
            MINUS,
            [DescriptionAttribute("move")]
            MOVE,
            [DescriptionAttribute("printer")]
            PRINTER,
            [DescriptionAttribute("receipt")]
            RECEIPT,
            [DescriptionAttribute("Refresh")]
            REFESH,
            [DescriptionAttribute("restore")]
            RESTORE,
            [DescriptionAttribute("save")]
            SAVE,
            [DescriptionAttribute("search")]
            SEARCH,
            [DescriptionAttribute("Settings")]
            SETTINGS,
            [DescriptionAttribute("square")]
            SQUARE,
            [DescriptionAttribute("Success")]
            SUCCESS,
            [DescriptionAttribute("timer")]
            TIMER,
            [DescriptionAttribute("VNeID")]
            VNeID,
            [DescriptionAttribute("Warning")]
            WARNING,
            [DescriptionAttribute("X")]
            CLOSE,
            /// <summary>
            /// From the ACB entry on, each bank has a short and a Full logo declared back to back,
            /// so the Full value is one more than the short one, e.g. ACB_LOGO is 39 and
            /// ACB_LOGO_FULL is 40.
            /// </summary>
            [DescriptionAttribute("Napas247")]
            NAPAS247,
            [DescriptionAttribute("ACBLogo")]
            ACB_LOGO,
            [DescriptionAttribute("ACBLogoFull")]
            ACB_LOGO_FULL,
            [DescriptionAttribute("MBLogo")]
            MB_LOGO,
            [DescriptionAttribute("MBLogoFull")]
            MB_LOGO_FULL,
            [DescriptionAttribute("ABBLogo")]
            ABB_LOGO,
            [DescriptionAttribute("ABBLogoFull")]
            ABB_LOGO_FULL,
            [DescriptionAttribute("AgribankLogo")]
            AGRIBANK_LOGO,
            [DescriptionAttribute("AgribankLogoFull")]
            AGRIBANK_LOGO_FULL,
            [DescriptionAttribute("BIDVLogo")]
            BIDV_LOGO,
            [DescriptionAttribute("BIDVLogoFull")]
            BIDV_LOGO_FULL,
            [DescriptionAttribute("HDBankLogo")]
            HDBANK_LOGO,
            [DescriptionAttribute("HDBankLogoFull")]
            HDBANK_LOGO_FULL,
            [DescriptionAttribute("HongLeongBankLogo")]
            HONGLEONGBANK_LOGO,
            [DescriptionAttribute("HongLeongBankLogoFull")]
            HONGLEONGBANK_LOGO_FULL,
            [DescriptionAttribute("HSBCLogo")]
            HSBC_LOGO,
            [DescriptionAttribute("HSBCLogoFull")]
            HSBC_LOGO_FULL,
            [DescriptionAttribute("KienlongBankLogo")]
            KIENLONGBANK_LOGO,
            [DescriptionAttribute("KienlongBankLogoFull")]
            KIENLONGBANK_LOGO_FULL,
            [DescriptionAttribute("LienVietPostBankLogo")]
            LIENVIETPOSTBANK_LOGO,
            [DescriptionAttribute("LienVietPostBankLogoFull")]
            LIENVIETPOSTBANK_LOGO_FULL,
            [DescriptionAttribute("MSBLogo")]
            MSB_LOGO,
            [DescriptionAttribute("MSBLogoFull")]
            MSB_LOGO_FULL,
            [DescriptionAttribute("OCBLogo")]
            OCB_LOGO,
            [DescriptionAttribute("OCBLogoFull")]
            OCB_LOGO_FULL,
            [DescriptionAttribute("PublicBankLogo")]
            PUBLICBANK_LOGO,
            [DescriptionAttribute("PublicBankLogoFull")]
            PUBLICBANK_LOGO_FULL,
            [DescriptionAttribute("SacomBankLogo")]
            SACOMBANK_LOGO,
            [DescriptionAttribute("SacomBankLogoFull")]
            SACOMBANK_LOGO_FULL,
            [DescriptionAttribute("SBVLogo")]
            SBV_LOGO,
            [DescriptionAttribute("SBVLogoFull")]
            SBV_LOGO_FULL,
            [DescriptionAttribute("SCBLogo")]
            SCB_LOGO,
            [DescriptionAttribute("SCBLogoFull")]
            SCB_LOGO_FULL,
            [DescriptionAttribute("SeABankLogo")]
            SEABANK_LOGO,
            [DescriptionAttribute("SeABankLogoFull")]
            SEABANK_LOGO_FULL,
            [DescriptionAttribute("SHBLogo")]
            SHB_LOGO,
            [DescriptionAttribute("SHBLogoFull")]
            SHB_LOGO_FULL,
            [DescriptionAttribute("ShinhanBankLogo")]
            SHINHANBANK_LOGO,
            [DescriptionAttribute("ShinhanBankLogoFull")]
            SHINHANBANK_LOGO_FULL,
            [DescriptionAttribute("StandardCharteredBankLogo")]
            STANDARDCHARTEREDBANK_LOGO,
            [DescriptionAttribute("StandardCharteredBankLogoFull")]
            STANDARDCHARTEREDBANK_LOGO_FULL,
            [DescriptionAttribute("TCBLogo")]
            TCB_LOGO,
            [DescriptionAttribute("TCBLogoFull")]
            TCB_LOGO_FULL,
            [DescriptionAttribute("TPBankLogo")]
            TPB_LOGO,
            [DescriptionAttribute("TPBankLogoFull")]
            TPB_LOGO_FULL,
            [DescriptionAttribute("UOBLogo")]
            UOB_LOGO,
            [DescriptionAttribute("UOBLogoFull")]
            UOB_LOGO_FULL,
            [DescriptionAttribute("VCBLogo")]
            VCB_LOGO,
            [DescriptionAttribute("VCBLogoFull")]
            VCB_LOGO_FULL,
            [DescriptionAttribute("VIBLogo")]
            VIB_LOGO,
            [DescriptionAttribute("VIBLogoFull")]
            VIB_LOGO_FULL,
            [DescriptionAttribute("VietCapitalBankLogo")]
            VIETCAPITALBANK_LOGO,
            [DescriptionAttribute("VietCapitalBankLogoFull")]
            VIETCAPITALBANK_LOGO_FULL,
            [DescriptionAttribute("VietinbankLogo")]
            VIETINBANK_LOGO,
            [DescriptionAttribute("VietinbankLogoFull")]
            VIETINBANK_LOGO_FULL,
            [DescriptionAttribute("VPBankLogo")]
            VPBANK_LOGO,
            [DescriptionAttribute("VPBankLogoFull")]
            VPBANK_LOGO_FULL,
            [DescriptionAttribute("WindowHello")]
            WINDOW_HELLO,
            [DescriptionAttribute("WindowHelloPIN")]
            WINDOW_HELLO_PIN,
            [DescriptionAttribute("WindowHelloFingerprint")]
            WINDOW_HELLO_FINGERPRINT,
            [DescriptionAttribute("NextArrow")]
            NEXT_ARROW,
            [DescriptionAttribute("SwitchRole")]
            SWITCH_ROLE,
            [DescriptionAttribute("ECA")]
            ECA,
            /// <summary>
            /// CURENCY is the last icon; an icon appended after it keeps every existing value,
            /// while one inserted earlier renumbers all that follow.
            /// </summary>
            [DescriptionAttribute("curency")]
            CURENCY,
        }

        /// <summary>
        /// Four views with title-case descriptions; LOGIN at 0 is the default.
        /// </summary>
        public enum ViewName
        {
            [DescriptionAttribute("Login")]
            LOGIN,
            [DescriptionAttribute("Certificate")]
            CERTIFICATE,
            [DescriptionAttribute("Settings")]
            SETTINGS,
            [DescriptionAttribute("Billings")]
            BILLINGS
        }

        /// <summary>
        /// NONE at 0 is the default navigation action; each description is a title-case label
        /// rather than the upper-case member name.
        /// </summary>
        public enum NavigationViewAction
        {
            [DescriptionAttribute("None")]
            NONE,
            [DescriptionAttribute("Certificate")]
            CERTIFICATE,
            [DescriptionAttribute("History")]
            HISTORY,
            [DescriptionAttribute("Settings")]
            SETTINGS,
            [DescriptionAttribute("Logout")]
            LOGOUT,
            [DescriptionAttribute("Account")]
            ACCOUNT,
            [DescriptionAttribute("App")]
            APP,
            [DescriptionAttribute("About")]
            ABOUT,
            [DescriptionAttribute("Getway")]
            GETWAY,
            /// <summary>
            /// NOTIFY carries the same string as GETWAY, so the description alone cannot tell the
            /// two apart; their values, 8 and 9, still differ.
            /// </summary>
            [DescriptionAttribute("Getway")]
            NOTIFY,
            [DescriptionAttribute("TrustedSIC")]
            TRUSTED_SIC,
        }

        /// <summary>
        /// Only two request kinds; UNKNOWN is 0 and CREATE is 1, both with keys for
        /// GPALangDescriptionAttributeHelper.
        /// </summary>
        public enum RequestType
        {
            /// <summary>
            /// Mặc định trạng thái khi request chưa gửi đi
            /// </summary>
            [GPALangDescriptionAttributeHelper("Unknown")]
            UNKNOWN,

            /// <summary>
            /// Create request
            /// </summary>
            [GPALangDescriptionAttributeHelper("Create")]
            CREATE,
        }

        /// <summary>
        /// DARK is 0, so an unset theme reads as DARK; SYSTEM is a third choice next to the two
        /// fixed ones.
        /// </summary>
        public enum ThemeKind
        {
            DARK,
            LIGHT,
            SYSTEM,
        }

        /// <summary>
        /// Descriptions are literal "#RRGGBB" strings with six hex digits and no alpha channel;
        /// code refers to the member name, and the string carries the colour.
        /// </summary>
        public enum HexColorCode
        {
            /// <summary>
            /// The name repeats the colour code itself, so changing the string would leave the name
            /// out of step with it.
            /// </summary>
            [DescriptionAttribute("#D92D20")]
            RED_D92D20,

            /// <summary>
            /// Blue steps 50 to 900 go from lightest to darkest: BLUE50 is #EBF4FF and BLUE900 is
            /// #173C69.
            /// </summary>
            [DescriptionAttribute("#EBF4FF")]
            BLUE50,
            [DescriptionAttribute("#C1DCFD")]
            BLUE100,
            [DescriptionAttribute("#A3CBFD")]
            BLUE200,
            [DescriptionAttribute("#78B3FC")]
            BLUE300,
            [DescriptionAttribute("#5EA5FB")]
            BLUE400,
            [DescriptionAttribute("#368EFA")]
            BLUE500,
            [DescriptionAttribute("#3181E4")]
            BLUE600,
            [DescriptionAttribute("#2665B2")]
            BLUE700,
            [DescriptionAttribute("#1E4E8A")]
            BLUE800,
            [DescriptionAttribute("#173C69")]
            BLUE900,

            /// <summary>
            /// The grey scale keeps the same order, from #E9EAEA at GREY50 down to #101114 at
            /// GREY900; GREY500 and GREY600 are only slightly apart.
            /// </summary>
            [DescriptionAttribute("#E9EAEA")]
            GREY50,
            [DescriptionAttribute("#BCBCBF")]
            GREY100,
            [DescriptionAttribute("#9B9CA0")]
            GREY200,
            [DescriptionAttribute("#6E6F74")]
            GREY300,
            [DescriptionAttribute("#464852")]
            GREY400,
            [DescriptionAttribute("#262830")]
            GREY500,
            [DescriptionAttribute("#23242C")]
            GREY600,
            [DescriptionAttribute("#1B1C22")]
            GREY700,
            [DescriptionAttribute("#15161A")]
            GREY800,
            [DescriptionAttribute("#101114")]
            GREY900,

            /// <summary>
            /// Three colours named for high, normal and low remaining levels; they are fixed
            /// strings, not taken from the blue or grey scales.
            /// </summary>
            [DescriptionAttribute("#6CCB5F")]
            REMAINING_HIGH,
            [DescriptionAttribute("#FCE100")]
            REMAINING_NORMAL,
            [DescriptionAttribute("#FF99A4")]
            REMAINING_LOW,
        }

        /// <summary>
        /// UNKNOWN is 0 and ALL comes last at 10, so adding a status before ALL changes its number.
        /// </summary>
        public enum HistoryCertStatusDisplay
        {
            [GPALangDescriptionAttributeHelper("Unknown")]
            UNKNOWN,
            [GPALangDescriptionAttributeHelper("Success")]
            SUCCESS,
            [GPALangDescriptionAttributeHelper("Failed")]
            FAILED,
            [GPALangDescriptionAttributeHelper("Expired")]
            EXPIRED,
            [GPALangDescriptionAttributeHelper("Rejected")]
            REJECTED,
            /// <summary>
            /// Keys differ from member names here: WAITING_FOR_APPROVAL_IN_VNEID uses
            /// "AwaitingApproval" and GENERATE_SESSION_SUCCESS below uses "CreateSession".
            /// </summary>
            [GPALangDescriptionAttributeHelper("AwaitingApproval")]
            WAITING_FOR_APPROVAL_IN_VNEID,
            [GPALangDescriptionAttributeHelper("CreateSession")]
            GENERATE_SESSION_SUCCESS,
            [GPALangDescriptionAttributeHelper("EmailVerify")]
            WAITING_EMAIL_VERIFY,
            [GPALangDescriptionAttributeHelper("MobileVerify")]
            WAITING_MOBILE_VERIFY,
            [GPALangDescriptionAttributeHelper("NotVerified")]
            NOT_VERIFIED,
            [GPALangDescriptionAttributeHelper("All")]
            ALL,
        }

        /// <summary>
        /// The first five members match HistoryCertStatusDisplay in name, key and value, 0 to 4; at
        /// 5 they part, CANCELED here against WAITING_FOR_APPROVAL_IN_VNEID there, so casting
        /// between the two enums keeps the meaning only up to 4.
        /// </summary>
        public enum HistorySigningStatusDisplay
        {
            [GPALangDescriptionAttributeHelper("Unknown")]
            UNKNOWN,
            [GPALangDescriptionAttributeHelper("Success")]
            SUCCESS,
            [GPALangDescriptionAttributeHelper("Failed")]
            FAILED,
            [GPALangDescriptionAttributeHelper("Expired")]
            EXPIRED,
            [GPALangDescriptionAttributeHelper("Rejected")]
            REJECTED,
            [GPALangDescriptionAttributeHelper("Cancelled")]
            CANCELED,
            [GPALangDescriptionAttributeHelper("All")]
            ALL,
        }

        /// <summary>
        /// NORMAL is 0 and the default; with no attributes, the names are the only text.
        /// </summary>
        public enum BalanceType
        {
            NORMAL,
            LOW,
            ZERO
        }

        /// <summary>
        /// LEFT at 0 is the default alignment.
        /// </summary>
        public enum HorizontalAlignMode
        {
            LEFT,
            RIGHT,
            CENTER,
            STRETCH,
        }

        /// <summary>
        /// UNKNOWN is declared last at 2, so the default value of this type is SIGNING, not
        /// UNKNOWN.
        /// </summary>
        public enum CertificateHistoryType
        {
            /// <summary>
            /// Loại lịch sử ký
            /// </summary>
            [DescriptionAttribute("Signing")]
            SIGNING,

            /// <summary>
            /// Loại lịch sử certificate
            /// </summary>
            [DescriptionAttribute("Certificate")]
            CERTIFICATE,

            /// <summary>
            /// Không phải loại lịch sử nào
            /// </summary>
            [DescriptionAttribute("Unknown")]
            UNKNOWN
        }

        /// <summary>
        /// Descriptions are the single characters "+" and "-" rather than words; ADDITION is 0 and
        /// the default.
        /// </summary>
        public enum HistoryConsumeAction
        {
            /// <summary>
            /// Lịch sử mua thêm
            /// </summary>
            [DescriptionAttribute("+")]
            ADDITION,

            /// <summary>
            /// Lịch sử trừ tiền
            /// </summary>
            [DescriptionAttribute("-")]
            SUBTRACTION,
        }

        /// <summary>
        /// Five states numbered 0 to 4 in declaration order; nothing in the enum itself limits
        /// which state may follow which.
        /// </summary>
        public enum TrustedSICCurrentState
        {
            WEBVIEW_MANAGEMENT,
            WEBVIEW_AUTHORIZE,
            SIGNING_INFO,
            SIGNING_WAITING,
            SIGNING_RESULT,
        }

        /// <summary>
        /// COMLETED at 0 takes the key "Completed"; there is no neutral member, so an unset status
        /// reads as completed.
        /// </summary>
        public enum TrustedSICSignStatus
        {
            [GPALangDescriptionAttributeHelper("Completed")]
            COMLETED,
            [GPALangDescriptionAttributeHelper("Failed")]
            FAILED
        }

        /// <summary>
        /// USER_CANCEL at 0 is the default reason; TIMEOUT, QUIT and LOGOUT follow at 1 to 3.
        /// </summary>
        public enum TrustedSICCancelReason
        {
            USER_CANCEL,
            TIMEOUT,
            QUIT,
            LOGOUT,
        }

        /// <summary>
        /// Ids of the bank options whose icon is shown at 0.6 scale on the payment screens.
        /// </summary>
        public enum BankOptionsPaid
        {
            /// <summary>
            /// Explicit values pin each member to its id, so reordering these lines changes
            /// nothing; the ids have gaps, so casting an integer such as 3 gives a value with no
            /// name, for which Enum.IsDefined returns false.
            /// </summary>
            MomoWalletName = 1,
            ZalopayWalletName = 2,
            InternetBankingName = 5,
            ATMCardName = 8,
            CreditCardName = 12,
            ACBIBName = 16,
            VisaMasterCardName = 23,
            VisaMastercardJcbName = 25
        }
    }
}
