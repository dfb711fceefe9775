using System.ComponentModel;
using ValleVia.Helpers;

namespace ValleVia.Enums
{
    /// <summary>
    /// Container for types used by MVVM messages exchanged between view models.
    /// </summary>
    public class GPAMVVMEnum
    {

        /// <summary>
        /// Values identify app-wide messages; with no explicit numbers, each value follows
        /// declaration order, so new members belong at the end if values are stored or compared
        /// numerically.
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Mặc định khi khởi tạo
            /// </summary>
            NONE,

            /// <summary>
            /// Dành cho Logout
            /// </summary>
            LOGOUT,

            /// <summary>
            /// Thông báo installer dưới nền cần phải dừng
            /// </summary>
            NOT_RUN_INSTALLER_UPDATE_APP,

            /// <summary>
            /// Nhấn vào icon trên system tray, mở danh sách và dashboard
            /// </summary>
            SYSTEM_TRAY_SHOW_DASHBOARD,

            /// <summary>
            /// Ứng dụng đang chạy thì gửi port tới main window
            /// </summary>
            APP_IS_RUNNING,

            /// <summary>
            /// Tạo công ty mới
            /// </summary>
            CREATE_COMPANY,

            /// <summary>
            /// Đã thêm certificate mới, cấu hình/cài đặt/đăng ký và chuyển sang màn hình Certificate list
            /// </summary>
            ADDED_CERTIFICATE,

            /// <summary>
            /// Thực hiện việc kiểm tra refresh token
            /// </summary>
            CHECK_REFRESH_TOKEN,

            /// <summary>
            /// Chuyển đến trang generate bearer token
            /// </summary>
            ACCESS_TOKEN_RENEWAL,

            /// <summary>
            /// Chuyển đổi tài khoản sau dialog cảnh báo
            /// </summary>
            SWITCHED_ACCOUNT,

            /// <summary>
            /// Chuyển đến màn hình Edit personal thông tin trường
            /// </summary>
            EDIT_PERSONAL_ACCOUNT,

            /// <summary>
            /// Chỉnh sửa Info enter thành công và chuyển đến màn hình accounts
            /// </summary>
            EDITED_ENTERPRISE_ACCOUNT,

            /// <summary>
            /// Chỉnh sửa Info personal thành công và chuận đến màn hình personal accounts
            /// </summary>
            EDITED_PERSONAL_ACCOUNT,

            /// <summary>
            /// Sau khi thay đổi xong theme, quay về màn hông Dashboard
            /// </summary>
            CHANGED_THEME,

            /// <summary>
            /// Thực hiện nhấn nút Finish Register ở màn hình Certificate Pay Gateway Page
            /// </summary>
            FINISHED_PAY_REGISTER_CERT,

            /// <summary>
            /// Thực hiện Edit member
            /// </summary>
            ENTEPRISE_EDIT_MEMBER,

            /// <summary>
            /// Thực hiện Delete member
            /// </summary>
            ENTEPRISE_DELETE_MEMBER,

            /// <summary>
            /// Thực hiện Send invitation
            /// </summary>
            ENTEPRISE_SEND_INVITATION,

            /// <summary>
            /// Thực hiện Delete Invitation
            /// </summary>
            ENTEPRISE_DELETE_INVITATION,

            /// <summary>
            /// Sent after a plan bill is paid so the receiver returns to the dashboard.
            /// </summary>
            PLAN_BILLING_PAID_GO_TO_DASHBOARD,

            /// <summary>
            /// Nhấn button Send OTP ở giao diện Login Sign up
            /// </summary>
            EMAIL_OTP_SIGN_UP,

            /// <summary>
            /// Nhấn button Send OTP ở giao diện Login VNeID
            /// </summary>
            EMAIL_OTP_LOGIN_VNEID,

            /// <summary>
            /// Thực hiện nhấn Read card và parse data khi sign up tài khoản
            /// </summary>
            SIGN_UP_READ_CARD,

            /// <summary>
            /// Thực hiện đăng nhập SSO VNeID nhưng phải bổ sung số thẻ CCCD
            /// </summary>
            LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER,

            /// <summary>
            /// Dành cho việc approve tham gia enterprise invitation
            /// </summary>
            ACCEPT_ENTERPIRSE_INVITATION,

            /// <summary>
            /// Dành cho ý kiến không chấp nhận lời mời từ enterprise invitation
            /// </summary>
            REJECT_ENTERPIRSE_INVITATION,

            /// <summary>
            /// Completion signals raised once an invitation decline or a plan payment finishes.
            /// </summary>
            FIRST_DECLINE_ENTERPIRSE_INVITATION_COMPLETED,
            PERSONAL_PLAN_BILLING_PAYMENT_COMPLETED,

            ENTERPRISE_PLAN_BILLING_PAYMENT_COMPLETED,

            FILTER_SIGNED_HISTORY,

            NEW_SIGNED_HISTORY,

            FILTER_CERTIFICATE_HISTORY,

            LOGOUT_BY_SYSTEM_TRAY,

            /// <summary>
            /// Reload all history ký thủ công
            /// </summary>
            RELOAD_ALL_SIGNING_HISTORY,

            /// <summary>
            /// Reload all history certificate thủ công
            /// </summary>
            RELOAD_ALL_CERT_HISTORY,

            /// <summary>
            /// GOV_SIGN messages track a government signing request through sending, logout during
            /// the wait, error, finish and app cancellation.
            /// </summary>
            GOV_SIGN,

            /// <summary>
            /// Logout trong lúc đang ký chờ phản hồi
            /// </summary>
            GOV_SIGN_AFTER_LOGUT,

            GOV_SIGN_ERROR,

            GOV_SIGN_FINISHED,
            GOV_SIGN_CANCLE_BY_APP
            , BUY_NEW_PLAN_PERSONAL
            , BUY_NEW_PLAN_ENTERPRISE
            , CREATE_COMPANY_AND_BUY_NEW_PLAN_ENTERPRISE
            , PAYMENT_ACTION_CERTIFICATE
            , PAYMENT_BY_MORE_SIGNATURE
            , PAYMENT_CREATE_COMPANY
            , PAYMENT_NEW_PLAN_PERSONAL_REFRESH_QR
            , PAYMENT_NEW_PLAN_ENTERPRISE_REFRESH_QR,
            RELOAD_ALL_INVITATIONS,

            RELOAD_ALL_MEMBERS,

            CLOSED_ENTERPRISE_INVITAION_LIST,

            FILTER_INVOICES,

            PLAN_PRICING_TOPUP,

            /// <summary>
            /// Sent after a file is signed; SYNC_PLAN_QUOTA then asks for the remaining quota to be
            /// reloaded.
            /// </summary>
            SIGNED_FILE_SUCCESS,
            SYNC_PLAN_QUOTA,
            BACK_TO_MAIN_CERT,

            FILTER_CONSUME_HISTORY,
            NEW_HISTORY_CONSUME,
            RELOAD_ALL_CONSUME_HISTORY,

            /// <summary>
            /// Thay đổi Setting notification
            /// </summary>
            CHANGE_SETTING_NOTIFICATION,

            /// <summary>
            /// Sau khi nhận đủ $appId, appState, cancelable object <see cref="Models.ClientAppInfor"/> và confirm user close signing
            /// </summary>
            TRUSTED_SIC_CONFIRMED_CLOSE_SIGNING,

            // Sent and handled across the program: the session, the account, the web portal and payments.
            SESSION_LOADED,
            SHOW_SESSION_EXPIRED,
            RenewalSessionAccessToken,
            RenewalSessionAccessTokenFailed,
            UPDATE_ACCOUNT_HEADER,
            UPDATE_ACCOUNT_KEYCLOAK,
            KEYCLOAK_AUTH_INFO_TRIGGED,
            KEYCLOAK_AUTH_INFO_USER_CREATED,
            ISPOP_LOGIN_NEUID_OVER,
            GO_TO_DASHBOARD,
            ACCOUNT_NO_PERMISSION,
            NOTIFY_ADD_EMPLOYEE,
            NOTIFY_REMOVE_EMPLOYEE,
            GOV_EVENT_APP_SIGN_INITIAL,
            GOV_EVENT_APP_SIGN_STATUS,
            GOV_SIGN_CANCLE_BY_GOV,
            GOV_LOGOUT,
            PLAN_BILLING_PAID,
            PLAN_BILLING_TOP_UP_PAID,
            SettingSocialGoBack
        }


        /// <summary>
        /// UNKNOWN has an empty plain description rather than a language key, so it shows as blank
        /// text instead of a translated label.
        /// </summary>
        public enum CertificateType
        {
            [DescriptionAttribute("")]
            UNKNOWN,
            [GPALangDescriptionAttributeHelper("VNeID")]
            VNeID,
            [GPALangDescriptionAttributeHelper("TrustedSIC")]
            TRUSTED_SIC
        }
    }
}
