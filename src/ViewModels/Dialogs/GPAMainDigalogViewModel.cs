/*
 * Hosts a dialog shell that holds the active child dialog view model and a localized window title
 * chosen from a dialog action. Both constructors store the action, compute the title through
 * InitilizeTitleText and subscribe to the language service, so the title is rebuilt in the new
 * language whenever it changes. NavigateToDialog records the new child and forwards it to the
 * navigation service, which does the switching. The certificate-registration title reads the
 * shared data model, so that model has to be assigned before the title is computed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;

namespace ValleVia.ViewModels.Dialogs
{
    public partial class GPAMainDigalogViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Logger named after this type without its namespace; here it only records failures while
        /// rebuilding the title.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainDigalogViewModel)));

        /// <summary>
        /// The toolkit generates a CurrentDialogViewModel property with change notification from
        /// this field; it holds the child passed to NavigateToDialog.
        /// </summary>
        [ObservableProperty]
        private GPABaseDialogViewModel currentDialogViewModel;
        [ObservableProperty]
        private GPADialogActionCertSharedDataModel _dialogSharedDataModel;
        public GPANavigationService NavigationService { get; }

        [ObservableProperty]
        private string _title;

        /// <summary>
        /// The generated IsWindowFocusWhenClose starts as true, and nothing in this class changes
        /// it.
        /// </summary>
        [ObservableProperty]
        private bool? _isWindowFocusWhenClose = true;

        /// <summary>
        /// Set once at construction and never reassigned, so each language change rebuilds the
        /// title for the same action.
        /// </summary>
        private GPAGUIEnum.DialogAction _dialogAction;

        public GPAMainDigalogViewModel(GPADialogActionCertSharedDataModel sharedContext, GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction = GPAGUIEnum.DialogAction.NONE) 
        { 
            // Assigned before InitilizeTitleText because the RIGISTER_CERTIFICATE case reads
            // ActionName from it. sharedContext must be non-null, since its DialogTitle is read
            // directly. With a non-null model, every switch case assigns Title, so this
            // DialogTitle copy is always replaced.
            this.DialogSharedDataModel = sharedContext;
            NavigationService = navigationService;
            Title = sharedContext.DialogTitle;
            _dialogAction = dialogAction;
            InitilizeTitleText();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Without a shared model, DialogSharedDataModel stays null, so RIGISTER_CERTIFICATE leaves
        /// Title null while every other action sets it.
        /// </summary>
        public GPAMainDigalogViewModel(GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction = GPAGUIEnum.DialogAction.NONE)
        {
            NavigationService = navigationService;
            _dialogAction = dialogAction;
            InitilizeTitleText();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        public void NavigateToDialog(GPABaseDialogViewModel newDialogViewModel)
        {
            // The property is set first so bindings see the new child; when NavigationService is
            // null, only this property changes.
            CurrentDialogViewModel = newDialogViewModel;
            NavigationService?.NavigateToDialog(newDialogViewModel);
        }

        private void InitilizeTitleText()
        {
            switch (_dialogAction)
            {
                case GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER:
                    Title = GPALanguagesHelper.Instance.Text["SigningHistoryFilter"];
                    break;
                case GPAGUIEnum.DialogAction.HISTORY_SIGNING_DETAIL:
                    Title = GPALanguagesHelper.Instance.Text["SigningHistoryDetail"];
                    break;
                case GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER:
                    Title = GPALanguagesHelper.Instance.Text["CertificateHistoryFilter"];
                    break;
                case GPAGUIEnum.DialogAction.HISTORY_CERT_DETAIL:
                    Title = GPALanguagesHelper.Instance.Text["CertificateHistoryDetail"];
                    break;
                case GPAGUIEnum.DialogAction.INFO_SHARING:
                    Title = GPALanguagesHelper.Instance.Text["InformationSharing"]; ;
                    break;
                case GPAGUIEnum.DialogAction.EDIT_INFO_ENTERPRISE:
                    Title = GPALanguagesHelper.Instance.Text["EditInfoEnterprise"]; 
                    break;
                case GPAGUIEnum.DialogAction.EDIT_MEMBER:
                    Title = GPALanguagesHelper.Instance.Text["EditMember"];
                    break;
                case GPAGUIEnum.DialogAction.DELETE_MEMBER:
                    Title = GPALanguagesHelper.Instance.Text["ManagerMembers"];
                    break;
                case GPAGUIEnum.DialogAction.SEND_INVITATION:
                    Title = GPALanguagesHelper.Instance.Text["SendAnInvitation"];
                    break;
                case GPAGUIEnum.DialogAction.DELETE_INVITATION:
                    Title = GPALanguagesHelper.Instance.Text["ManagerInvitation"];
                    break;
                case GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE:
                    // The nested switch runs only when a shared model exists. ActionName is parsed
                    // case-insensitively, so "renew" maps to RENEW, and a null or unknown name
                    // becomes NONE. Every branch, including the default, yields the AddCertificate
                    // text.
                    if (DialogSharedDataModel != null)
                    {
                        var action = Enum.TryParse<GPAGUIEnum.CertificateAction>(
                        DialogSharedDataModel.ActionName, true,
                        out var tempAction) ? tempAction : GPAGUIEnum.CertificateAction.NONE;
                        switch (action)
                        {
                            case GPAGUIEnum.CertificateAction.ADD:
                                Title = GPALanguagesHelper.Instance.Text["AddCertificate"];
                                break;
                            case GPAGUIEnum.CertificateAction.UPDATE:
                                Title = GPALanguagesHelper.Instance.Text["AddCertificate"];
                                break;
                            case GPAGUIEnum.CertificateAction.RENEW:
                                Title = GPALanguagesHelper.Instance.Text["AddCertificate"];
                                break;
                            default:
                                Title = GPALanguagesHelper.Instance.Text["AddCertificate"];
                                break;
                        }
                    }
                    break;
                case GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE_PAYMENT:
                    // Joins two localized strings with a dash; for example, texts "A" and "B" give
                    // "A - B".
                    Title = GPALanguagesHelper.Instance.Text["AddCertificate"] + " - " + GPALanguagesHelper.Instance.Text["Payments"];
                    break;
                case GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE_AUTH:
                    Title = GPALanguagesHelper.Instance.Text["AddCertificate"] + " - " + GPALanguagesHelper.Instance.Text["Authentication"];
                    break;
                case GPAGUIEnum.DialogAction.EIDT_BILLING_INFORMATION:
                    // From here on, a null lookup result becomes an empty title rather than null.
                    Title = GPALanguagesHelper.Instance.Text["EditInfoBillings"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.HISTORY_INVOICES_FILTER:
                    Title = GPALanguagesHelper.Instance.Text["InvoiceHistoryFilter"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.ENTERPRISE_INVITATION:
                    Title = GPALanguagesHelper.Instance.Text["EnterpriseInvitation"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.CREATE_COMPANY:
                    Title = GPALanguagesHelper.Instance.Text["CreateCompany"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.SWAP_ROLE:
                    Title = GPALanguagesHelper.Instance.Text["SwapRole"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.HISTORY_INVOICES_DETAIL:
                    Title = GPALanguagesHelper.Instance.Text["InvoiceDetails"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.ADD_EXTRA_SIGNATURES:
                    Title = GPALanguagesHelper.Instance.Text["AddExtraSignature"] ?? "";
                    break;
                case GPAGUIEnum.DialogAction.ADD_MONEY_WALLET:
                    Title = GPALanguagesHelper.Instance.Text["AddFunds"] ?? "";
                    break;
                default:
                    // Any unlisted action, including NONE, gets a fixed, unlocalized title that
                    // stays the same across language changes.
                    Title = "GoPaperless Agent";
                    break;
            }
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Exceptions are logged rather than reaching the event raiser, and the previous Title
            // stays in place.
            try
            {
                InitilizeTitleText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
