/*
 * Holds compile-time string constants that serve as keys for user-facing text, each preceded by a
 * comment that gives a label or sample English wording, plus two culture tags, en-US and vi-VN.
 * General keys sit directly in the outer class, and nested classes group the plan and billing,
 * message box, dialog title, and payment keys under their own type path. That grouping exists only
 * in the C# names: the string values follow no shared prefix rule across a group. There are no
 * methods, no mutable state and no call order. The string value is the key itself, and the
 * constant names and comments only label it.
 */
using System.Linq;

namespace ValleVia.Constants
{
    /// <summary>
    /// Const members are implicitly static, so callers read them as GPALanguagesConstants.KEY_X or
    /// GPALanguagesConstants.PlanBillings.KEY_X without creating an instance. Because they are
    /// const, the compiler copies each value into every place that reads it. After changing a value
    /// here, any other assembly that reads it must be rebuilt, or it keeps the old string. Const
    /// strings can also appear in switch case labels and attribute arguments. KEY_QR_INVALID and
    /// KEY_QR_PAYMENT_INVALID_TITLE hold the same value, "QRPaymentInvalidTitle", so either
    /// constant finds the same entry.
    /// </summary>
    public class GPALanguagesConstants
    {
        //en-US
        public const string KEY_EN = "en-US";
        //vi-VN
        public const string KEY_VI = "vi-VN";
        //Copyright
        public const string KEY_COPYRIGHT = "Copyright";
        //VersionWithAppName
        public const string KEY_VERSION_WITH_APP_NAME = "VersionWithAppName";
        //ApplicationBusyErrorMessage
        public const string KEY_APP_BUSY = "AppBusy";
        //Hotline
        public const string KEY_HOTLINE = "Hotline";
        //SupportEmail
        public const string KEY_EMAIL = "Email";
        //NoLimit
        public const string KEY_NO_LIMIT = "NoLimit";
        //WebLoginSuccessTitle
        public const string KEY_WEB_LOGIN_SUCCESS_TITLE = "WebLoginSuccessTitle";
        //WebLoginSuccessBody
        public const string KEY_WEB_LOGIN_SUCCESS_BODY = "WebLoginSuccessBody";
        //ApplicationAlreadyRunning
        public const string KEY_APP_IS_RUNNING = "AppIsRunning";
        //Monthly
        public const string KEY_MONTHLY = "Monthly";
        //Yearly
        public const string KEY_YEARLY = "Yearly";
        //To
        public const string KEY_TO = "To";
        //Signatures
        public const string KEY_SIGNATURES = "Signatures";
        //SignaturesLowerCase
        public const string KEY_SIGNATURES_LOWER = "SignaturesLowerCase";
        //SignatureLowerCase
        public const string KEY_SIGNATURE_LOWER = "SignatureLowerCase";
        //RemainingDays
        public const string KEY_REMAINING_DAYS = "RemainingDays";
        //RemainingSignatures
        public const string KEY_REMAINING_SIGNATURES = "RemainingSgnatures";
        //Balance
        public const string KEY_REMAINING_BALANCE = "Balance";
        //Your_login_session_has_expired
        public const string KEY_LOGIN_SESSION_EXPIRED = "LoginSessionExpired";
        //ErrorTextCheckMessageMaleGender
        public const string KEY_GENDER_MALE = "GenderMale";
        //ErrorTextCheckMessageFemaleGender
        public const string KEY_GENDER_FEMALE = "GenderFemale";
        //Unknown
        public const string KEY_UNKNOWN = "Unknown";
        //Other
        public const string KEY_OTHER = "Other";
        //MessageBack
        public const string KEY_BACK = "Back";
        //CloseTheWindows
        public const string KEY_CLOSE_WINDOWS = "CloseWindows";
        //InvalidEmail
        public const string KEY_INVALID_EMAIL = "InvalidEmail";
        //TaxIDIsInvalid
        public const string KEY_INVALID_TAX_CODE = "InvalidTaxCode";
        //Email
        public const string KEY_INVOICE_EMAIL = "InvoiceEmail";
        //InvoiceAddress
        public const string KEY_INVOICE_ADDRESS = "InvoiceAddress";
        //Address
        public const string KEY_ADDRESS = "Address";
        //CompanyName
        public const string KEY_COMPANY_NAME = "CompanyName";
        //FullName
        public const string KEY_FULL_NAME = "FullName";
        //TaxCode
        public const string KEY_TAX_CODE = "TaxCode";
        //CitizenID
        public const string KEY_CITIZEN_ID = "CitizenID";
        //Payments
        public const string KEY_PAYMENTS = "Payments";
        //Price
        public const string KEY_PRICE = "Price";
        //Copied
        public const string KEY_COPIED = "Copied";
        //ClickToCopy
        public const string KEY_CLICK_TO_COPY = "ClickToCopy";
        //Authentication
        public const string KEY_AUTHENTICATION = "Authentication";
        //CertWillBeAddedToProfile
        public const string KEY_AUTHENTICATION_ADD_CERT_CONTENT = "AuthenticationAddCertContent";
        //AddDigitalCertificateToYourProfile
        public const string KEY_AUTHENTICATION_ADD_CERT_TITLE_CONTENT = "AuthenticationAddCertTitleContent";
        //DeletedMember
        public const string KEY_DELETED_MEMBER = "DeletedMember";
        //DeletedInvitation
        public const string KEY_DELETED_INVITATION = "DeletedInvitation";
        //DeleteInvitationFailed
        public const string KEY_DELETED_INVITATION_FAILED = "DeleteInvitationFailed";
        //Update
        public const string KEY_UPDATE = "Update";
        //UpdateStatus
        public const string KEY_UPDATE_STATUS = "UpdateStatus";
        //Downloading
        public const string KEY_DOWNLOADING = "Downloading";
        //DownloadComplete
        public const string KEY_DOWNLOAD_COMPLETE = "DownloadComplete";
        //DownloadingUpdatePackage
        public const string KEY_DOWNLOADING_UPDATE_PACKAGE = "DownloadingUpdatePackage";
        //AdminPermissionRequiredToUpdate
        public const string KEY_ADMIN_REQUIRED_TO_UPDATE = "AdminPermisionUpdateRequired";
        //CheckForUpdate
        public const string KEY_CHECK_FOR_UPDATE = "CheckForUpate";
        //Updating
        public const string KEY_UPDATING = "Updating";
        //You_are_using_the_latest_version
        public const string KEY_LATEST_VERSION = "CheckUpdateLatestVersion";
        //CitizenIDExisted
        public const string KEY_CITIZEND_ID_EXISTED = "CitizenIDExisted";
        //Confirm
        public const string KEY_CONFIRM = "Confirm";
        //Cancel
        public const string KEY_CANCEL = "Cancel";
        //You have successfully completed your customer information
        public const string KEY_TITLE_COMPLETE_PROFILE = "TitleCompleteProfile";
        //Read card
        public const string KEY_READ_CARD = "ReadCard";
        //Insert the ID Card into the reader
        public const string KEY_TITLE_INSERT_ID_CARD = "TitleInertIDCard";
        //All
        public const string KEY_ALL = "All";
        //CreateCompany
        public const string KEY_CREATE_COMPANY = "CreateCompany";
        //monthLowerCase
        public const string KEY_MONTH_LOWER = "MonthLowerCase";
        //yearLowerCase
        public const string KEY_YEAR_LOWER = "YearLowerCase";
        //PaymentSuccessful
        public const string KEY_PAYMENT_SUCCESSFUL = "PaymentSuccessful";
        //PaymentFailed
        public const string KEY_PAYMENT_FAILED = "PaymentFailed";
        //NumberOfSignatures
        public const string KEY_NUM_OF_SIGNATURES = "NumberOfSignatures";
        //SaveQRCodeImageSuccess
        public const string KEY_SAVE_QR_IMAGE_SUCCESS = "SaveQRCodeImageSuccess";
        //SaveQRCodeImageFail
        public const string KEY_SAVE_QR_IMAGE_FAILED = "SaveQRCodeImageFail";
        //QRCode expires in 
        public const string KEY_QR_EXPIRED_IN = "QRCodeExpiresIn";
        //TheQRCodeIsNoLongerValid
        public const string KEY_QR_EXPIRED = "QRCodeExpired";
        //TitleCreateCompanyToViewPlan
        public const string KEY_CREATE_COMPANY_TO_VIEW_PLAN = "TitleCreateCompanyToViewPlan";
        //TitleCreateCompanyAndViewPlan
        public const string KEY_CREATE_COMPANY_AND_VIEW_PLAN = "TitleCreateCompanyAndViewPlan";
        //SaveInvoiceCodeImageFail
        public const string KEY_SAVE_INVOICE_IMAGE_FAILED = "SaveInvoiceImageFail";
        //SaveInvoiceCodeImageSuccess
        public const string KEY_SAVE_INVOICE_IMAGE_SUCCESS = "SaveInvoiceCodeImageSuccess";
        //LoadTaxInfoFailed
        public const string KEY_LOAD_TAX_INFO_FAILED = "LoadTaxInfoFailed";
        //BillNumber
        public const string KEY_BILL_NUMBER = "BillNumber";
        //Trial
        public const string KEY_QR_REMARK_BY_NEW = "QRRemarkByNew";
        //Top-up
        public const string KEY_QR_REMARK_TOPUP = "QRRemarkTopup";
        //Plan
        public const string KEY_QR_REMARK_PLAN = "QRRemarkPlan";
        //personal
        public const string KEY_QR_REMARK_ROLLE_PERSONAL = "QRRemarkRolePersonal";
        //enterprise
        public const string KEY_QR_REMARK_ROLE_ENTERPRISE = "QRRemarkRoleEnterprise";
        //Minimum
        public const string KEY_MINIMUM = "Minimum";
        //TheMinimumAmountIs
        public const string KEY_MINIMUM_AMOUNT_IS = "TheMinimumAmountIs";
        //Maximum
        public const string KEY_MAXIMUM = "Maximum";
        //TheMaximumAmountIs
        public const string KEY_MAXIMUM_AMOUNT_IS = "TheMaximumAmountIs";
        //EnterAmountFrom
        public const string KEY_ENTER_AMOUNT_FROM = "EnterAmountFrom";
        //toLowerCase
        public const string KEY_ENTER_AMOUNT_TO_LOWER = "ToAmountLowerCase";
        //Notifications
        public const string KEY_NOTIFICATIONS = "Notifications";
        //NotificationOff
        public const string KEY_NOTIFICATIONS_OFF = "NotificationsOff";
        //Enable notifcation to get it
        public const string KEY_NOTIFICATIONS_HINT_OFF = "NotifiationHintForOff";
        //Certificate Expired
        public const string KEY_NOTIFICATIONS_CERT_EXP_TITLE = "NotificationsCertExpiredTitle";
        //Certificate Expired - error code: -{0}
        public const string KEY_NOTIFICATIONS_CERT_EXP_SUB_TITLE = "NotificationsCertExpiredSubTitle";
        //UpdateAvailableSubTitleWithReplace
        public const string KEY_NOTIFICATIONS_UPDATE_APP_TITLE_WITH_RELACE = "UpdateAvailableSubTitleWithReplace";
        //UpdateHint
        public const string KEY_NOTIFICATIONS_UPDATE_APP_HINT = "UpdateHint";
        //Certificate will Expired
        public const string KEY_NOTIFICATIONS_CERT_WILL_EXP_TITLE = "NotificationsCertWillExpiredTitle";
        //Certificate will be Expired- error code: -{0}
        public const string KEY_NOTIFICATIONS_CERT_WILL_EXP_SUB_TITLE = "NotificationsCertWillExpiredSubTitle";
        //Company Inviatation
        public const string KEY_NOTIFICATIONS_ENTERPRISE_INVITE_TITLE = "NotificationsEnterpriseInviteTitle";
        //An invitation to join {0}
        public const string KEY_NOTIFICATIONS_ENTERPRISE_INVITE_SUB_TITLE = "NotificationsEnterpriseInviteSubTitle";
        //PromoCodeInvalid
        public const string KEY_INVALID_PROMOCODE = "PromoCodeInvalid";
        //RejectedAnInvitation
        public const string KEY_REJECTED_INVITAION = "RejectedAnInvitation";
        //Scan the QR code
        public const string KEY_NOTIFY_SCAN_QR = "NotifyScanQR";
        //NotifyScanQRAt
        public const string KEY_NOTIFY_SCAN_QR_AT = "NotifyScanQRAt";
        //VND
        public const string KEY_VND = "VND";
        //Payment Confirmation
        public const string KEY_CAN_PAYMENT_TITLE = "CanPaymentTitle";
        //Confirm payment to proceed
        public const string KEY_CAN_PAYMENT_CONTENT = "CanPaymentContent";
        //QR Code Expired / Invalid
        public const string KEY_QR_PAYMENT_INVALID_TITLE = "QRPaymentInvalidTitle";
        //QRPaymentInvalidContent
        public const string KEY_QR_PAYMENT_INVALID_CONTENT = "QRPaymentInvalidContent";
        //Low Balance
        public const string KEY_WARN_BALANCE_TITLE = "WarnBalanceTitle";
        //WarnBalanceContent
        public const string KEY_WARN_BALANCE_CONTENT = "WarnBalanceContent";
        //ZeroBalanceTitle
        public const string KEY_ZERO_BALANCE_TITLE = "ZeroBalanceTitle";
        //ZeroBalanceContent
        public const string KEY_ZERO_BALANCE_CONTENT = "ZeroBalanceContent";
        //ViewCertificate
        public const string KEY_VIEW_CERTIFICATE = "ViewCertificate";
        //ViewPlan
        public const string KEY_VIEW_PLAN = "ViewPlan";
        //NotificationsDeleted
        public const string KEY_DELEETED_NOTIFICATION = "DeletedNotifications";
        //QRPaymentInvalidTitle
        public const string KEY_QR_INVALID = "QRPaymentInvalidTitle";
        //NotificationsPaySuccessSubTitle
        public const string KEY_NOTIFICATIONS_PAY_SUCCESS_SUB_TITLE = "NotificationsPaySuccessSubTitle";
        //ProfileNotAvailable
        public const string KEY_PROFILE_NOT_AVAILABLE = "ProfileNotAvailable";

        /// <summary>
        /// From this point the label comments often read "Name: English text", and the name in the
        /// comment can differ from the value. For example, the comments say TrustedSignId while the
        /// values say TrustedSIC, and the value is what counts. Some constant names do not mirror
        /// their values either. KEY_TRUSTED_QUIT_APP_WHEN_SIGNING holds the title key
        /// "QuitAppWhenSigningTitlle", while KEY_QUIT_APP_WHEN_SIGNING holds
        /// "CancelSigningAndQuit". KEY_HIDE_APP_WHEN_SIGNING ("CancelSigningAndHideApp") and
        /// KEY_CANCLE_SIGNING_AND_HIDE ("CancelSigningAndHide") differ only by the trailing "App",
        /// so they are two separate keys, not aliases.
        /// </summary>
        public const string KEY_NO_PLAN_TITLE = "NoPlanTitle";
        //Per signing
        public const string KEY_PER_SIGNING_LOWER_CASE = "PerSigningLowerCase";
        //TrustedSignIdCloseSigningTitle:The application is still signing. You'll have to wait for the process to complete?
        public const string KEY_TRUSTED_SIC_CLOSE_SIGNING_TITLE = "TrustedSICCloseSigningTitle";
        //TrustedSignIdCloseSigningSubTitle:Currently the software is signing, closing during this time will cause an error. Please wait until the signing process is complete.
        public const string KEY_TRUSTED_SIC_CLOSE_SIGNING_SUB_TITLE = "TrustedSICCloseSigningSubTitle";
        //TrustedSignIdConfirmCancelSignAppActionTitle : Cancel the ongoing signing operation?
        public const string KEY_TRUSTED_SIC_CONFIRM_CANCEL_SIGN_ACTION_TITLE = "TrustedSICConfirmCancelSignAppActionTitle";
        //TrustedSignIdConfirmCancelSignAppActionSubTitle:If you proceed, the current signing operation will be halted. Are you sure you want to continue?
        public const string KEY_TRUSTED_SIC_CONFIRM_CANCEL_SIGN_ACTION_SUB_TITLE = "TrustedSICConfirmCancelSignAppActionSubTitle";
        //CancelSigningAndContinue:Cancel the signing and continue.
        public const string KEY_CANCEL_SIGNING_AND_CONTINUE = "CancelSigningAndContinue";
        //ContinueSigning:Continue Signing
        public const string KEY_CONTINUE_SIGNING = "ContinueSigning";
        //SigningInProcess:A signing instruction is currently in progress. Please wait.
        public const string KEY_SIGNING_IN_PROCESS = "SigningInProcess";
        //SigningBlockContent:Due to busyness, the application is in temporary blocking mode. Once the current signing task is completed, you can continue working.
        public const string KEY_SIGNING_BLOCK_CONTENT = "SigningBlockContent";
        //TrustedSignIdLogoutWhenSignTitle:You are about to log out while a signing task is in progress. Do you want to cancel the signing and continue?
        public const string KEY_TRUSTED_SIC_LOGOUT_WHEN_SIGN = "TrustedSICLogoutWhenSignTitle";
        //CancelSigningAndLogout:Stop signing and log out
        public const string KEY_TRUSTED_SIC_CANCEL_SIGNING_AND_LOGOUT = "CancelSigningAndLogout";
        //QuitAppWhenSigningTitlle: Do you want to cancel the signing process and quit the app?
        public const string KEY_TRUSTED_QUIT_APP_WHEN_SIGNING = "QuitAppWhenSigningTitlle";
        //CancelSigningAndQuitApp:Stop signing and quit
        public const string KEY_QUIT_APP_WHEN_SIGNING = "CancelSigningAndQuit";
        //CancelSigningAndHideApp
        public const string KEY_HIDE_APP_WHEN_SIGNING = "CancelSigningAndHideApp";
        //Stop signing and hide to tray
        public const string KEY_HIDE_APP_WHEN_SIGNING_SUB = "CancelSigningAndHideAppSubTitle";
        //CancelSigningAndHide
        public const string KEY_CANCLE_SIGNING_AND_HIDE = "CancelSigningAndHide";
        /// <summary>
        /// Keys for plan, pricing and billing texts, reached as
        /// GPALanguagesConstants.PlanBillings.KEY_PLAN_BILLINGS_*. Every constant name here carries
        /// the KEY_PLAN_BILLINGS_ prefix, but the values do not share one. Most begin with
        /// "PlanBilling" or "PlanBillings", yet KEY_PLAN_BILLINGS_UNLIMITED_USER is "UnlimitedUser"
        /// and KEY_PLAN_BILLINGS_LOAD_LIST_BANK_INFO_FAILED is "PlanPricingBankLoadListInfoFailed".
        /// Spellings such as "PlanBillngs" and "PlanBilliungs" are part of the values and must be
        /// kept exactly when the matching text entry is looked up. Some label comments quote limits
        /// and fees. Those numbers live only in the comments and the text, not in any code here.
        /// </summary>
        public class PlanBillings
        {
            //For Businesses
            public const string KEY_PLAN_BILLINGS_FOR_BUSINESSES = "PlanBillingForBusinesses";
            //For Individuals
            public const string KEY_PLAN_BILLINGS_FOR_INDIVIDUAL = "PlanBillingForIndividual";
            //Confirm Plan Upgrade
            public const string KEY_PLAN_BILLINGS_CONFIRM_UPGRADE = "PlanBillingsConfirmUpgrade";
            //Confirm Plan Downgrade
            public const string KEY_PLAN_BILLINGS_CONFIRM_DOWNGRADE = "PlanBillingsConfirmDowngrade";
            //Switch to this plan.
            public const string KEY_PLAN_BILLINGS_SWITCH_PLAN = "PlanBillingsSwitchPlan";
            //Confim Plan Switch
            public const string KEY_PLAN_BILLINGS_CONFIRM_SWITCH = "PlanBillingsConfirmSwitch";
            //Current Plan
            public const string KEY_PLAN_BILLINGS_CURRENT_PLAN = "PlanBillingsCurrentPlan";
            //Downgrade Plan
            public const string KEY_PLAN_BILLINGS_DOWNGRADE_PLAN = "PlanBillingsDowngradePlan";
            //Buy New Plan
            public const string KEY_PLAN_BILLINGS_BUY_NEW_PLAN = "PlanBillingsNewPlan";
            //TopUp
            public const string KEY_PLAN_BILLINGS_TOPUP = "PlanBillingsTopUp";
            //Upgrade Plan
            public const string KEY_PLAN_BILLINGS_UPGRADE_PLAN = "PlanBillingsUpgradePlan";
            //Switch To Annual Plan
            public const string KEY_PLAN_BILLINGS_SWITCH_TO_ANNUAL = "PlanBillingsSwitchToAnnualPlan";
            //Switch To Monthly Plan
            public const string KEY_PLAN_BILLINGS_SWITCH_TO_MONTHLY = "PlanBillingsSwitchToMonthlyPlan";
            //Individual Basic
            public const string KEY_PLAN_BILLINGS_BASIC_PLAN = "PlanBillingsBasicPlan";
            //Individual Pro
            public const string KEY_PLAN_BILLINGS_PRO_PLAN = "PlanBillingsProPlan";
            //Small Enterprise
            public const string KEY_PLAN_BILLINGS_SMALL_PLAN = "PlanBillingSmallPlan";
            //Medium Enterprise
            public const string KEY_PLAN_BILLINGS_MEDIUM_PLAN = "PlanBillingMediumPlan";
            //Large Enterprise
            public const string KEY_PLAN_BILLINGS_LARGE_PLAN = "PlanBillingLargePlan";
            //Extra Enterprise
            public const string KEY_PLAN_BILLINGS_EXTRA_LARGE_PLAN = "PlanBillingExtraLargePlan";
            //Businesses
            public const string KEY_PLAN_BILLINGS_BUSINESSES_PLAN = "PlanBillingsBusinessesPlan";
            //Individual
            public const string KEY_PLAN_BILLINGS_PERSONAL_PLAN = "PlanBillingsIndividualPlan";
            //Pay as go
            public const string KEY_PLAN_BILLINGS_PAY_AS_SIGN_PLAN = "PlanBillingsPayAsSignPlan";
            //Switching from
            public const string KEY_PLAN_BILLINGS_SWITCHING_FROM_TITLE = "PlanBillingsSwitchingFrom";
            //You're switching to a higher plan. You'll be charged the full price for the new plan now. Your payment will be non-refundable.
            public const string KEY_PLAN_BILLINGS_SUB_TITLE_UP_SWITCH = "PlanBillingsSubTitleUpSwitch";
            //You're switching to a lower plan. Your current plan will remain active until, after that, the new plan will be activated. We will issue you an invoice right away.
            public const string KEY_PLAN_BILLINGS_DOWN_GRADE_ACTIVE_UTIL = "PlanBillingsNotifyInfoDowngradeActiveUntil";
            //You're switching to a lower plan. This change will take effect on [date], after which the new plan will be activated and your current plan will remain valid until then.
            public const string KEY_PLAN_BILLINGS_DOWN_GRADE_AFTER_SWITCH = "PlanBillingsNotifyInfoDowngradeAfterSwitch";
            //PlanBillingsNotifyInfoUpgrade
            public const string KEY_PLAN_BILLINGS_UP_SWITCH_GRADE = "PlanBillingsNotifyInfoUpgrade";
            //Billing Cycle
            public const string KEY_PLAN_BILLINGS_CYCLE = "PlanBillingsBillingCycle";
            //PlanBillingsNotifySwitchAnotherToPayAsSign
            public const string KEY_PLAN_BILLINGS_SWITCH_OTHER_TO_PAY_AS_SIGN_NOT_BUY_MORE = "PlanBillingsNotifySwitchAnotherToPayAsSign";
            //PlanBillingsNotifyInfoSwitchPayAsSignToOtherActive
            public const string KEY_PLAN_BILLINGS_SWTICH_PAY_AS_SIGN_TO_OTHER_GRADE_ACTIVE = "PlanBillingsNotifyInfoSwitchPayAsSignToOtherActive";
            //PlanBillingsNotifyInfoSwitchPayAsSignToOtherNote
            public const string KEY_PLAN_BILLINGS_SWTICH_PAY_AS_SIGN_TO_OTHER_GRADE_NOTE = "PlanBillingsNotifyInfoSwitchPayAsSignToOtherNote";
            //PlanBillngsNotifyInfoPayAsSignToOtherGradeNotZero
            public const string KEY_PLAN_BILLINGS_SWTICH_PAY_AS_SIGN_TO_OTHER_GRADE_NOTE_NOT_ZERO = "PlanBillngsNotifyInfoPayAsSignToOtherGradeNotZero";
            //PlanBillingIdentityVivaVNeID
            public const string KEY_PLAN_BILLINGS_IDENTITY_VIVA_VNEID = "PlanBillingIdentityVivaVNeID";
            //PlanBillingSignFiles
            public const string KEY_PLAN_BILLINGS_SIGN_FILE = "PlanBillingSignFiles";
            //PlanBillingsSignVivaApp
            public const string KEY_PLAN_BILLINGS_SIGN_APP = "PlanBillingsSignVivaApp";
            //PlanBillingsDashbodRemainingQuota
            public const string KEY_PLAN_BILLINGS_DASHBOARD_QUOTA = "PlanBillingsDashbodRemainingQuota";
            //PlanBillingSupportOnlyMail
            public const string KEY_PLAN_BILLINGS_SUPORT_ONLY_MAIL = "PlanBillingSupportOnlyMail";
            //Do not exceed 900 SMS. After exceeding SMS limit billed directly to the account balance.
            public const string KEY_PLAN_BILLINGS_BASIC_MONTH_SUB_TITLE = "PlanBillingBasicMonthSubTitle";
            //PlanBillingProMonthSubTitle
            public const string KEY_PLAN_BILLINGS_PRO_MONTH_SUB_TITLE = "PlanBillingProMonthSubTitle";
            //PlanBillingSmallSubTitle
            public const string KEY_PLAN_BILLINGS_SMALL_SUB_TITLE = "PlanBillingSmallSubTitle";
            //PlanBilliungsAPISupport
            public const string KEY_PLAN_BILLINGS_SUPORT_API = "PlanBilliungsAPISupport";
            //PlanBillingSLATime
            public const string KEY_PLAN_BILLINGS_SUPORT_SLA_UNDER_4H = "PlanBillingSLATime";
            //PlanBillingMediumSubTitle
            public const string KEY_PLAN_BILLINGS_MEDIDUM_SUB_TITLE = "PlanBillingMediumSubTitle";
            //PlanBillingsSubUserManagement:Do not exceed 50 users. 
            //After exceeding this limit, a 100,000 VND/month fee will be charged per exceeding user.
            public const string KEY_PLAN_BILLINGS_SUB_USER_MANAGEMENT = "PlanBillingsSubUserManagement";
            //PlanBillingLagreSubTitle
            public const string KEY_PLAN_BILLINGS_LARGE_SUB_TITLE = "PlanBillingLagreSubTitle";
            //PlanBillingSLATime2Hours
            public const string KEY_PLAN_BILLINGS_SUPORT_SLA_UNDER_2H = "PlanBillingSLATime2Hours";
            //PlanBillingExtraLagreSubTitle
            public const string KEY_PLAN_BILLINGS_EX_LARGE_SUB_TITLE = "PlanBillingExtraLagreSubTitle";
            //PlanBillingPayAsGoEnterpriseSubTitle
            public const string KEY_PLAN_BILLINGS_PAY_ASY_GO_ENTERPRISE_SUB_TITLE = "PlanBillingPayAsGoEnterpriseSubTitle";
            //PlanBillingPayAsGoSubTitlePrice
            public const string KEY_PLAN_BILLINGS_PAY_ASY_GO_SUB_TITLE_PRICE = "PlanBillingPayAsGoSubTitlePrice";
            //PlanBillingPayAsGoEnterpriseStartingWallet
            public const string KEY_PLAN_BILLINGS_PAY_ASY_GO_STARTING_WALLET = "PlanBillingPayAsGoEnterpriseStartingWallet";
            //UnlimitedUser
            public const string KEY_PLAN_BILLINGS_UNLIMITED_USER = "UnlimitedUser";
            //PlanBillingsLoadPlanDataFail
            public const string KEY_PLAN_BILLINGS_LOAD_DATA_PLAN_INFO_FAILED = "PlanBillingsLoadPlanDataFail";
            //PlanPricingBankLoadListInfoFailed
            public const string KEY_PLAN_BILLINGS_LOAD_LIST_BANK_INFO_FAILED = "PlanPricingBankLoadListInfoFailed";
            //PlanBillingCreateBillConflictMsg
            public const string KEY_PLAN_BILLINGS_CREATE_BILL_CONFLICT_MSG = "PlanBillingCreateBillConflictMsg";
        }
        /// <summary>
        /// Keys for message box titles and for status, error and hint messages, reached as
        /// GPALanguagesConstants.MessageBoxAndHint.KEY_MSG_*. Every constant name starts with
        /// KEY_MSG_. The values mostly start with "Msg" or "MsgBox", but KEY_MSG_SENT_INVITATION is
        /// "SendEnvitaionTo" and KEY_MSG_RESEND_INVITATION is "ResendInvitation". Code therefore
        /// cannot tell a value's group from its prefix. The four KEY_MSG_BOX_TITLE_* keys name the
        /// title for each message kind (info, warning, success, error). The remaining keys name the
        /// message body for a specific operation or result.
        /// </summary>
        public class MessageBoxAndHint
        {
            //MessageBoxTitleIconInfo
            public const string KEY_MSG_BOX_TITLE_INFO = "MsgBoxTitleInfo";
            //MessageBoxTitleIconWarning
            public const string KEY_MSG_BOX_TITLE_WARN = "MsgBoxTitleWarn";
            //MessageBoxTitleIconSuccess
            public const string KEY_MSG_BOX_TITLE_SUCCESS = "MsgBoxTitleSuccess";
            //MessageBoxTitleIconError
            public const string KEY_MSG_BOX_TITLE_ERROR = "MsgBoxTitleError";
            //SystemErrorMessage
            public const string KEY_MSG_SYSTEM_ERROR = "MsgSystemError";
            //MessageBoxLoginWindowHelloFailed
            public const string KEY_MSG_LOGIN_WIN_HELLO_FAILED = "MsgLoginWindowHelloFailed";
            //MessageBoxLoginWindowHelloNotAvailable
            public const string KEY_MSG_LOGIN_WIN_HELLO_NOT_AVAILABLE = "MsgLoginWindowHelloNotAvailable";
            //MessageBoxLoginWindowHelloNotSupported
            public const string KEY_MSG_LOGIN_WIN_HELLO_NOT_SUPPORTED = "MsgLoginWindowHelloNotSupported";
            //MessageBoxCheckInternet
            public const string KEY_MSG_CHECK_INTERNET = "MsgBoxCheckInternet";
            //MessageBoxEmailExisted
            public const string KEY_MSG_EMAIL_EXISTED = "MsgEmailExisted";
            //MessageBoxIdCardNumberExisted
            public const string KEY_MSG_ID_CARD_NUM_EXISTED = "MsgIdCardNumberExisted";
            //MessageBoxLoginGetCertificateFailedVNe
            public const string KEY_MSG_LOGIN_LOAD_CERTS_VNeID_FAILED = "MsgBoxLoginLoadCertVNeIDFailed";
            //MessageBoxLoginGetCertificateFailedTrustedSignId
            public const string KEY_MSG_LOGIN_LOAD_CERTS_TRUSTED_SIC_FAILED = "MsgBoxLoginLoadCertTrustedSICFailed";
            //MessageBoxLoadHistorySignedCertificateFailed
            public const string KEY_MSG_LOAD_HISTORY_SIGNED_FAILED = "MsgBoxLoadHisotrySignedCertFailed";
            //MessageBoxLoadHistoryCertificateFailed
            public const string KEY_MSG_LOAD_HISTORY_CERT_FAILED = "MsgBoxLoadHisotryCertFailed";
            //MessageBoxUpdateUserFailed
            public const string KEY_MSG_UPDATE_USER_FAILED = "MsgBoxUpdateUserFailed";
            //MessageBoxUpdateUserSuccess
            public const string KEY_MSG_UPDATE_USER_SUCCESS = "MsgBoxUpdateUserSuccess";
            //MessageBoxAuthenticationRequestTimeout
            public const string KEY_MSG_AUTH_REQUEST_TIMEOUT = "MsgBoxAuthRequestTimeout";
            //MessageBoxPaymentRequestTimeout
            public const string KEY_MSG_PAYMENT_REQUEST_TIMEOUT = "MsgBoxPaymentRequestTimeout";
            //MessageBoxAuthenticationRequestUserDenied
            public const string KEY_MSG_AUTH_REQUEST_USER_DENIED = "MsgBoxAuthRequestUserDenied";
            //MessageBoxLoadCertProfileFailed
            public const string KEY_MSG_LOAD_CERT_PROFILE_FAILED = "MsgBoxLoadCertProfilesFailed";
            //MessageBoxAddingCertificateSuccessfully
            public const string KEY_MSG_ADD_CERT_SUCCESS = "MsgBoxAddCertSuccess";
            //MessageBoxAddingCertificateFailed
            public const string KEY_MSG_ADD_CERT_FAILED = "MsgBoxAddCertFailed";
            //SendInvitationTo
            public const string KEY_MSG_SENT_INVITATION = "SendEnvitaionTo";
            //ResendInvitation
            public const string KEY_MSG_RESEND_INVITATION = "ResendInvitation";
            //MsgBoxPaymentSuccessActivated
            public const string KEY_MSG_PAYMENT_SUCCESS_ACTIVATED = "MsgPaymentSuccessActivated";
            //MsgBoxPaymentSuccessUpgradeTo
            public const string KEY_MSG_PAYMENT_SUCCESS_PLAN_UPGRADE = "MsgBoxPaymentSuccessUpgradeTo";
            //MsgBoxPaymentSuccessDowngradeTo
            public const string KEY_MSG_PAYMENT_SUCCESS_PLAN_DOWNGRADE = "MsgBoxPaymentSuccessDowngradeTo";
            //MsgBoxPaymentSuccessSwitchedTo
            public const string KEY_MSG_PAYMENT_SUCCESS_PLAN_SWTICH = "MsgBoxPaymentSuccessSwitchedTo";
            //MsgPurchaseCancelled
            public const string KEY_MSG_PAYMENT_CANCELLED = "MsgPurchaseCancelled";
            //MessageBoxShareInfoUserDenied
            public const string KEY_MSG_SHARE_INFO_USER_DENIED = "MsgBoxShareInfoUserDenied";
            //MessageBoxAddCertUserDenied
            public const string KEY_MSG_ADD_CERT_USER_DENIED = "MsgBoxAddCertUserDenied";
            //ApplicationName
            public const string KEY_MSG_SIGNING_APP_NAME = "MsgBoxLoadSigningAppName";
            //SigningSucceeded
            public const string KEY_MSG_SIGNING_SUCCESS = "MsgBoxSignSuccess";
            //SigningExpired
            public const string KEY_MSG_SIGNING_EXPIRED = "MsgBoxSignExpired";
            //SigningFailed
            public const string KEY_MSG_SIGNING_FAILED = "MsgBoxSignFailed";
            //MessageBoxSignRejected
            public const string KEY_MSG_SIGNING_REJECTED = "MsgBoxSignRejected";
            //MessageBoxSignLoginRequired
            public const string KEY_MSG_SIGNING_LOGIN_REQUIRED = "MsgBoxSignLoginRequired";
            //MessageBoxNotSupportXMLSigning 
            public const string KEY_MSG_SIGNING_NOT_SUPPORTED_XML = "MsgBoxSignNotSupportXML";
            //MessageBoxNotSupportOfficeSigning
            public const string KEY_MSG_SIGNING_NOT_SUPPORTED_OFFICE = "MsgBoxSignNotSupportOffice";
            //MessageBoxNotSupportCMSSigning 
            public const string KEY_MSG_SIGNING_NOT_SUPPORTED_CMS = "MsgBoxSignNotSupportCMS";
            //MessageBoxSupportOnlySigining 
            public const string KEY_MSG_SIGNING_SUPPORT_ONLY_SIGN = "MsgBoxSignSupportOnlySign";
            //MessageBoxSignError
            public const string KEY_MSG_SIGNING_ERROR = "MsgBoxSignError";
            //MessageBoxSignRecevingRequestFromApp
            public const string KEY_MSG_SIGNING_RECEIVED_REQUEST = "MsgBoxSignReceivedRequestSign";
            //MessageBoxLoadBankInfoFailed
            public const string KEY_MSG_FAIL_TO_LOAD_BANK_INFO = "MsgBoxLoadBankInfoFailed";
            //MessageBoxGenerateQRFailed
            public const string KEY_MSG_FAIL_TO_GENERATE_QR = "MsgBoxGenerateQRFailed";
            //MessageBoxLoadInvoiceInfoFailed
            public const string KEY_MSG_FAIL_TO_LOAD_INVOICE_INFO = "MsgBoxLoadInvoiceInfoFailed";
            //MessageBoxLoadPlansDataFailed
            public const string KEY_MSG_FAIL_TO_LOAD_PLAN_DATA = "MsgBoxLoadPlanDataFailed";
            //MessageBoxAccountProfileFailed
            public const string KEY_MSG_FAIL_TO_ACCOUNT_PROFILE = "MsgBoxLoadAccProfileFailed";
            //MessageBoxLoadInvitationFailed
            public const string KEY_MSG_LOAD_LIST_INVITATION_FAILED = "MsgBoxLoadListInvitationFailed";
            //MessageBoxSendingInvitationFailed
            public const string KEY_MSG_SEND_INVITATION_FAILED = "MsgBoxSendInvitaionFailed";
            //MessageBoxLoadMemberFailed
            public const string KEY_MSG_LOAD_LIST_MEMBER_FAILED = "MsgBoxLoadListMemberFailed";
            //MessageBoxSwapRoleFailed
            public const string KEY_MSG_SWAP_ROLE_FAILED = "MsgBoxSwapRoleFailed";
            //MessageBoxLoadInvoiceFailed
            public const string KEY_MSG_LOAD_LIST_INVOICE_FAILED = "MsgBoxLoadListInvoiceFailed";
            //can not sync balance
            public const string KEY_MSG_CAN_NOT_SYNC_BALANCE = "MsgBoxCanNoteSyncBalance";
            //Create company failed
            public const string KEY_MSG_CREATE_COMPANY_FAILED = "MsgBoxCreateCompanyFailed";
            //the feature load history consume is failed
            public const string KEY_MSG_LOAD_LIST_CONSUME_FAILED = "MsgBoxLoadHisotryConsumeFailed";
            //Can not add this as company, because you're not as owner
            public const string KEY_MSG_CAN_NOT_ADD_COMPANY_CAUSE_NOT_OWNER = "MsgBoxCanNotAddCompanyCauseNotOwner";


        }
        /// <summary>
        /// Keys for dialog window titles, reached as GPALanguagesConstants.TitleDialog.KEY_*.
        /// KEY_CREATE_COMPANY repeats both the name and the value "CreateCompany" of the outer
        /// constant. Inside this nested class the short name resolves to this copy, and elsewhere
        /// it must be qualified to pick one. Both yield the same string, so the choice does not
        /// change the lookup. KEY_DELETE_MEMBER holds "ManagerMembers" and KEY_DELETE_INVITATION
        /// holds "ManagerInvitation". The title shown is whatever text is stored under those
        /// values, whatever the constant name says.
        /// </summary>
        public class TitleDialog
        {
            //Signing History Details
            public const string KEY_SIGNING_HISTORY_DETAIL = "SigningHistoryDetail";
            //Filter Signing History
            public const string KEY_SIGNING_HISTORY_FILTER = "SigningHistoryFilter";
            //Certificate History Details
            public const string KEY_CERT_HISTORY_DETAIL = "CertificateHistoryDetail";
            //Filter Certificate History 
            public const string KEY_CERT_HISTORY_FILTER = "CertificateHistoryFilter";
            //TitleInfoSharing
            public const string KEY_INFO_SHARING = "InformationSharing";
            //TitleDialogEditInfoEnterprise
            public const string KEY_EDIT_INFO_ENTERPRISE = "EditInfoEnterprise";
            //TitleDialogEditMember
            public const string KEY_EDIT_MEMBER = "EditMember";
            //TitleDeleteMember
            public const string KEY_DELETE_MEMBER = "ManagerMembers";
            //TitleSentInvitation
            public const string KEY_SEND_INVITATION = "SendAnInvitation";
            //TitleDeleteInvitation
            public const string KEY_DELETE_INVITATION = "ManagerInvitation";
            //AddCertificate
            public const string KEY_ADD_CERT = "AddCertificate";
            //TitleRenewCertificate
            public const string KEY_RENEW_CERT = "RenewCertificate";
            //TitleUpdateCertificate
            public const string KEY_UPDATE_CERT = "UpdateCertificate";
            //EditInfoBillings
            public const string KEY_EDIT_INFO_BILLING = "EditInfoBillings";
            //InvoiceHistoryFilter
            public const string KEY_INVOICE_HISTORY_FILTER = "InvoiceHistoryFilter";
            //Invoice Details
            public const string KEY_INVOICE_DETAIL = "InvoiceDetails";
            //EnterpriseInvitation
            public const string KEY_ENTERPRISE_INVITATION = "EnterpriseInvitation";
            //TitleCreateCompany
            public const string KEY_CREATE_COMPANY = "CreateCompany";
            //SwapRole
            public const string KEY_SWAP_ROLE = "SwapRole";
            //Add Extra Signatures
            public const string KEY_ADD_EXTRA_SIGNATURE = "AddExtraSignature";
            //Top-up
            public const string KEY_ADD_FUNDS = "AddFunds";
        }
        /// <summary>
        /// Keys for payment-method and bank display names, reached as
        /// GPALanguagesConstants.Payment.KEY_*. KEY_PAYMENT_METHOD_QR_NAME ("PaymentMethodQRName")
        /// is the only non-bank entry. Every other constant starts with KEY_BANK_NAME_, and its
        /// value is "BankName" followed by a short bank label. Each constant name's suffix is an
        /// abbreviation, and it can differ from the label in the value. For example,
        /// KEY_BANK_NAME_PV holds "BankNamePublicBank". Adding a bank means adding a constant here
        /// and a text entry under the same value.
        /// </summary>
        public class Payment
        {
            //PaymentByQR
            public const string KEY_PAYMENT_METHOD_QR_NAME = "PaymentMethodQRName";
            //ABBank
            public const string KEY_BANK_NAME_ABB = "BankNameABBank";
            //ACB
            public const string KEY_BANK_NAME_ACB = "BankNameACB";
            //Agribank
            public const string KEY_BANK_NAME_AGRI = "BankNameAgribank";
            //BIDV
            public const string KEY_BANK_NAME_BIDV = "BankNameBIDV";
            //HDBank
            public const string KEY_BANK_NAME_HD = "BankNameHDBank";
            //HongLeongBank
            public const string KEY_BANK_NAME_HONGLEONG = "BankNameHongLeongBank";
            //HSBC
            public const string KEY_BANK_NAME_HSBC = "BankNameHSBC";
            //KienlongBank
            public const string KEY_BANK_NAME_KIENLONG = "BankNameKienlongBank";
            //LienVietPostBank
            public const string KEY_BANK_NAME_LIENTVIETPOST = "BankNameLienVietPostBank";
            //MBBank
            public const string KEY_BANK_NAME_MB = "BankNameMBBank";
            //MSB
            public const string KEY_BANK_NAME_MSB = "BankNameMSB";
            //OCB
            public const string KEY_BANK_NAME_OCB = "BankNameOCB";
            //PublicBank
            public const string KEY_BANK_NAME_PV = "BankNamePublicBank";
            //Sacombank
            public const string KEY_BANK_NAME_SACOM = "BankNameSacombank";
            //SBV
            public const string KEY_BANK_NAME_SBV = "BankNameSBV";
            //SCB
            public const string KEY_BANK_NAME_SCB = "BankNameSCB";
            //SeABank
            public const string KEY_BANK_NAME_SEA = "BankNameSeABank";
            //SHB
            public const string KEY_BANK_NAME_SHB = "BankNameSHB";
            //ShinhanBank
            public const string KEY_BANK_NAME_SHNHAN = "BankNameShinhanBank";
            //BankNameStandardCharteredBank
            public const string KEY_BANK_NAME_STADARDCHARTERED = "BankNameStandardCharteredBank";
            //TCB
            public const string KEY_BANK_NAME_TCB = "BankNameTCB";
            //TPBank
            public const string KEY_BANK_NAME_TPB = "BankNameTPBank";
            //UOB
            public const string KEY_BANK_NAME_UOB = "BankNameUOB";
            //Vietcombank
            public const string KEY_BANK_NAME_VCB = "BankNameVCB";
            //VIB
            public const string KEY_BANK_NAME_VIB = "BankNameVIB";
            //VietCapitalBank
            public const string KEY_BANK_NAME_VIETCAPITAL = "BankNameVietCapitalBank";
            //Vietinbank
            public const string KEY_BANK_NAME_VITETIN = "BankNameVietinbank";
            //VPBank
            public const string KEY_BANK_NAME_VB = "BankNameVPBank";
        }
    }
}
