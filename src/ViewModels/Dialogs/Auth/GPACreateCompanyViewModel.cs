/*
 * Collects a company's details for a create-company dialog, fills most of them from a tax-code
 * lookup, and hands them on as a company-creation request. Each field's change handler marks the
 * field as touched and re-announces the computed readiness flags, so bindings see
 * IsInformationReady and CanExecute change. GetInformation checks the tax-code format, clears the
 * form, queries the tax-info API, copies the first exact match into the fields and derives two
 * industry values from its primary code. CreateCompanyConfirm builds a workflow request from the
 * fields and sends it to whichever recipient handles it through WeakReferenceMessenger. The host
 * wires CloseAction and OnCloseResult to learn how the dialog ended.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.TaxInfo;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.TaxInfo;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Controls.PlanBilling.Invitation;
using ValleVia.ViewModels.General.ChooseAccountType;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;
using Wpf.Ui.Controls;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Dialogs.Auth;

public partial class GPACreateCompanyViewModel : GPABaseDialogViewModel
{
    /// <summary>
    /// Both constructors assign this. Cancel checks it for null before reopening the chooser, while
    /// the confirm commands dereference it with the null-forgiving operator.
    /// </summary>
    private readonly GPANavigationService? _navigationService = null;
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACreateCompanyViewModel)));

    [ObservableProperty]
    private GPAMVVMEnum.MessageType? _messageType = GPAMVVMEnum.MessageType.NONE;

    /// <summary>
    /// The view model that opened this dialog. Cancel switches on its runtime type and may
    /// overwrite it with that view model's own parent.
    /// </summary>
    [ObservableProperty]
    private object? _parentViewModle = null;

    /// <summary>
    /// Set by GetInformation when the tax code fails the format check, and cleared on every
    /// tax-code edit.
    /// </summary>
    [ObservableProperty]
    private bool _isShowErrorTaxCode = false;

    [ObservableProperty]
    private string? _errorMessageTaxCode = string.Empty;

    /// <summary>
    /// Raised only by the confirm commands when the invoice email is invalid, and lowered again on
    /// the next edit of that email.
    /// </summary>
    [ObservableProperty]
    private bool _isShowErrorInvoiceEmail = false;

    [ObservableProperty]
    private string? _errorMessageInvoiceEmail = string.Empty;

    /// <summary>
    /// Raised only by the confirm commands when a non-empty contact email is invalid, and lowered
    /// again on the next edit.
    /// </summary>
    [ObservableProperty]
    private bool _isShowErrorContactEmail = false;

    [ObservableProperty]
    private string? _errorMessageContactEmail = string.Empty;

    [ObservableProperty]
    private string? _companyName = string.Empty;
    /// <summary>
    /// The touched flags are set on the first change and are never reset here. GetErrors reads them
    /// to hide errors on fields the user has not edited yet.
    /// </summary>
    private bool _companyNameTouched = false;
    /// <summary>
    /// HasCompanyName, IsInformationReady and CanExecute are computed properties, so they are
    /// announced here for bindings to re-evaluate.
    /// </summary>
    partial void OnCompanyNameChanged(string? value)
    {
        _companyNameTouched = true;
        OnPropertyChanged(nameof(CompanyName));
        OnPropertyChanged(nameof(HasCompanyName));
        OnPropertyChanged(nameof(IsInformationReady));
        OnPropertyChanged(nameof(CanExecute));
    }
    [ObservableProperty]
    private bool _isEnableCompanyName = true;

    [ObservableProperty]
    private string? _legalRepresentativeName = string.Empty;
    private bool _legalRepresentativeNameTouched = false;
    partial void OnLegalRepresentativeNameChanged(string? value)
    {
        _legalRepresentativeNameTouched = true;
        OnPropertyChanged(nameof(LegalRepresentativeName));
        OnPropertyChanged(nameof(IsInformationReady));
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _taxCode = string.Empty;
    private bool _taxCodeTouched = false;
    /// <summary>
    /// A new tax code makes a fetched company name stale, so the name is cleared and unlocked.
    /// Setting CompanyName also runs its handler and marks it touched. Addresses, emails and the
    /// other fetched values stay until the next GetInformation.
    /// </summary>
    partial void OnTaxCodeChanged(string? oldValue, string? newValue)
    {
        _taxCodeTouched = true;
        IsShowErrorTaxCode = false;
        ErrorMessageTaxCode = string.Empty;
        CompanyName = string.Empty;
        IsEnableCompanyName = true;
        OnPropertyChanged(nameof(CompanyName));
        OnPropertyChanged(nameof(IsEnableCompanyName));
        OnPropertyChanged(nameof(HasCompanyName));
        OnPropertyChanged(nameof(HasTaxCode));
        OnPropertyChanged(nameof(IsInformationReady));
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _invoiceAddress = string.Empty;
    private bool _invoiceAddressTouched = false;
    partial void OnInvoiceAddressChanged(string? value)
    {
        _invoiceAddressTouched = true;
        OnPropertyChanged(nameof(InvoiceAddress));
        OnPropertyChanged(nameof(HasInvoiceAddress));
        OnPropertyChanged(nameof(IsInformationReady));
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _invoiceEmail = string.Empty;
    private bool _invoiceEmailTouched = false;
    /// <summary>
    /// Hiding the error here means it reappears only when a confirm command rejects the email
    /// again.
    /// </summary>
    partial void OnInvoiceEmailChanged(string? value)
    {
        _invoiceEmailTouched = true;
        OnPropertyChanged(nameof(InvoiceEmail));
        OnPropertyChanged(nameof(IsValidInvoiceEmail));
        OnPropertyChanged(nameof(IsInformationReady));
        IsShowErrorInvoiceEmail = false;
        ErrorMessageInvoiceEmail = string.Empty;
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _contactAddress = string.Empty;
    private bool _contactAddressTouched = false;
    partial void OnContactAddressChanged(string? value)
    {
        _contactAddressTouched = true;
        OnPropertyChanged(nameof(ContactAddress));
        OnPropertyChanged(nameof(HasContactAddress));
        OnPropertyChanged(nameof(IsInformationReady));
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _contactEmail = string.Empty;
    private bool _contactEmailTouched = false;
    partial void OnContactEmailChanged(string? value)
    {
        _contactEmailTouched = true;
        OnPropertyChanged(nameof(ContactEmail));
        OnPropertyChanged(nameof(IsValidContactEmail));
        OnPropertyChanged(nameof(IsInformationReady));
        IsShowErrorContactEmail = false;
        ErrorMessageContactEmail = string.Empty;
        OnPropertyChanged(nameof(CanExecute));
    }

    [ObservableProperty]
    private string? _legalRepresentativeIdNumber = string.Empty;

    /// <summary>
    /// True while a lookup is in flight, and it forces IsInformationReady to false for that time.
    /// </summary>
    [ObservableProperty]
    private bool _isGettingInformation = false;

    /// <summary>
    /// Generates IsAllowSubmit, the second condition of CanExecute; GetInformation sets it to true
    /// at the start of every lookup that passes the format check.
    /// </summary>
    [ObservableProperty]
    private bool isAllowSubmit = true;

    /// <summary>
    /// False from the start of a lookup until its fields have been filled successfully; failed
    /// lookups leave it false.
    /// </summary>
    [ObservableProperty]
    private bool _isInformationFetched = true;

    /// <summary>
    /// Holds the tax code whose details were last filled in successfully.
    /// </summary>
    private string? _lastConfirmedTaxCode;

    [ObservableProperty]
    private string? _phoneNumber = string.Empty;

    /// <summary>
    /// Defaults to TC_BH. GetInformation sets YT_GD for the healthcare and education industry
    /// types, and the value travels in the plan-billing shared model.
    /// </summary>
    [ObservableProperty]
    private GPAAuthEnum.EnterpriseIndustry _enterpriseIndustry = GPAAuthEnum.EnterpriseIndustry.TC_BH;

    /// <summary>
    /// Picks the workflow industry string in CreateCompanyConfirm; OTHER, like any type other than
    /// healthcare or education, maps to FINANCE there.
    /// </summary>
    [ObservableProperty]
    private GPAHelperEnum.IndustryType _industryTypeHelper = GPAHelperEnum.IndustryType.OTHER;

    /// <summary>
    /// Receives CONFIRM from CreateCompanyConfirm or CANCEL from Cancel, always before CloseAction
    /// runs.
    /// </summary>
    public Action<DialogResultType>? OnCloseResult { get; set; }

    public bool HasCompanyName => !string.IsNullOrEmpty(CompanyName);

    public bool HasLegalRepresentativeName => !string.IsNullOrEmpty(LegalRepresentativeName);

    /// <summary>
    /// Format-checked rather than merely non-empty, for example "0123456789" and "0123456789-001"
    /// pass, while "12345" fails.
    /// </summary>
    public bool HasTaxCode => !string.IsNullOrEmpty(TaxCode) && TaxCodeStrictRegex.IsMatch(TaxCode);

    public bool HasInvoiceAddress => !string.IsNullOrEmpty(InvoiceAddress);

    public bool HasInvoiceEmail => !string.IsNullOrEmpty(InvoiceEmail);

    /// <summary>
    /// The invoice email is required, so an empty value is invalid, unlike the contact email.
    /// </summary>
    public bool IsValidInvoiceEmail => HasInvoiceEmail && GPAHelper.ValidateEmail(InvoiceEmail!);

    public bool HasContactAddress => !string.IsNullOrEmpty(ContactAddress);

    // Contact email is optional: empty is OK; if provided it must be valid
    public bool HasContactEmail => !string.IsNullOrWhiteSpace(ContactEmail);

    public bool IsValidContactEmail => !HasContactEmail || GPAHelper.ValidateEmail(ContactEmail!);

    // Force validation on submit (show errors even for untouched fields)
    public bool ForceValidateAll { get; set; } = false;

    /// <summary>
    /// The legal representative name and the phone number are not required. The company name counts
    /// once it is non-empty, whether fetched or typed.
    /// </summary>
    public bool IsInformationReady => HasTaxCode && !IsGettingInformation && HasCompanyName && HasContactAddress && IsValidInvoiceEmail && IsValidContactEmail && HasInvoiceAddress;

    public bool CanExecute => IsInformationReady && IsAllowSubmit;

    /// <summary>
    /// Set by the host to close the dialog window.
    /// </summary>
    public System.Action? CloseAction { get; set; }

    public GPACreateCompanyViewModel(GPANavigationService navigationService, GPAMVVMEnum.MessageType messageType)
    {
        _navigationService = navigationService;
        MessageType = messageType;
    }

    /// <summary>
    /// Used when the opener must be remembered so that Cancel can navigate back through it.
    /// </summary>
    public GPACreateCompanyViewModel(GPANavigationService navigationService, GPAMVVMEnum.MessageType messageType, object parentVM)
    {
        _navigationService = navigationService;
        MessageType = messageType;
        ParentViewModle = parentVM;
    }

    /// <summary>
    /// Suppresses base validation errors for an untouched listed field unless ForceValidateAll is
    /// set. Every other property, such as PhoneNumber, always gets the base result.
    /// </summary>
    public new System.Collections.IEnumerable? GetErrors(string? propertyName)
    {
        // Only display validation errors once the field has been touched or force validation flag set (e.g., Submit clicked)
        if (propertyName == nameof(CompanyName) && !_companyNameTouched && !ForceValidateAll)
        {
            return Enumerable.Empty<object>();
        }
        if (propertyName == nameof(TaxCode) && !_taxCodeTouched && !ForceValidateAll) return Enumerable.Empty<object>();
        if (propertyName == nameof(InvoiceAddress) && !_invoiceAddressTouched && !ForceValidateAll) return Enumerable.Empty<object>();
        if (propertyName == nameof(InvoiceEmail) && !_invoiceEmailTouched && !ForceValidateAll) return Enumerable.Empty<object>();
        if (propertyName == nameof(ContactAddress) && !_contactAddressTouched && !ForceValidateAll) return Enumerable.Empty<object>();
        if (propertyName == nameof(ContactEmail) && !_contactEmailTouched && !ForceValidateAll) return Enumerable.Empty<object>();
        if (propertyName == nameof(LegalRepresentativeName) && !_legalRepresentativeNameTouched && !ForceValidateAll) return Enumerable.Empty<object>();

        return base.GetErrors(propertyName);
    }

    /// <summary>
    /// Older confirm path: after the same checks, it navigates to the plan invitation package view
    /// in business-only mode, passing the form fields plus the personal name and number from the
    /// login's shared account. It then arranges the back stack so that going back returns to the
    /// previous screen, and closes. An exception is logged and leaves the dialog open because
    /// CloseAction is inside the try block.
    /// </summary>
    [RelayCommand]
    public void CreateCompanyConfirmBak()
    {
        try
        {
            // The invoice email is checked first, so when both emails are invalid only the invoice
            // error is shown.
            if (!IsValidInvoiceEmail)
            {
                IsShowErrorInvoiceEmail = true;
                // do not close dialog
                return;
            }
            else if (!IsValidContactEmail)
            {
                IsShowErrorContactEmail = true;
                // do not close dialog
                return;
            }

            // Blocks silently, with no message, for other gaps such as a missing address or an
            // ongoing lookup.
            if (!CanExecute) return;

            Logger.Info($"Company created: {CompanyName}");

            // Captured before NavigateTo changes the shared current view model, so the empty-stack
            // entry below returns to the screen that was showing.
            var parent = GPAMainViewModel.SharedCurrentViewModel;
            var planBillingSharedModel = new GPAPlanBillingSharedDataModel
            {
                BankInfos = GPALanguagesHelper.Instance.BankInformations,
                SelectedBank = GPALanguagesHelper.Instance.BankInformations.FirstOrDefault(),
                PlanInfo = GPAHelper.PlanInfoGenerator(GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE),
                PaymentMethods = GPALanguagesHelper.Instance.PaymentMethods,
                SelectedPaymentMethod = GPALanguagesHelper.Instance.PaymentMethods.FirstOrDefault()
            };

            GPAPlanBillingInvitationPackageViewModel? createBusinessPlanViewModel = new(_navigationService!, planBillingSharedModel, GPAMainViewModel.SharedCurrentViewModel)
            {
                IsOnlyBusinessCreateCompany = true,
                SeletcedPlanSubscriptionType = GPAPlanBillingEnum.PlanSubscriptionType.BUSINESS,
                AuthSharedDataModel = new GPAAuthSharedDataModel
                {
                    CurrentAccount = new()
                    {
                        TaxCode = this.TaxCode,
                        CompanyName = this.CompanyName,
                        InvoiceEmail = this.InvoiceEmail,
                        ContactAddress = this.ContactAddress,
                        InvoiceAddress = this.InvoiceAddress,
                        PersonalName = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.PersonalName,
                        PersonalNumber = GPAMainLoginViewModel.SharedAuthDataModel?.CurrentAccount?.PersonalNumber
                    }
                }
            };

            _navigationService!.NavigateTo(createBusinessPlanViewModel);

            // If BackStack is a Stack<T>, enumeration runs top to bottom, so Last is the oldest
            // entry. For example, bottom A, B, top C gives Peek C and Last A, so A is pushed and
            // then C, leaving C on top and A under it. With a single entry, that entry is pushed
            // once more.
            if (GPABaseViewModel.BackStack.Count > 0)
            {
                GPABaseViewModel.BackToViewArgs? backStackLastItem = GPABaseViewModel.BackStack.Peek();
                GPABaseViewModel.BackToViewArgs? backLastItem = GPABaseViewModel.BackStack.Last();
                if (backStackLastItem != backLastItem)
                {
                    GPABaseViewModel.BackStack.Push(backLastItem);
                    GPABaseViewModel.BackStack.Push(backStackLastItem);
                }
                else
                {
                    GPABaseViewModel.BackStack.Push(backLastItem);
                }
            }
            else
            {
                // The Go back to before view when back stack is empty
                GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService!, parent));
            }

            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Validates, builds the company-creation workflow request and publishes it together with the
    /// new-plan shared data, then closes the dialog.
    /// </summary>
    [RelayCommand]
    public void CreateCompanyConfirm()
    {
        try
        {
            if (!IsValidInvoiceEmail)
            {
                IsShowErrorInvoiceEmail = true;
                return;
            }
            else if (!IsValidContactEmail)
            {
                IsShowErrorContactEmail = true;
                return;
            }

            if (!CanExecute) return;

            // Splits the representative's full name; UserLastName below becomes the middle name
            // and surname joined by a single space.
            GPAHelper.HumanNameParse(LegalRepresentativeName ?? string.Empty, out string? givenName, out string? middleName, out string? surName);

            Logger.Info($"COMPANY NAME TO CREATE {CompanyName}");
            // The user email falls back to the invoice email when no contact email was given. The
            // password is 24 random bytes from the cryptographic generator, Base64-encoded into 32
            // characters, because 24 bytes make 8 groups of 4 characters with no padding.
            GPAWorkflowCreateCompanyDataReq wfCreateCompanyReq = new()
            {
                TaxCode = TaxCode,
                UserEmail = string.IsNullOrEmpty(ContactEmail) ? InvoiceEmail : ContactEmail,
                UserPassword = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)),
                UserFirstName = givenName,
                UserLastName = $"{middleName} {surName}",
                EnterpriseName = CompanyName,
                ContactAddress = ContactAddress,
                ContactEmail = ContactEmail,
                InvoiceAddress = InvoiceAddress,
                InvoiceEmail = InvoiceEmail,
                MobileNumber = PhoneNumber?.Replace(" ", string.Empty).Trim() ?? string.Empty,
                OwnerIdNumber = LegalRepresentativeIdNumber ?? string.Empty,
                CitizenId = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid ?? string.Empty
            };

            // Only healthcare and education have their own workflow value; every other industry
            // type is sent as FINANCE.
            switch (IndustryTypeHelper)
            {
                case GPAHelperEnum.IndustryType.HEALTHCARE:
                    wfCreateCompanyReq.IndustryType = GPAAPIConstants.WorkflowEndpoints.IndustryType.HEALTHCARE.GetDescription();
                    break;
                case GPAHelperEnum.IndustryType.EDUCATION:
                    wfCreateCompanyReq.IndustryType = GPAAPIConstants.WorkflowEndpoints.IndustryType.EDUCATION.GetDescription();
                    break;
                default:
                    wfCreateCompanyReq.IndustryType = GPAAPIConstants.WorkflowEndpoints.IndustryType.FINANCE.GetDescription();
                    break;
            }

            var sharedDataModel = new GPAPlanBillingSharedDataV2Model
            {
                PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.NEW,
                EnterpriseIndustry = this.EnterpriseIndustry,
                WorkflowCreateCompanyDataReq = wfCreateCompanyReq
            };
            // WeakReferenceMessenger runs registered recipients synchronously, so any handling of
            // this message finishes before the dialog is closed in the finally block.
            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CREATE_COMPANY_AND_BUY_NEW_PLAN_ENTERPRISE, sharedDataModel));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        finally
        {
            // Runs however the try block ends, including the early returns and a caught exception,
            // reporting CONFIRM and then closing.
            OnCloseResult?.Invoke(DialogResultType.CONFIRM);
            CloseAction?.Invoke();
        }
    }

    /// <summary>
    /// Reports CANCEL and closes this dialog. When it was opened from the buy-plan list view whose
    /// own parent is the account-type chooser, it then reopens that chooser in a new modal dialog.
    /// </summary>
    [RelayCommand]
    public async Task Cancel()
    {
        OnCloseResult?.Invoke(DialogResultType.CANCEL);
        CloseAction?.Invoke();
        if (_navigationService != null)
        {
            switch (ParentViewModle)
            {
                case GPAListViewAccountTypeBuyPlanViewModel listViewAccountTypeBuyPlanViewModel:
                    ParentViewModle = listViewAccountTypeBuyPlanViewModel.ParentViewModel;
                    switch (ParentViewModle)
                    {
                        case GPAChooseAccountTypeViewModel chooseAccountTypeViewModel:

                            // A fresh dialog shell hosts the existing chooser view model, so its
                            // state is shown again as it was.
                            GPAMainDigalogViewModel mainDialogVM = new(_navigationService, DialogAction.NONE);
                            GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                            {
                                DataContext = mainDialogVM,
                                Owner = System.Windows.Application.Current.MainWindow
                            };
                            generalDialog.TitleBar.ShowClose = true;

                            // Lets the chooser close the new shell itself. ShowDialog below blocks
                            // until that happens, so CloseLoadingAsync runs only afterwards.
                            chooseAccountTypeViewModel.CloseAction = () => generalDialog.Close();
                            mainDialogVM.NavigateToDialog(chooseAccountTypeViewModel);

                            generalDialog.ShowDialog();

                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }

        await GPAHelper.CloseLoadingAsync();
    }

    /// <summary>
    /// Concurrent runs are allowed, so overlapping lookups can each write the fields, and the one
    /// that finishes last leaves its values.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task GetInformation()
    {
        try
        {
            string? msgGetTaxInfoFailed = GPALanguagesHelper.Instance.Text["LoadTaxInfoFailed"];
            // A bad format only raises the tax-code error. The form is not cleared, and the
            // finally block still refreshes the flags.
            if (!HasTaxCode)
            {
                Logger.Error("INVLAID TAX CODE " + TaxCode);
                IsShowErrorTaxCode = true;
                ErrorMessageTaxCode = GPALanguagesHelper.Instance.Text["InvalidTaxCode"];
                return;
            }

            // IsGettingInformation makes IsInformationReady false until the finally block, and the
            // company name stays locked while the lookup runs.
            IsAllowSubmit = true;
            IsGettingInformation = true;
            IsInformationFetched = false;
            IsEnableCompanyName = false;

            // Reset previously fetched values
            CompanyName = string.Empty;
            // Each assignment runs its change handler, so these fields count as touched from here
            // on and GetErrors starts reporting on them.
            InvoiceAddress = string.Empty;
            ContactAddress = string.Empty;
            InvoiceEmail = string.Empty;
            ContactEmail = string.Empty;
            LegalRepresentativeName = string.Empty;
            PhoneNumber = string.Empty;
            LegalRepresentativeIdNumber = string.Empty;

            // HasTaxCode has already passed, so TaxCode is non-null here and the empty fallback is
            // not used.
            GPATaxInfoDataResp? respGetTaxInfo = await API.GPAAPIManagement.TaxInfo.Instance.GetTaxInfoAsync(TaxCode ?? string.Empty);
            if (respGetTaxInfo == null)
            {
                Logger.Error("GET TAX INFO RESP IS NULL");
                GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                return;
            }
            else
            {
                // A failed response flagged with IsExpiredRefreshToken skips the hint and
                // continues to the list checks below.
                if (!respGetTaxInfo.IsSuccess)
                {
                    if (!respGetTaxInfo.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                        return;
                    }
                }
            }

            // Every failure path returns with the form left cleared and IsInformationFetched still
            // false.
            if (respGetTaxInfo.TaxInformations.Count == 0)
            {
                Logger.Error("LIST DATA TAX INFO IS EMPTY");
                GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                return;
            }

            // Needs an exact, case-sensitive match, so a lookup for "0123456789" ignores an entry
            // for "0123456789-001".
            GPATaxInfoDataObj? taxInfoData = respGetTaxInfo.TaxInformations.FirstOrDefault(t => !string.IsNullOrEmpty(t.CompanyInfo?.TaxCode) && string.Equals(t.CompanyInfo?.TaxCode, this.TaxCode));
            if (taxInfoData == null)
            {
                Logger.Error($"NOT FOUND {TaxCode} IN LIST TAX INFO DATA");
                GPAHelper.ShowHintSystemtray(msgGetTaxInfoFailed!, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                return;
            }

            // A fetched official name locks the field. When there is none, the user must type the
            // name for HasCompanyName to pass.
            CompanyName = taxInfoData?.CompanyInfo?.OfficialName;
            if (!string.IsNullOrEmpty(CompanyName))
            {
                IsEnableCompanyName = false;
            }
            else
            {
                IsEnableCompanyName = true;
            }

            // The single company address fills both the invoice and the contact address. The
            // contact email is left empty, which IsValidContactEmail accepts.
            InvoiceAddress = taxInfoData?.CompanyInfo?.Address;
            ContactAddress = taxInfoData?.CompanyInfo?.Address;
            InvoiceEmail = taxInfoData?.CompanyInfo?.Email;
            LegalRepresentativeName = taxInfoData?.LegalInfo?.FullName;
            // Spaces and dots are removed, for example "028 3.456.789" becomes "0283456789".
            PhoneNumber = taxInfoData?.CompanyInfo?.Phone?.Replace(" ", string.Empty).Replace(".", string.Empty).Trim() ?? string.Empty;
            LegalRepresentativeIdNumber = taxInfoData?.LegalInfo?.IdCardNumber?.Replace(" ", string.Empty).Replace(".", string.Empty).Trim() ?? string.Empty;
            var primaryCode = taxInfoData?.GetPrimaryIndustryCode ?? string.Empty;

            // An empty primary code is still passed on, and the helper decides the industry type
            // from it.
            IndustryTypeHelper = GPAHelper.GetIndustryEnterprise(primaryCode);
            Logger.Warn($"TAX CODE {TaxCode} INDUSTRY TYPE ({IndustryTypeHelper})");

            // Must stay in line with the switch in CreateCompanyConfirm: the two industry types
            // that get their own workflow value here map to YT_GD, and all the others map to
            // TC_BH.
            EnterpriseIndustry = IndustryTypeHelper switch
            {
                GPAHelperEnum.IndustryType.HEALTHCARE
                or GPAHelperEnum.IndustryType.EDUCATION => GPAAuthEnum.EnterpriseIndustry.YT_GD,

                _ => GPAAuthEnum.EnterpriseIndustry.TC_BH
            };
            IsInformationFetched = true; // Mark as fetched after success
            _lastConfirmedTaxCode = TaxCode;
        }
        catch (Exception ex)
        {
            Logger.Error($"GET INFO COMPANY FAILED", ex);
        }
        finally
        {
            // Reopens the company name for typing after any failed or empty lookup. The computed
            // flags are announced because the flags changed here do not announce them on their
            // own.
            IsGettingInformation = false;
            if (string.IsNullOrEmpty(CompanyName))
            {
                IsEnableCompanyName = true;
            }
            OnPropertyChanged(nameof(IsInformationReady));
            OnPropertyChanged(nameof(IsAllowSubmit));
            OnPropertyChanged(nameof(CanExecute));
        }
    }

    /// <summary>
    /// No resources of its own are released; base.Dispose runs in the finally block in every case.
    /// </summary>
    public override void Dispose()
    {
        try
        {

        }
        catch (Exception ex)
        {
            Logger.Error("DISPOSE FAILED CAUSE", ex);
        }
        finally
        {
            base.Dispose();
        }
    }

    /// <summary>
    /// Anchored at both ends: exactly 10 digits, 10 digits followed by a hyphen and 3 digits, or 12
    /// ASCII letters and digits.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex TaxCodeStrictRegex = new(@"^(?:\d{10}|\d{10}-\d{3}|[A-Za-z0-9]{12})$");
}
