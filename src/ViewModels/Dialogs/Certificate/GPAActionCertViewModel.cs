/*
 * Drives a dialog where the signed-in user confirms a certificate action, showing their personal
 * number and name and enabling the action once a policy is checked and a provider and package are
 * chosen. Payment closes this dialog, then opens a modal general dialog hosting either a payment
 * view, when the package has a price above zero, or an authentication view, when it is free. If
 * the authentication view reports CANCEL, the registration is cancelled through the workflow API
 * using that view's session id, behind a loading indicator. The creator supplies CloseAction and
 * OnCloseResult, which CancelActionCert calls in that result-then-close order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Configurations.Api;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;

namespace ValleVia.ViewModels.Dialogs.Certificate;

public partial class GPAActionCertViewModel : GPABaseDialogViewModel
{
    /// <summary>
    /// Logger name is the type name with its namespace removed.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAActionCertViewModel)));
    //NAVIGATION
    private readonly GPANavigationService _navigationService;
    private readonly GPAWebBrowserHelper _webBrowserHelper = GPAWebBrowserHelper.Instance;
    //MAIN DIALOG MODEL
    [ObservableProperty]
    private GPAMainDigalogViewModel _parentVM;
    [ObservableProperty]
    private GPADialogActionCertSharedDataModel _dialogAddCertSharedDataModel;

    //VIEW MODEL
    //CHECK
    [ObservableProperty]
    private bool? _checkedPolicy = false;
    //INPUT
    [ObservableProperty]
    private string? _personalNumber;
    [ObservableProperty]
    private string? _personalName;
    //ENABLE ACTION
    [ObservableProperty]
    private bool? _canAction = false;
    //CLOSE DIALOG
    public Action<GPAGUIEnum.DialogResultType>? OnCloseResult { get; set; }
    public Action CloseAction { get; set; }
    /// <summary>
    /// CanAction is computed once here from the initial state; later changes come through the two
    /// change hooks below.
    /// </summary>
    public GPAActionCertViewModel(GPANavigationService navigationService
        , GPADialogActionCertSharedDataModel sharedDataModel) : base()
    {
        _navigationService = navigationService;
        // Assigning through the generated property fires OnDialogAddCertSharedDataModelChanged,
        // which subscribes to the model's package changes.
        DialogAddCertSharedDataModel = sharedDataModel;

        PersonalNumber = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.PersonalNumber;
        PersonalName = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.FullName;

        // CheckedPolicy starts as false, so CanAction is false until the policy is checked and a
        // provider and its package are set.
        CanAction = CheckedPolicy.Value && !string.IsNullOrEmpty(DialogAddCertSharedDataModel?.SelectedCertificateProviderName) && DialogAddCertSharedDataModel?.SelectedCertificatePackage != null;
    }

    /// <summary>
    /// Unlike the other constructor, this one leaves CanAction at its initial false until the
    /// policy checkbox changes, and sets _parentVM directly, so no property change is raised for
    /// it.
    /// </summary>
    public GPAActionCertViewModel(GPANavigationService nav
        , GPADialogActionCertSharedDataModel model
        , GPAMainDigalogViewModel parentVM) : base()
    {
        _navigationService = nav;
        DialogAddCertSharedDataModel = model;
        _parentVM = parentVM;

        PersonalNumber = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.PersonalNumber;
        PersonalName = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.FullName;
    }

    // A package chosen (or cleared) after the policy recomputes CanAction too.
    partial void OnDialogAddCertSharedDataModelChanged(GPADialogActionCertSharedDataModel value)
    {
        // Only SelectedCertificatePackage changes are handled; they reuse OnCheckedPolicyChanged
        // with the current checkbox state to recompute CanAction.
        if (value != null) value.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(value.SelectedCertificatePackage)) OnCheckedPolicyChanged(CheckedPolicy); };
    }

    partial void OnCheckedPolicyChanged(bool? value)
    {
        // A null checkbox value leaves CanAction as it was.
        if (value.HasValue)
        {
            // Example: policy checked, provider name set, package null gives false; choosing a
            // package then fires the handler above and makes it true.
            CanAction = CheckedPolicy.Value && !string.IsNullOrEmpty(DialogAddCertSharedDataModel?.SelectedCertificateProviderName) && DialogAddCertSharedDataModel?.SelectedCertificatePackage != null;
        }
    }

    [RelayCommand]
    public async Task Payment()
    {
        try
        {
            // This dialog is closed first, so the next modal dialog replaces it rather than
            // stacking on it.
            CloseAction?.Invoke();
            if (_navigationService != null && DialogAddCertSharedDataModel != null)
            {
                // A null package only logs an error and opens nothing; otherwise TotalPrice above
                // zero picks the payment path, and zero or below picks the free authentication
                // path.
                if (DialogAddCertSharedDataModel.SelectedCertificatePackage != null)
                {
                    //IF PRICE IS EXIST SHOW PAYMENT PAGE
                    if (DialogAddCertSharedDataModel.SelectedCertificatePackage.TotalPrice > 0)
                    {
                        //CONTINUE SHOW PAY VIEW
                        GPAMainDigalogViewModel mainDialogVM = new(DialogAddCertSharedDataModel
                            , _navigationService
                            , GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE_PAYMENT);
                        DialogModelBase.WindowTitle = "Register Certificate";

                        // Owned by the main window; ShowDialog below blocks until this dialog
                        // closes.
                        GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService()) { DataContext = mainDialogVM, Owner = Application.Current.MainWindow };
                        
                        GPAPaymentSharedDataModel paymentSharedDataModel = new()
                        {
                            DialogAddCertSharedDataModel = DialogAddCertSharedDataModel
                            , MessageType = GPAMVVMEnum.MessageType.PAYMENT_ACTION_CERTIFICATE
                        };
                        // On the payment path no result is captured; the payment view only closes
                        // the general dialog.
                        GPAPaymentViewModel bankPaymentVM = new(_navigationService, paymentSharedDataModel)
                        { CloseAction = () => generalDialog.Close() };
                        // Navigation happens before ShowDialog so the hosted view is in place when
                        // the window appears.
                        mainDialogVM.NavigateToDialog(bankPaymentVM);
                        generalDialog.ShowDialog();
                    }
                    else//NO NEED TO PAY - FREE
                    {
                        //CONTINUE SHOW AUTHEN VIEW
                        GPAMainDigalogViewModel mainDialogVM = new(DialogAddCertSharedDataModel
                            , _navigationService
                            , GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE_AUTH);
                        DialogModelBase.WindowTitle = "Register Certificate";

                        GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService()) { DataContext = mainDialogVM, Owner = Application.Current.MainWindow };
                        // Stays NONE unless the authentication view reports a result; results
                        // other than CANCEL need no follow-up here.
                        GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                        GPAAuthenCertViewModel authenCertVM = new (_navigationService, DialogAddCertSharedDataModel)
                        {
                            CloseAction = () => generalDialog.Close()
                            , OnCloseResult = r =>
                            {
                                // Written by the callback while ShowDialog is blocking and read
                                // after it returns.
                                dialogResultType = r;
                            }
                        };
                        mainDialogVM.NavigateToDialog(authenCertVM);
                        generalDialog.ShowDialog();
                        switch (dialogResultType)
                        {
                            case GPAGUIEnum.DialogResultType.CANCEL:
                                // The finally hides the loading indicator even if the cancel call
                                // throws; that exception then reaches the outer catch.
                                await GPAHelper.ShowLoadingAsync();
                                try { await Workflow.Instance.CancelRegisterCertificateAsync(authenCertVM.SessionIdAddCert); }
                                finally { await GPAHelper.CloseLoadingAsync(); }
                                break;
                        }
                    }
                }
                else
                {
                    Logger.Error("SELECTED CERT PROFILE IS NULL");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ADD ACTION_CERTIFICATE PAY AUTH FAILED", ex);
            // Hides the loading indicator in case the failure happened while it was shown.
            await GPAHelper.CloseLoadingAsync();
        }
    }

    [RelayCommand]
    public void CancelActionCert()
    {
        // The result is reported before closing, so a caller reading it after its own ShowDialog
        // returns sees CANCEL.
        OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CANCEL);
        CloseAction?.Invoke();
    }

    [RelayCommand]
    public async Task TermsOfServiceLink()
    {
        try
        {
            // The configured URL is the default; it is replaced only when the API returns a
            // MOBILE_ID entry with a non-empty URL.
            string termsOfServiceUrl = GPAAPIConfigurations.Instance.TermsOfPolicyUrl;
            GPAWorkflowTermsDataResp respGetTemrs = await Workflow.Instance.GetTermsOfServiceAsync(false);
            if (respGetTemrs != null)
            {
                if (respGetTemrs.TermsOfService != null && respGetTemrs.TermsOfService.Count > 0)
                {
                    // If several entries match, the first one is used.
                    GPAWorkflowTermsDataObj terms = respGetTemrs.TermsOfService.FirstOrDefault(t => t.NameConvertedEnum == TermsProviderName.MOBILE_ID);
                    if (terms != null)
                    {
                        Logger.Debug($"TERMS URL FROM API\n{terms.TermsOfServiceUrl}");
                        if (!string.IsNullOrEmpty(terms.TermsOfServiceUrl))
                        {
                            termsOfServiceUrl = terms.TermsOfServiceUrl;
                        }
                    }
                }
            }
            // Reached with the configured URL whenever the response, its list or the matching
            // entry is missing.
            GPAWebBrowserHelper.Instance.OpenUrl(termsOfServiceUrl);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            // On any failure no page is opened; the error is logged and a system tray hint is
            // shown.
            GPAHelper.ShowHintErrorBaseSystemtray(5000);
        }
    }

    public override void Dispose()
    {
        try
        {
            //WHEN DIALOG IS INVISIBLE
        }
        catch (Exception ex)
        {
            Logger.Error("DISPOSE FAILED CAUSE", ex);
        }
        finally
        {
            // Base disposal runs in finally so it happens even if the cleanup above throws.
            base.Dispose();
        }
    }
}
