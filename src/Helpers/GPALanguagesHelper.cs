/*
 * Keeps one lazily created instance that caches localized interface strings in a key-to-text
 * dictionary and fills in display names for a fixed list of payment methods and a fixed list of
 * banks. The private constructor builds both lists with empty names, and Initialize must run
 * afterwards. Initialize attaches the language and culture handlers, fills everything through
 * InitText, and then sets the current culture from the language ini. Every text comes from
 * GPALanguageService.Instance.GetValue: Register stores the value in Text, while Get only returns
 * it for the list names. A later language change rebuilds all text, and a culture change writes a
 * matching numeric language value into the config read and saved through GPAVCSPHelper.
 */
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Payment;
using ValleVia.Services;
using ValleVia.VCSP;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Shared holder of localized strings and the payment and bank display lists. The private
    /// constructor means the only instance is the one reached through Instance.
    /// </summary>
    public class GPALanguagesHelper
    {
        /// <summary>
        /// The logger is named by whatever GPAAssemblyHelper.RemoveNamespaceFromType returns for
        /// this type. Every catch block in the class logs here instead of rethrowing, so failures
        /// in text loading show only in the log.
        /// </summary>
        private static readonly log4net.ILog Logger =
    log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPALanguagesHelper)));

        /// <summary>
        /// Lazy&lt;T&gt; with only a factory uses thread-safe execution-and-publication mode, so
        /// concurrent first reads of Instance still run the constructor once.
        /// </summary>
        private static readonly Lazy<GPALanguagesHelper> _instance = new(() => new GPALanguagesHelper());
        public static GPALanguagesHelper Instance => _instance.Value;

        /// <summary>
        /// Becomes true only after every step of Initialize has finished. If
        /// SetCurrentCultureInfoFromLangIni throws, the flag stays false and a later call repeats
        /// the whole setup.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// InitText clears and refills this same dictionary instead of assigning a new one, so any
        /// code that kept the reference sees the new language. Keys follow the lookups done in the
        /// mapping methods, and a key registered twice keeps the value of its last write.
        /// </summary>
        public Dictionary<string, string> Text { get; private set; } = new();

        /// <summary>
        /// Holds one item whose name is set by PaymentTextMapping. The collection and its items are
        /// created once and later only have their names changed.
        /// </summary>
        public ObservableCollection<GPAPaymentInformations> PaymentMethods { get; private set; }
        /// <summary>
        /// Bank items are matched by Id, not by position, when names are filled in. The gap in the
        /// Ids (17 is absent) therefore shifts nothing.
        /// </summary>
        public ObservableCollection<GPAPaymentInformations> BankInformations { get; private set; }

        /// <summary>
        /// Builds both lists before any language lookup, so every name starts as string.Empty until
        /// Initialize has run PaymentTextMapping.
        /// </summary>
        private GPALanguagesHelper()
        {
            // Each tuple gives the Id (Item1) and the icon name (Item2). PaymentTextMapping later
            // finds Id 1 with First, so this entry must keep that Id.
            PaymentMethods = new ObservableCollection<GPAPaymentInformations>((new[]
{
    (1, "QRCode20"),
}).Select(i => new GPAPaymentInformations
{
    Id = i.Item1,
    PayMethodIcon = i.Item2,
    PayMethodName = string.Empty
}));

            // Item1 becomes the Id that PaymentTextMapping matches. Item2 is stored as BankCode.
            // Item3 and Item4 are enum values turned into icon strings by GetDescription. An Id
            // removed here without removing its First lookup makes First throw, and that stops
            // naming the rest of the banks.
            BankInformations = new ObservableCollection<GPAPaymentInformations>((new[]
                    {
        (1,  "ACB",              GPAGUIEnum.SvgIconName.ACB_LOGO,                      GPAGUIEnum.SvgIconName.ACB_LOGO_FULL),
        (2,  "MBB",              GPAGUIEnum.SvgIconName.MB_LOGO,                       GPAGUIEnum.SvgIconName.MB_LOGO_FULL),
        (3,  "ABB",              GPAGUIEnum.SvgIconName.ABB_LOGO,                      GPAGUIEnum.SvgIconName.ABB_LOGO_FULL),
        (4,  "VBA",              GPAGUIEnum.SvgIconName.AGRIBANK_LOGO,                 GPAGUIEnum.SvgIconName.AGRIBANK_LOGO_FULL),
        (5,  "BIDV",             GPAGUIEnum.SvgIconName.BIDV_LOGO,                     GPAGUIEnum.SvgIconName.BIDV_LOGO_FULL),
        (6,  "HDB",              GPAGUIEnum.SvgIconName.HDBANK_LOGO,                   GPAGUIEnum.SvgIconName.HDBANK_LOGO_FULL),
        (7,  "Hong Leong",       GPAGUIEnum.SvgIconName.HONGLEONGBANK_LOGO,            GPAGUIEnum.SvgIconName.HONGLEONGBANK_LOGO_FULL),
        (8,  "HSBC",             GPAGUIEnum.SvgIconName.HSBC_LOGO,                     GPAGUIEnum.SvgIconName.HSBC_LOGO_FULL),
        (9,  "Kienlongbank",     GPAGUIEnum.SvgIconName.KIENLONGBANK_LOGO,             GPAGUIEnum.SvgIconName.KIENLONGBANK_LOGO_FULL),
        (10, "LPB",              GPAGUIEnum.SvgIconName.LIENVIETPOSTBANK_LOGO,         GPAGUIEnum.SvgIconName.LIENVIETPOSTBANK_LOGO_FULL),
        (11, "MSB",              GPAGUIEnum.SvgIconName.MSB_LOGO,                      GPAGUIEnum.SvgIconName.MSB_LOGO_FULL),
        (12, "OCB",              GPAGUIEnum.SvgIconName.OCB_LOGO,                      GPAGUIEnum.SvgIconName.OCB_LOGO_FULL),
        (13, "PVcomBank",        GPAGUIEnum.SvgIconName.PUBLICBANK_LOGO,               GPAGUIEnum.SvgIconName.PUBLICBANK_LOGO_FULL),
        (14, "STB",              GPAGUIEnum.SvgIconName.SACOMBANK_LOGO,                GPAGUIEnum.SvgIconName.SACOMBANK_LOGO_FULL),
        (15, "SBV",              GPAGUIEnum.SvgIconName.SBV_LOGO,                      GPAGUIEnum.SvgIconName.SBV_LOGO_FULL),
        (16, "SCB",              GPAGUIEnum.SvgIconName.SCB_LOGO,                      GPAGUIEnum.SvgIconName.SCB_LOGO_FULL),
        (18, "SHB",              GPAGUIEnum.SvgIconName.SHB_LOGO,                      GPAGUIEnum.SvgIconName.SHB_LOGO_FULL),
        (19, "ShinhanBank",      GPAGUIEnum.SvgIconName.SHINHANBANK_LOGO,              GPAGUIEnum.SvgIconName.SHINHANBANK_LOGO_FULL),
        (20, "Standard Chartered", GPAGUIEnum.SvgIconName.STANDARDCHARTEREDBANK_LOGO,  GPAGUIEnum.SvgIconName.STANDARDCHARTEREDBANK_LOGO_FULL),
        (21, "TCB",              GPAGUIEnum.SvgIconName.TCB_LOGO,                      GPAGUIEnum.SvgIconName.TCB_LOGO_FULL),
        (22, "TPBank",           GPAGUIEnum.SvgIconName.TPB_LOGO,                      GPAGUIEnum.SvgIconName.TPB_LOGO_FULL),
        (23, "UOB",              GPAGUIEnum.SvgIconName.UOB_LOGO,                      GPAGUIEnum.SvgIconName.UOB_LOGO_FULL),
        (24, "VCB",              GPAGUIEnum.SvgIconName.VCB_LOGO,                      GPAGUIEnum.SvgIconName.VCB_LOGO_FULL),
        (25, "VIB",              GPAGUIEnum.SvgIconName.VIB_LOGO,                      GPAGUIEnum.SvgIconName.VIB_LOGO_FULL),
        (26, "BAOVIET Bank",     GPAGUIEnum.SvgIconName.VIETCAPITALBANK_LOGO,          GPAGUIEnum.SvgIconName.VIETCAPITALBANK_LOGO_FULL),
        (27, "CTG",              GPAGUIEnum.SvgIconName.VIETINBANK_LOGO,               GPAGUIEnum.SvgIconName.VIETINBANK_LOGO_FULL),
        (28, "VPB",              GPAGUIEnum.SvgIconName.VPBANK_LOGO,                   GPAGUIEnum.SvgIconName.VPBANK_LOGO_FULL)
    }).Select(i => new GPAPaymentInformations
    {
        Id = i.Item1,
        BankIcon = i.Item3.GetDescription(),
        BankIconFull = i.Item4.GetDescription(),
        BankCode = i.Item2,
        BankName = string.Empty
    }));

        }

        /// <summary>
        /// Must be called once after the instance exists and before Text or the list names are
        /// read. Repeated calls return at once after the first success.
        /// </summary>
        public void Initialize()
        {
            // This guard stops later calls from reloading all texts and setting the culture again.
            if (_isInitialized)
                return;

            // Removing the handler before adding it keeps exactly one subscription, even when a
            // failed earlier Initialize already attached it and the method runs again.
            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

            // This is a static event on the service type, unlike the instance event above. The
            // same remove-then-add pattern prevents double handling of culture changes.
            GPALanguageService.LanguageCurrentCultureChanged -= OnCultureChanged;
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureChanged;

            // The handlers are attached before this step and the culture step. An event raised
            // during either step is therefore already handled.
            InitText();
            GPAHelper.SetCurrentCultureInfoFromLangIni();
            _isInitialized = true;
        }

        /// <summary>
        /// Rebuilds the whole cache for the current language. The five mapping methods run in
        /// sequence. Any exception that escapes one of them is logged here, and the mappings after
        /// it are then skipped for this pass.
        /// </summary>
        private void InitText()
        {
            try
            {
                // Clearing first drops keys that no mapping registers any more. Until the refill
                // ends, readers can see a partly filled dictionary.
                Text.Clear();

                GeneralTextMapping();
                MessageTextMapping();
                DialogTitleTextMapping();
                PaymentTextMapping();
                PlanBillingTextMapping();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The indexer setter adds a missing key or overwrites an existing one, so repeated keys
        /// never throw. Dictionary.Add would throw on the second "QRPaymentInvalidTitle" or
        /// "CreateCompany".
        /// </summary>
        private void Register(string key)
        {
            Text[key] = GPALanguageService.Instance.GetValue(key);
        }

        /// <summary>
        /// Returns the localized value without storing it in Text. The payment and bank names are
        /// placed on the list items instead.
        /// </summary>
        private string Get(string key) => GPALanguageService.Instance.GetValue(key);

        /// <summary>
        /// Registers the general, notification, update, signing and certificate screen keys. An
        /// exception here stops only the remaining registrations in this method, and InitText still
        /// goes on to MessageTextMapping.
        /// </summary>
        private void GeneralTextMapping()
        {
            try
            {
                Register("GenderMale");
                Register("GenderFemale");
                Register("Unknown");
                Register("AppBusy");
                Register("Other");
                Register("Back");
                Register("CloseWindows");
                Register("InvalidEmail");
                Register("InvalidTaxCode");
                Register("Email");
                Register("InvoiceEmail");
                Register("Address");
                Register("InvoiceAddress");
                Register("CompanyName");
                Register("FullName");
                Register("TaxCode");
                Register("CitizenID");
                Register("Signup");
                Register("ViewPlans");
                Register("InvitedByWithColon");
                Register("Accept");
                Register("Decline");
                Register("Settings");
                Register("PersonalProfile");
                Register("UpdateFromVNeID");
                Register("EnterpriseProfile");
                Register("AppCustomization");
                Register("About");
                Register("EnterpriseInformation");
                Register("LegalRepresentativeName");
                Register("ContactAddress");
                Register("ContactEmail");
                Register("PlanBillingsInvoiceInformation");
                Register("Edit");
                Register("RowsPerPage");
                Register("Delete");
                Register("Members");
                Register("Invitations");
                Register("DeleteMemberMarkQueststion");
                Register("DeleteMemberConfirmContent");
                Register("DeleteInvitationMarkQuestion");
                Register("DeleteInvitationConfirmContent");
                Register("Languages");
                Register("Appearance");
                Register("Dark");
                Register("Light");
                Register("System");
                Register("UseWindowHelloTitle");
                Register("UseWindowHelloChangeDeviceOptions");
                Register("AutoUpdateApp");
                Register("SystemNotifications");
                Register("OpenFolder");
                Register("MarkAllAsRead");
                Register("ViewDetails");
                Register("MarkAsRead");
                Register("DeleteNotification");
                Register("CertNotification");
                Register("PaymentNotifications");
                Register("Logging");
                Register("LoggingContentLine1");
                Register("SaveLogFile");
                Register("OpenWindowHelloSettingContent");
                Register("CurrentVersion");
                Register("TermsServicePrivacyPolicy");
                Register("ContactSupport");
                Register("Search");
                Register("Options");
                Register("CitizenIDWithoutNumberLetter");
                Register("CitizenIDHintLength");
                Register("Login");
                Register("SentOn");
                Register("ConfirmShareInfoIDcard");
                Register("ConfirmShareInfoIDCardNote1");
                Register("TimeLeftToShare");
                Register("GetInformation");
                Register("Payments");
                Register("Authentication");
                Register("AuthenticationAddCertContent");
                Register("AuthenticationAddCertTitleContent");
                Register("Price");
                Register("Copied");
                Register("ClickToCopy");
                Register("DeletedInvitation");
                Register("DeleteInvitationFailed");
                Register("DeletedMember");
                Register("Update");
                Register("Dashboard");
                Register("Logout");
                Register("Quit");
                Register("LoginWithMobileID");
                Register("LoginWithGoogle");
                Register("LoginWithVNeID");
                Register("Certificates");
                Register("History");
                Register("TrustedSIC");
                Register("PlanAndSignature");
                Register("ExpandAppBar");
                Register("CollapseAppBar");
                Register("Download");
                Register("UpdateStatus");
                Register("Downloading");
                Register("DownloadComplete");
                Register("DownloadingUpdatePackage");
                Register("AdminPermisionUpdateRequired");
                Register("CheckUpdateLatestVersion");
                Register("CheckForUpate");
                Register("Updating");
                Register("CitizenIDExisted");
                Register("Confirm");
                Register("Cancel");
                Register("TitleCompleteProfile");
                Register("ReadCard");
                Register("TitleInertIDCard");
                Register("All");
                Register("CreateCompany");
                Register("Copyright");
                Register("MonthLowerCase");
                Register("YearLowerCase");
                Register("Signatures");
                Register("SignaturesLowerCase");
                Register("SignatureLowerCase");
                Register("PaymentSuccessful");
                Register("PaymentFailed");
                Register("QRPaymentInvalidTitle");
                Register("NumberOfSignatures");
                Register("SaveQRCodeImageSuccess");
                Register("SaveQRCodeImageFail");
                Register("QRCodeExpired");
                Register("QRCodeExpiresIn");
                Register("TitleCreateCompanyToViewPlan");
                Register("TitleCreateCompanyAndViewPlan");
                Register("SaveInvoiceCodeImageSuccess");
                Register("SaveInvoiceImageFail");
                Register("LoadTaxInfoFailed");
                Register("BillNumber");
                Register("QRRemarkByNew");
                Register("QRRemarkTopup");
                Register("QRRemarkPlan");
                Register("QRRemarkRolePersonal");
                Register("QRRemarkRoleEnterprise");
                Register("Minimum");
                Register("TheMinimumAmountIs");
                Register("Maximum");
                Register("TheMaximumAmountIs");
                Register("EnterAmountFrom");
                Register("ToAmountLowerCase");
                Register("Notifications");
                Register("NotificationsOff");
                Register("NotifiationHintForOff");
                Register("NotificationsCertExpiredTitle");
                Register("NotificationsCertExpiredSubTitle");
                Register("UpdateAvailableSubTitleWithReplace");
                Register("UpdateHint");
                Register("NotificationsCertWillExpiredTitle");
                Register("NotificationsCertWillExpiredSubTitle");
                Register("NotificationsPaySuccessSubTitle");
                Register("NotificationsEnterpriseInviteTitle");
                Register("NotificationsEnterpriseInviteSubTitle");
                Register("PromoCodeInvalid");
                Register("RejectedAnInvitation");
                Register("NotifyScanQR");
                Register("NotifyScanQRAt");
                Register("VND");
                Register("CanPaymentTitle");
                Register("CanPaymentContent");
                // "QRPaymentInvalidTitle" was already registered earlier in this method. This call
                // overwrites it through the indexer with the same lookup result.
                Register("QRPaymentInvalidTitle");
                Register("QRPaymentInvalidContent");
                Register("WarnBalanceTitle");
                Register("WarnBalanceContent");
                Register("ZeroBalanceTitle");
                Register("ZeroBalanceContent");
                Register("ViewCertificate");
                Register("ViewPlan");
                Register("DeletedNotifications");
                Register("ProfileNotAvailable");
                Register("NoPlanTitle");
                Register("PerSigningLowerCase");
                Register("TrustedSICCloseSigningTitle");
                Register("TrustedSICCloseSigningSubTitle");
                Register("TrustedSICConfirmCancelSignAppActionTitle");
                Register("TrustedSICConfirmCancelSignAppActionSubTitle");
                Register("CancelSigningAndContinue");
                Register("ContinueSigning");
                Register("SigningInProcess");
                Register("SigningBlockContent");
                Register("TrustedSICLogoutWhenSignTitle");
                Register("CancelSigningAndLogout");

                // These keys cover the prompts shown when signing is interrupted by hiding or
                // quitting the app. They sit with the earlier cancel-signing texts in the same
                // dictionary.
                Register("CancelSigningAndHideApp");
                Register("CancelSigningAndHideAppSubTitle");
                Register("CancelSigningAndHide");
                Register("QuitAppWhenSigningTitlle");
                Register("CancelSigningAndQuit");
                // Certificate screen: the pane's plan item, adding a certificate, its payment,
                // the histories, the notifications and the TrustedSIC sign info.
                Register("Balance");
                Register("RemainingDays");
                Register("CertificateProvider");
                Register("Package");
                Register("IAgreeToThe");
                Register("RegenerateQR");
                Register("Continue");
                Register("Refresh");
                Register("DoubleClickToViewDetail");
                Register("TrustedSICSourceApplication");
                Register("DigitalCertificate");
                Register("TrustedSICSignAlgorithm");
                Register("TrustedSICHashAlgorithm");
                Register("TrustedSICReqCreationTime");
                Register("SigningHistory");
                Register("CertificateHistory");
                Register("ConsumptionHistory");



            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, so one missing or failing key lookup
                // does not block the other mapping groups.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Registers message box titles and message bodies. Like the other mappings with their own
        /// try block, it contains its failures and lets InitText continue.
        /// </summary>
        private void MessageTextMapping()
        {
            try
            {
                // Keys are used exactly as written, including their spellings. Changing a key here
                // without the same change in the language data breaks the lookup.
                Register("MsgBoxTitleSuccess");
                Register("MsgBoxTitleWarn");
                Register("MsgBoxTitleError");
                Register("MsgSystemError");
                Register("MsgLoginWindowHelloNotAvailable");
                Register("MsgLoginWindowHelloNotSupported");
                Register("MsgLoginWindowHelloFailed");
                Register("MsgBoxWarning");
                Register("MsgBoxLoginLoadCertVNeIDFailed");
                Register("MsgBoxLoginLoadCertTrustedSICFailed");
                Register("MsgBoxLoadHisotrySignedCertFailed");
                Register("MsgBoxLoadHisotryCertFailed");
                Register("MsgBoxUpdateUserFailed");
                Register("MsgBoxUpdateUserSuccess");
                Register("MsgBoxAuthRequestTimeout");
                Register("MsgBoxPaymentRequestTimeout");
                Register("MsgBoxAuthRequestUserDenied");
                Register("SendEnvitaionTo");
                Register("MsgBoxLoadCertProfilesFailed");
                Register("MsgBoxAddCertSuccess");
                Register("MsgBoxAddCertFailed");
                Register("ResendInvitation");
                Register("MsgPaymentSuccessActivated");
                Register("MsgBoxPaymentSuccessUpgradeTo");
                Register("MsgBoxPaymentSuccessDowngradeTo");
                Register("MsgBoxPaymentSuccessSwitchedTo");
                Register("MsgPurchaseCancelled");
                Register("MsgBoxShareInfoUserDenied");
                Register("MsgBoxAddCertUserDenied");
                Register("MsgBoxLoadSigningAppName");
                Register("MsgBoxSignSuccess");
                Register("MsgBoxSignExpired");
                Register("MsgBoxSignFailed");
                Register("MsgBoxSignRejected");
                Register("MsgBoxSignLoginRequired");
                Register("MsgBoxSignNotSupportCMS");
                Register("MsgBoxSignNotSupportOffice");
                Register("MsgBoxSignNotSupportXML");
                Register("MsgBoxSignNotSupportURL");
                Register("MsgBoxSignFileCorrupted");
                Register("MsgBoxSignSupportOnlySign");
                Register("MsgBoxSignError");
                Register("MsgBoxSignReceivedRequestSign");
                Register("MsgBoxLoadBankInfoFailed");
                Register("MsgBoxGenerateQRFailed");
                Register("MsgBoxLoadInvoiceInfoFailed");
                Register("MsgBoxLoadPlanDataFailed");
                Register("MsgBoxLoadAccProfileFailed");
                Register("MsgBoxLoadListInvitationFailed");
                Register("MsgBoxSendInvitaionFailed");
                Register("MsgBoxLoadListMemberFailed");
                Register("MsgBoxSwapRoleFailed");
                Register("MsgBoxLoadListInvoiceFailed");
                Register("MsgBoxCanNoteSyncBalance");
                Register("MsgBoxCreateCompanyFailed");
                Register("MsgBoxLoadHisotryConsumeFailed");
                Register("MsgBoxCanNotAddCompanyCauseNotOwner");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Registers dialog titles. "CreateCompany" is also registered in GeneralTextMapping, and
        /// this later write holds the final value.
        /// </summary>
        private void DialogTitleTextMapping()
        {
            try
            {
                Register("SigningHistoryFilter");
                Register("SigningHistoryDetail");
                Register("CertificateHistoryFilter");
                Register("CertificateHistoryDetail");
                Register("InformationSharing");
                Register("EditInfoEnterprise");
                Register("EditMember");
                Register("ManagerMembers");
                Register("SendAnInvitation");
                Register("ManagerInvitation");
                Register("AddCertificate");
                Register("RenewCertificate");
                Register("UpdateCertificate");
                Register("EditInfoBillings");
                Register("InvoiceHistoryFilter");
                Register("InvoiceDetails");
                Register("EnterpriseInvitation");
                Register("CreateCompany");
                Register("SwapRole");
                Register("AddExtraSignature");
                Register("AddFunds");
            }
            catch (Exception ex)
            {
                // Logged here so that a failure does not stop PaymentTextMapping and
                // PlanBillingTextMapping from running.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes localized names onto the existing list items instead of rebuilding the
        /// collections, so the items keep their identity across language changes. First throws
        /// InvalidOperationException when no item has the given Id. The catch below then ends this
        /// method, and later banks keep their previous names, which are empty on the first run.
        /// </summary>
        private void PaymentTextMapping()
        {
            try
            {
                // Only Id 1 exists in PaymentMethods, so this one assignment names the whole list.
                PaymentMethods.First(x => x.Id == 1).PayMethodName = Get("PaymentMethodQRName");

                // Each Id matches the tuple with the same Item1 in the constructor. For example,
                // Id 1 with code "ACB" receives the text for "BankNameACB".
                BankInformations.First(x => x.Id == 1).BankName = Get("BankNameACB");
                BankInformations.First(x => x.Id == 2).BankName = Get("BankNameMBBank");
                BankInformations.First(x => x.Id == 3).BankName = Get("BankNameABBank");
                BankInformations.First(x => x.Id == 4).BankName = Get("BankNameAgribank");
                BankInformations.First(x => x.Id == 5).BankName = Get("BankNameBIDV");
                BankInformations.First(x => x.Id == 6).BankName = Get("BankNameHDBank");
                BankInformations.First(x => x.Id == 7).BankName = Get("BankNameHongLeongBank");
                BankInformations.First(x => x.Id == 8).BankName = Get("BankNameHSBC");
                BankInformations.First(x => x.Id == 9).BankName = Get("BankNameKienlongBank");
                BankInformations.First(x => x.Id == 10).BankName = Get("BankNameLienVietPostBank");
                BankInformations.First(x => x.Id == 11).BankName = Get("BankNameMSB");
                BankInformations.First(x => x.Id == 12).BankName = Get("BankNameOCB");
                BankInformations.First(x => x.Id == 13).BankName = Get("BankNamePublicBank");
                BankInformations.First(x => x.Id == 14).BankName = Get("BankNameSacombank");
                BankInformations.First(x => x.Id == 15).BankName = Get("BankNameSBV");
                BankInformations.First(x => x.Id == 16).BankName = Get("BankNameSCB");
                // Id 17 is skipped because no bank in the constructor list uses it. Looking it up
                // would throw.
                BankInformations.First(x => x.Id == 18).BankName = Get("BankNameSHB");
                BankInformations.First(x => x.Id == 19).BankName = Get("BankNameShinhanBank");
                BankInformations.First(x => x.Id == 20).BankName = Get("BankNameStandardCharteredBank");
                BankInformations.First(x => x.Id == 21).BankName = Get("BankNameTCB");
                BankInformations.First(x => x.Id == 22).BankName = Get("BankNameTPBank");
                BankInformations.First(x => x.Id == 23).BankName = Get("BankNameUOB");
                BankInformations.First(x => x.Id == 24).BankName = Get("BankNameVCB");
                BankInformations.First(x => x.Id == 25).BankName = Get("BankNameVIB");
                BankInformations.First(x => x.Id == 26).BankName = Get("BankNameVietCapitalBank");
                BankInformations.First(x => x.Id == 27).BankName = Get("BankNameVietinbank");
                BankInformations.First(x => x.Id == 28).BankName = Get("BankNameVPBank");

            }
            catch (Exception ex)
            {
                // A failed lookup is logged here rather than passed to InitText.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the other mappings, this method has no try block of its own. Any exception goes
        /// to InitText's catch, and since this method runs last, no later mapping is skipped.
        /// </summary>
        private void PlanBillingTextMapping()
        {
            // These two keys come before the grouped plan screen texts below. Every key in this
            // method goes into Text through the indexer, like the other groups.
            Register("PlanBillingForBusinesses");
            Register("PlanBillingForIndividual");
            // Texts of the first version's plan screens and dialogs.
            Register("AccountNumber");
            Register("Amount");
            Register("Annually");
            Register("BankName");
            Register("Beneficiary");
            Register("BillingsInformations");
            Register("ContinueToPayment");
            Register("ConvertBalanceAndBuyMoreSigns");
            Register("Date");
            Register("ExpiryDate");
            Register("Filter");
            Register("FromTheDate");
            Register("GoToDashboard");
            Register("InvoiceNumber");
            Register("NewPlan");
            Register("OldPlanCredit");
            Register("OrderSummary");
            Register("PaymentInformation");
            Register("PaymentReference");
            Register("PlanBillingsBalance");
            Register("PlanBillingsBillingHistory");
            Register("PlanBillingsChangePlan");
            Register("PlanBillingsConvertAllBalanceToSigns");
            Register("PlanBillingsConvertedSig");
            Register("PlanBillingsPlanName");
            Register("PlanBillingsSubTitleDownActiceUntil");
            Register("PlanBillingsSubTitleDownPlanName");
            Register("PlanBillingsYourPlan");
            Register("SelectPlan");
            Register("StartDate");
            Register("Status");
            Register("ToLowerCase");
            Register("TotalAmount");
            Register("TotalPay");
            Register("TotalSignatures");
            Register("PlanBillingsConfirmUpgrade");
            Register("PlanBillingsConfirmDowngrade");
            Register("PlanBillingsSwitchPlan");
            Register("PlanBillingsConfirmSwitch");
            Register("PlanBillingsCurrentPlan");
            Register("PlanBillingsUpgradePlan");
            Register("PlanBillingsSwitchToMonthlyPlan");
            Register("PlanBillingsBasicPlan");
            Register("PlanBillingsProPlan");
            Register("PlanBillingSmallPlan");
            Register("PlanBillingMediumPlan");
            Register("PlanBillingLargePlan");
            Register("PlanBillingExtraLargePlan");
            Register("PlanBillingsBusinessesPlan");
            Register("PlanBillingsIndividualPlan");
            Register("PlanBillingsPayAsSignPlan");
            Register("PlanBillingsSwitchingFrom");
            Register("PlanBillingsSubTitleUpSwitch");
            Register("PlanBillingsNotifyInfoDowngradeActiveUntil");
            Register("PlanBillingsNotifyInfoDowngradeAfterSwitch");
            Register("PlanBillingsNotifyInfoUpgrade");
            Register("PlanBillingsBillingCycle");
            Register("PlanBillingsNotifySwitchAnotherToPayAsSign");
            Register("PlanBillingIdentityVivaVNeID");
            Register("PlanBillingSignFiles");
            Register("PlanBillingsSignVivaApp");
            Register("PlanBillingsDashbodRemainingQuota");
            Register("PlanBillingSupportOnlyMail");
            Register("PlanBillingBasicMonthSubTitle");
            Register("PlanBillingProMonthSubTitle");
            Register("PlanBillingSmallSubTitle");
            Register("PlanBilliungsAPISupport");
            Register("PlanBillingSLATime");
            Register("PlanBillingMediumSubTitle");
            Register("PlanBillingLagreSubTitle");
            Register("PlanBillingsSubUserManagement");
            Register("PlanBillingSLATime2Hours");
            Register("PlanBillingExtraLagreSubTitle");
            Register("PlanBillingPayAsGoEnterpriseSubTitle");
            Register("PlanBillingPayAsGoSubTitlePrice");
            Register("PlanBillingPayAsGoEnterpriseStartingWallet");
            Register("UnlimitedUser");
            Register("PlanBillingsLoadPlanDataFail");
            Register("PlanBillingsNewPlan");
            Register("PlanPricingBankLoadListInfoFailed");
            Register("PlanBillingsTopUp");
            Register("PlanBillingCreateBillConflictMsg");
            Register("NumericalOrder");
            Register("PlanBillingsPaid");
            Register("PlanBillingsUnpaid");
            Register("PlanBillingsOverdue");

            // The second version's plan and billing screens.
            Register("Apply");
            Register("Bank");
            Register("BuyerCitizenIDNumber");
            Register("BuyerFullName");
            Register("DoubleClickToViewDetails");
            Register("InvoiceName");
            Register("Invoices");
            Register("IssueDate");
            Register("Monthly");
            Register("NameOnInvoice");
            Register("Overview");
            Register("Page");
            Register("PhoneNumber");
            Register("PlanBillingNotifyNormalToPayAsGoOkConditions");
            Register("PlanBillingNotifyPayAsGoToNormal");
            Register("PlanBillingNotifyRenewOnTime");
            Register("PlanBillingNotifyUpgrade");
            Register("PlanBillingsNextPaymentDate");
            Register("PlanBillingsPaymentDate");
            Register("PromoCode");
            Register("ReferralCode");
            Register("Renew");
            Register("SyncPlan");
            Register("Sync");
            Register("Topup");
            Register("ViewPricing");
            Register("Yearly");
        }

        /// <summary>
        /// Runs a full InitText on each language change, which clears and refills Text and renames
        /// the payment and bank items in place.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            InitText();
        }

        /// <summary>
        /// Turns a culture name into a numeric language value and saves it in the config. Only
        /// "vi-VN" gives 1066, and any other name gives 1033. For example, "fr-FR" is saved as
        /// 1033.
        /// </summary>
        private void OnCultureChanged(string cultureName)
        {
            try
            {
                // The config is read fresh on every culture change, so the save below changes only
                // the language value on what was just loaded.
                var config = GPAVCSPHelper.Instance.LoadConfig();
                // Supplies a language object with the default value when the config has none. This
                // lets the assignment below dereference it. The default is overwritten right away
                // anyway.
                if (config is not null && config.language is null)
                {
                    config.language = new VcspUtils.LangInfo { language = 1033 };
                }

                if (config is not null)
                {
                    // The null-forgiving operator relies on the step above having made language
                    // non-null. String switch cases compare ordinally and are case-sensitive, so
                    // "vi-vn" falls to the default and gives 1033.
                    config.language!.language = cultureName switch
                    {
                        "vi-VN" => 1066,
                        "en-US" => 1033,
                        _ => 1033
                    };
                }
                
                // Runs after the language value is set. It is called whether or not LoadConfig
                // returned a config.
                GPAVCSPHelper.Instance.SaveConfig(config);
            }
            catch (Exception ex)
            {
                // This handler is invoked from an event. Load or save failures are logged instead
                // of being thrown back into the code that raised the culture change.
                Logger.Error(ex);
            }
        }

    }
}
