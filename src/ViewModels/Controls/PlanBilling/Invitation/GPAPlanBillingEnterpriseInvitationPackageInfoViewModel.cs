/*
 * Collects company, invoice and contact details and a purchase amount for an enterprise
 * invitation-package plan, checks them, and passes them on to the payment step. The constructor
 * copies plan flags and shared data from the parent invitation-package view model. When that
 * parent only creates a company for an existing account, the constructor also fills the form from
 * the current account. Each field's change handler marks the field as touched and raises notices
 * for computed flags such as IsReadySumit, and GetErrors hides errors for untouched fields unless
 * ForceValidateAll is set. SubmitPlanBilling writes the signature count and amount into
 * PlanBillingSharedDataModel, navigates to the payment view model and pushes this view onto
 * BackStack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Extensions.GPAEnumExtension;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAPlanBillingEnum;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation
{
    /// <summary>
    /// ViewModel for Enterprise Plan Billing Invitation Package Info view
    /// Handles user input for company info and calculates signatures/amount
    /// </summary>
    public partial class GPAPlanBillingEnterpriseInvitationPackageInfoViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Price of one signature. It divides TotalAmount into SignatureCount, sets the lowest
        /// amount OnTotalAmountTextChanged accepts, and is passed to every preset option. Example:
        /// 100000 / 3000 gives 33 signatures, because integer division drops the remainder.
        /// </summary>
        private const long DefaultAmountPerSignature = 3000;

        #region Fields

        /// <summary>
        /// Logger named after this type with its namespace removed by GPAAssemblyHelper.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterpriseInvitationPackageInfoViewModel)));

        // Service
        private readonly GPANavigationService? _navigationService;

        /// <summary>
        /// Shared plan billing state taken from the parent. SubmitPlanBilling writes the calculated
        /// signatures, amount and payment details into it and returns early while it is null.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

        /// <summary>
        /// In the company-only path this is the parent's model, and its CurrentAccount is changed
        /// in place. Otherwise SubmitPlanBilling replaces it with a new model built from the form.
        /// </summary>
        [ObservableProperty]
        private GPAAuthSharedDataModel? _authSharedDataModel;


        // View Models
        [ObservableProperty]
        private GPABaseViewModel? _rootViewModel;

        /// <summary>
        /// Set only when the constructor's parent is a GPAPlanBillingInvitationPackageViewModel,
        /// because the as-cast yields null for any other type. Back navigates to it, and both Back
        /// and SubmitPlanBilling return early while it is null.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingInvitationPackageViewModel? _parentViewModel;

        /// <summary>
        /// Keeps the payment view model that SubmitPlanBilling creates and navigates to.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel? _childViewModel;

        // Selected Plan Info
        [ObservableProperty]
        private GPAPlanInfoModel? _selectedPlanInfo;

        // Plan Type Flags
        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        /// <summary>
        /// True for every plan package except ENTERPRISE_SMALL.
        /// </summary>
        [ObservableProperty]
        private bool _isSupportAPI = false;

        /// <summary>
        /// True for ENTERPRISE_EXTRA_LARGE or for a pay-as-you-sign subscription. It is computed
        /// once in the constructor.
        /// </summary>
        [ObservableProperty]
        private bool _isSupportUnderTwoHour = false;


        /// <summary>
        /// Starts checked. IsReadySumit requires it, so unchecking disables submission through
        /// OnCheckedPolicyChanged.
        /// </summary>
        [ObservableProperty]
        private bool _checkedPolicy = true;

        /// <summary>
        /// Preset amounts. TotalAmount and both constructors call First() on this list, which
        /// throws if the list is empty.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPAAmountOption> _amountOptions = new ObservableCollection<GPAAmountOption>
        {
            new GPAAmountOption(100000, DefaultAmountPerSignature),
            new GPAAmountOption(200000, DefaultAmountPerSignature),
            new GPAAmountOption(500000, DefaultAmountPerSignature),
            new GPAAmountOption(1000000, DefaultAmountPerSignature)
        };

        /// <summary>
        /// Picking an option rewrites TotalAmountText with that amount, formatted with invariant
        /// thousands separators.
        /// </summary>
        [ObservableProperty]
        private GPAAmountOption? _selectedAmount;


        /// <summary>
        /// Free-text amount that OnTotalAmountTextChanged checks and reformats. The generated
        /// setter also raises SignatureCount and FormattedTotalAmount.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SignatureCount))]
        [NotifyPropertyChangedFor(nameof(FormattedTotalAmount))]
        private string _totalAmountText;
        /// <summary>
        /// Set by OnTotalAmountTextChanged. The constructors assign TotalAmountText, so this flag
        /// is already true once construction finishes.
        /// </summary>
        private bool _totalAmountTextTouched;


        /// <summary>
        /// True while GetInformation waits. IsInformationReady reads false during that time.
        /// </summary>
        [ObservableProperty]
        private bool _isGettingInformation = false;

        /// <summary>
        /// Shown when GetInformation rejects the tax code, and hidden again by OnTaxCodeChanged.
        /// </summary>
        [ObservableProperty]
        private bool _isShowErrorTaxCode;

        /// <summary>
        /// Holds the localized "InvalidTaxCode" text while the tax code error is shown.
        /// </summary>
        [ObservableProperty]
        private string _errorMessageTaxCode;


        /// <summary>
        /// Set by SubmitPlanBilling when ContactEmail fails the check, and cleared by
        /// OnContactEmailChanged.
        /// </summary>
        [ObservableProperty]
        private bool _isShowErrorContactEmail;

        [ObservableProperty]
        private string _errorMessageContactEmail;


        /// <summary>
        /// Must contain non-whitespace text for IsReadySumit to be true.
        /// </summary>
        [ObservableProperty]
        private string? _companyName;
        /// <summary>
        /// Each touched flag is set by the matching change handler. Until then, GetErrors returns
        /// no errors for that field unless ForceValidateAll is true.
        /// </summary>
        private bool _companyNameTouched;

        /// <summary>
        /// Counts for HasTaxCode only when it matches TaxCodeStrictRegex.
        /// </summary>
        [ObservableProperty]
        private string? _taxCode;
        private bool _taxCodeTouched;


        /// <summary>
        /// Required to be non-whitespace for IsReadySumit.
        /// </summary>
        [ObservableProperty]
        private string? _invoiceAddress;
        private bool _invoiceAddressTouched;

        /// <summary>
        /// Must pass GPAHelper.ValidateEmail for IsReadySumit.
        /// </summary>
        [ObservableProperty]
        private string? _invoiceEmail;
        private bool _invoiceEmailTouched;


        [ObservableProperty]
        private string? _contactAddress;
        private bool _contactAddressTouched;

        /// <summary>
        /// Optional: empty passes IsvalidContactEmail. It is not part of IsReadySumit and is
        /// checked only in SubmitPlanBilling.
        /// </summary>
        [ObservableProperty]
        private string? _contactEmail;
        private bool _contactEmailTouched;

        #endregion

        #region Computed Properties

        /// <summary>
        /// Total amount parsed from input, falls back to the first amount option
        /// </summary>
        public long TotalAmount
        {
            // Parses TotalAmountText after removing commas. Empty, zero, negative or unparsable
            // text falls back to the first option's amount. Example: "250,000" gives 250000, while
            // "abc" gives 100000.
            get
            {
                var cleanText = TotalAmountText.Replace(",", "");
                if (long.TryParse(cleanText, out var val) && val > 0)
                    return val;

                return AmountOptions.First().Amount;
            }
        }

        /// <summary>
        /// SignatureCount = TotalAmount / DefaultAmountPerSignature
        /// </summary>
        public long SignatureCount => TotalAmount / DefaultAmountPerSignature;

        /// <summary>
        /// Formatted total amount for display
        /// </summary>
        public string FormattedTotalAmount => $"{TotalAmount:N0}";

        /// <summary>
        /// Set from outside. When true, GetErrors reports errors for every listed field even if it
        /// is untouched.
        /// </summary>
        public bool ForceValidateAll { get; set; } = false;



        /// <summary>
        /// Whether all required information is ready to proceed (bắt buộc có taxcode)
        /// </summary>
        public bool IsInformationReady => HasTaxCode && !IsGettingInformation;

        /// <summary>
        /// Có thể sumit tạo company
        /// </summary>
        public bool IsReadySumit => HasTaxCode && IsValidCompanyName && IsvalidInvoiceAddress && IsvalidInvoiceEmail && CheckedPolicy;


        #endregion

        #region Callbacks

        /// <summary>
        /// Callback to close this view
        /// </summary>
        public Action? CloseAction { get; set; }

        #endregion


        #region Constructor

        /// <summary>
        /// Without a navigation service or parent, SubmitPlanBilling, Back and ChangePlan all
        /// return early for an instance built here.
        /// </summary>
        public GPAPlanBillingEnterpriseInvitationPackageInfoViewModel() : base()
        {
            SelectedAmount = AmountOptions.First();
            // This uses current-culture formatting. The change handler keeps only the digits and
            // rewrites the backing field in invariant format, so the text always ends as
            // "100,000".
            TotalAmountText = SelectedAmount.Amount.ToString("N0");
        }

        /// <summary>
        /// The parent supplies the plan info and shared models. Steps that read ParentViewModel
        /// must run after the cast that assigns it.
        /// </summary>
        public GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(
            GPANavigationService navigationService,
            GPABaseViewModel rootViewModel,
            GPABaseViewModel parentViewModel) : base()
        {
            SelectedAmount = AmountOptions.First();
            TotalAmountText = SelectedAmount.Amount.ToString("N0");
            _navigationService = navigationService;
            RootViewModel = rootViewModel;
            // The as-cast yields null for any other view model type, which leaves this instance
            // without a parent.
            ParentViewModel = parentViewModel as GPAPlanBillingInvitationPackageViewModel;

            if (ParentViewModel != null && ParentViewModel.SelectedPlanInfo != null)
            {
                // Pass plan info from parent
                PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
                // Pay-as-you-sign is first taken from the parent's subscription type.
                // IsSupportUnderTwoHour on the next lines uses this value.
                IsPayAsYouSignPlan = ParentViewModel.SeletcedPlanSubscriptionType == PlanSubscriptionType.PAY_AS_YOU_SIGN;
                IsSupportAPI = ParentViewModel.SelectedPlanInfo.PlanPackage != UserRoleLevel.ENTERPRISE_SMALL;
                IsSupportUnderTwoHour = ParentViewModel.SelectedPlanInfo.PlanPackage == UserRoleLevel.ENTERPRISE_EXTRA_LARGE || IsPayAsYouSignPlan;
                SelectedPlanInfo = ParentViewModel.SelectedPlanInfo;


                // Company-only path: the shared current account becomes an enterprise owner at the
                // selected plan level, and the form is filled from it. Each assignment runs its
                // change handler, which marks the field as touched.
                if (ParentViewModel.IsOnlyBusinessCreateCompany)
                {
                    AuthSharedDataModel = ParentViewModel.AuthSharedDataModel;
                    if (AuthSharedDataModel != null)
                    {
                        if (AuthSharedDataModel.CurrentAccount != null)
                        {
                            AuthSharedDataModel.CurrentAccount.UserRole = UserRole.ENTERPRISE;
                            AuthSharedDataModel.CurrentAccount.UserRoleLevel = SelectedPlanInfo?.PlanPackage;
                            AuthSharedDataModel.CurrentAccount.EnterpriseUserType = EnterpriseUserType.OWNER;

                            TaxCode = AuthSharedDataModel.CurrentAccount.TaxCode;
                            CompanyName = AuthSharedDataModel.CurrentAccount.CompanyName;
                            InvoiceEmail = AuthSharedDataModel.CurrentAccount.InvoiceEmail;
                            ContactAddress = AuthSharedDataModel.CurrentAccount.ContactAddress;
                            InvoiceAddress = AuthSharedDataModel.CurrentAccount.InvoiceAddress;


                        }
                    }
                }
            }


            // Nếu truyền view từ invitation package
            // Cần tạo mới viewModel để validate
            if (parentViewModel is GPAPlanBillingInvitationPackageViewModel invitionpackage)
            {
                // This block runs for the same parent type. It sets IsPayAsYouSignPlan again, this
                // time from PlanPackage equal to ENTERPRISE_PAY_AS_YOU_SIGN, replacing the
                // subscription-based value. IsSupportUnderTwoHour keeps the value it got from the
                // earlier check.
                PlanBillingSharedDataModel = invitionpackage.PlanBillingSharedDataModel;

                if (ParentViewModel == null)
                {
                    ParentViewModel = new GPAPlanBillingInvitationPackageViewModel();
                }
                ParentViewModel.SelectedPlanInfo = invitionpackage.SelectedPlanInfo;
                // Pass plan info from parent
                IsPayAsYouSignPlan = ParentViewModel.SelectedPlanInfo.PlanPackage == UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;

            }
            


            // Update AppModelBase to hide swap button and set title
            AppModelBase.WindowTitle = "Plans And Billing";
            // Changes the shared AppModelBase: sets the window title and hides the role swap
            // button for as long as this view is built.
            AppModelBase.IsSwapRoleButtonVisible = false;
            
        }


       


        /// <summary>
        /// Refresh SVG Logo Name
        /// </summary>
        public string? RefreshSVGLogoName { get; set; } = SvgIconName.REFESH.GetDescription();

        #endregion

        #region Validation Override

        /// <summary>
        /// Override GetErrors to suppress validation until properties are touched or ForceValidateAll is true
        /// </summary>
        public new IEnumerable GetErrors(string propertyName)
        {
            // Suppress CompanyName errors if not touched and not forcing validation
            if (propertyName == nameof(CompanyName) && !_companyNameTouched && !ForceValidateAll)
            {
                // Each branch returns an empty sequence for an untouched field, so a newly opened
                // form shows no errors. The method is declared with new, so this filtering applies
                // only to calls made through this type.
                return Enumerable.Empty<object>();
            }

            // Suppress TaxCode errors if not touched and not forcing validation
            if (propertyName == nameof(TaxCode) && !_taxCodeTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            // Suppress InvoiceAddress errors if not touched and not forcing validation
            if (propertyName == nameof(InvoiceAddress) && !_invoiceAddressTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            // Suppress InvoiceEmail errors if not touched and not forcing validation
            if (propertyName == nameof(InvoiceEmail) && !_invoiceEmailTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            // Suppress ContactAddress errors if not touched and not forcing validation
            if (propertyName == nameof(ContactAddress) && !_contactAddressTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            // Suppress ContactEmail errors if not touched and not forcing validation
            if (propertyName == nameof(ContactEmail) && !_contactEmailTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }

            // Suppress TotalAmountText errors if not touched and not forcing validation
            if (propertyName == nameof(TotalAmountText) && !_totalAmountTextTouched && !ForceValidateAll)
            {
                return Enumerable.Empty<object>();
            }
            // Touched or forced fields get the base error store, including errors added by
            // AddError in OnTotalAmountTextChanged.
            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Called by View to trigger full validation (e.g., on Submit)
        /// </summary>
        public void ValidateAllCustom()
        {
            // ValidateAllProperties runs the base validation. The handler calls below then set
            // each field's touched flag and raise the computed-flag notices without changing any
            // value.
            ValidateAllProperties();

            OnTaxCodeChanged(TaxCode);
            OnCompanyNameChanged(CompanyName);
            OnInvoiceAddressChanged(InvoiceAddress);
            OnContactAddressChanged(ContactAddress);
            OnInvoiceEmailChanged(InvoiceEmail);

            // Also trigger TotalAmount validation
            OnTotalAmountTextChanged(TotalAmountText);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Submit plan billing information
        /// </summary>
        [RelayCommand]
        public void SubmitPlanBilling()
        {
            try
            {
                // A missing dependency stops submission silently, with no log entry or message.
                if (_navigationService == null || RootViewModel == null || ParentViewModel == null || PlanBillingSharedDataModel == null)
                {
                    return;
                }
                            
                // The contact email is checked only at submit time. On failure it shows the inline
                // error and stops before any shared data is changed.
                if (!IsvalidContactEmail)
                {
                    Logger.Error("INVALID CONTACT EMAIL " + ContactEmail);
                    IsShowErrorContactEmail = true;
                    ErrorMessageContactEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"];
                    return;
                }

                // Calls base.GetErrors directly, skipping the touched filter, so any amount error
                // from OnTotalAmountTextChanged blocks submission.
                if (base.GetErrors(nameof(TotalAmountText)).Cast<object>().Any())
                {
                    Logger.Error("INVALID AMOUNT " + TotalAmountText);
                    return;
                }

                // Outside the company-only path, a new account is built from the form. The
                // company-only path already updated the parent's account in the constructor.
                if (!ParentViewModel.IsOnlyBusinessCreateCompany)
                {
                    AuthSharedDataModel = new GPAAuthSharedDataModel();
                    AuthSharedDataModel.CurrentAccount = new GPAAccountInfoModel()
                    {
                        TaxCode = TaxCode,
                        CompanyName = CompanyName,
                        InvoiceEmail = InvoiceEmail,
                        ContactAddress = ContactAddress,
                        InvoiceAddress = InvoiceAddress,
                        UserRole = UserRole.ENTERPRISE,
                        UserRoleLevel = SelectedPlanInfo?.PlanPackage
                    };
                }
               

                // Update SharedDataModel
                PlanBillingSharedDataModel.PlanInfo.SignaturesCalculated = SignatureCount;
                // Both values come from the current TotalAmountText. Example: "250,000" gives 83
                // signatures and an amount of "250,000".
                PlanBillingSharedDataModel.PlanInfo.AmountCalculated = FormattedTotalAmount;
                // The payment details are fixed literals. Only Amount depends on the form.
                PlanBillingSharedDataModel.PaymentInfoModel.BankName = "ACB";
                PlanBillingSharedDataModel.PaymentInfoModel.AccountBankNumber = "000000000000";
                PlanBillingSharedDataModel.PaymentInfoModel.Beneficiary = "SAMPLE SOLUTIONS JSC";
                PlanBillingSharedDataModel.PaymentInfoModel.Content = "ACB-SEP00000000";
                PlanBillingSharedDataModel.PaymentInfoModel.Amount = FormattedTotalAmount;

                // Navigate to payment step
                var enterprisePayment = new GPAPlanBillingEnterpriseInvitationPaymentViewModel(_navigationService, RootViewModel, this);
                // The payment view model receives this instance as its parent, and ChildViewModel
                // keeps a reference to it.
                ChildViewModel = enterprisePayment;
                _navigationService.NavigateTo(enterprisePayment);
                // Pushed after navigation so the payment view can return here.
                BackStack.Push(new BackToViewArgs(_navigationService, this));
                Logger.Info("SUBMITTED PLAN BILLING");

                // Close the selection view
                CloseAction?.Invoke();

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the command completes normally and the
                // view stays where it was.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Navigate back to plan selection or invitation package
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            try
            {
                if (_navigationService == null || ParentViewModel == null)
                {
                    return;
                }

                // Navigates to the parent first. The top BackStack entry is then popped only when
                // it targets that parent, so entries for other views stay.
                _navigationService.NavigateTo(ParentViewModel);

                if (BackStack.Count > 0)
                {
                    var previousItem = BackStack.Peek();
                    if (previousItem.ViewModelToBack == ParentViewModel)
                    {
                        BackStack.Pop();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Get company information from Tax Code (Simulated)
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task GetInformation()
        {
            try
            {
                // A tax code that fails HasTaxCode shows the inline error and leaves the other
                // fields unchanged.
                if (!HasTaxCode)
                {
                    Logger.Error("INVLAID TAX CODE " + TaxCode);

                    IsShowErrorTaxCode = true;
                    ErrorMessageTaxCode = GPALanguagesHelper.Instance.Text["InvalidTaxCode"];
                    return;
                }

                // The company fields are cleared before the wait, so they show empty while it
                // runs. Concurrent runs are allowed, and the first run to finish resets this flag
                // even while another run is still waiting.
                IsGettingInformation = true;

                // Reset fields before fetching
                CompanyName = string.Empty;
                InvoiceAddress = string.Empty;
                InvoiceEmail = string.Empty;

                // Simulated delay to fetch company info
                await Task.Delay(3000);

                // Simulated company information
                var result = new
                {
                    CompanyName = "Công ty TNHH ABC",
                    TaxCode = "1234567890",
                    InvoiceAddress = "123 Đường Nguyễn Huệ, Q.1, TP.HCM",
                    InvoiceEmail = "tnhhABC@info.example"
                };
                // After the 3-second wait, fixed values are filled in. Setting TaxCode runs
                // OnTaxCodeChanged, which hides any tax code error, and each assignment marks its
                // field as touched.
                CompanyName = result.CompanyName;
                TaxCode = result.TaxCode;
                InvoiceAddress = result.InvoiceAddress;
                InvoiceEmail = result.InvoiceEmail;
                Logger.Info("COMPANY INFORMATION HAS BEEN FILLED IN SIMULATED");
            }
            catch (Exception ex)
            {
                this.Logger.Error("GET INFO COMPANY FAILED", ex);
            }
            finally
            {
                // Runs on success and on failure. IsInformationReady is computed, so it is raised
                // by hand.
                IsGettingInformation = false;
                OnPropertyChanged(nameof(IsInformationReady));
            }
        }

        /// <summary>
        /// Change Plan - Navigate back to plan selection
        /// </summary>
        [RelayCommand]
        public void ChangePlan()
        {
            try
            {
                // The BackCommand generated from Back then runs, so changing the plan behaves
                // exactly like Back.
                if (_navigationService == null || RootViewModel == null)
                {
                    return;
                }

                // Navigate back to plan selection
                BackCommand?.Execute(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Cancel and close
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            // Closes through the callback, then awaits the loading overlay closing. BackStack and
            // navigation are left untouched.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        #endregion




        #region Is Valid

        /// <summary>
        /// Whether company name is valid
        /// </summary>
        public bool IsValidCompanyName => !string.IsNullOrWhiteSpace(CompanyName);

        /// <summary>
        /// Matches exactly 10 digits, optionally followed by a hyphen and 3 digits. Example:
        /// "0123456789" and "0123456789-001" match, while "012345678" and "0123456789-01" do not.
        /// </summary>
        [GeneratedRegex(@"^(?:\d{10}|\d{10}-\d{3})$")]
        private static partial Regex TaxCodeStrictRegex();
        /// <summary>
        /// Whether tax code is present and follows strict pattern
        /// </summary>
        public bool HasTaxCode => !string.IsNullOrWhiteSpace(TaxCode) && TaxCodeStrictRegex().IsMatch(TaxCode);

        /// <summary>
        /// Whether company  field 2 (invoice address)is valid
        /// </summary>
        public bool IsvalidInvoiceAddress => !string.IsNullOrWhiteSpace(InvoiceAddress);

        /// <summary>
        /// Whether company field3 (invoice email) is valid
        /// </summary>
        public bool IsvalidInvoiceEmail => !string.IsNullOrEmpty(InvoiceEmail) && GPAHelper.ValidateEmail(InvoiceEmail);

        /// <summary>
        /// Whether contact address is valid
        /// </summary>
        public bool IsValidContactAddress => !string.IsNullOrWhiteSpace(ContactAddress);

        /// <summary>
        /// Whether contact email is valid
        /// </summary>
        public bool IsvalidContactEmail => string.IsNullOrEmpty(ContactEmail) || GPAHelper.ValidateEmail(ContactEmail);
        #endregion



        #region OnProperty

        /// <summary>
        /// IsReadySumit is computed, so it needs this explicit notice whenever the policy box
        /// changes.
        /// </summary>
        partial void OnCheckedPolicyChanged(bool value)
        {
            OnPropertyChanged(nameof(IsReadySumit));
        }


        /// <summary>
        /// Clearing the selection to null leaves the typed amount as it is.
        /// </summary>
        partial void OnSelectedAmountChanged(GPAAmountOption? value)
        {
            if (value != null)
                TotalAmountText = value.Amount.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
        }


        partial void OnTotalAmountTextChanged(string value)
        {
            // Marks the amount as touched on every change, including the assignments made in the
            // constructor.
            _totalAmountTextTouched = true;

            // Blank text or exactly "0" after removing commas gives "Required". Text such as
            // "0,000" becomes "0000", skips this branch and fails the minimum check instead.
            if (string.IsNullOrWhiteSpace(value) || value.Replace(",", "") == "0")
            {
                AddError(nameof(TotalAmountText), "Required");
            }
            else
            {
                // Clean string to get numeric value for validation
                var cleanText = "";
                // Keeps only the digits, so any separator or minus sign is dropped. Example:
                // "1.500.000" gives 1500000, and "-5000" gives 5000.
                foreach (var c in value)
                {
                    if (char.IsDigit(c)) cleanText += c;
                }

                // TryParse fails when no digits remain or when the digits overflow a long, which
                // gives "Invalid number format".
                if (long.TryParse(cleanText, out var val))
                {
                    // Amounts below one signature's price are rejected. Example: "2,999" gives
                    // "Invalid amount", yet TotalAmount reads 2999 and SignatureCount reads 0.
                    if (val < DefaultAmountPerSignature)
                    {
                        AddError(nameof(TotalAmountText), "Invalid amount");
                    }
                    else
                    {
                        ClearErrors(nameof(TotalAmountText));
                    }
                    // Writes the backing field directly so this handler does not run again, then
                    // raises the notice by hand. Example: "250000" becomes "250,000".
                    _totalAmountText = val.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
                    OnPropertyChanged(nameof(TotalAmountText)); // Update formatting bindings
                }
                else
                {
                    AddError(nameof(TotalAmountText), "Invalid number format");
                }
            }

            // Raised even when there is an error, so the display follows TotalAmount's fallback,
            // for example 100000 for "abc".
            OnPropertyChanged(nameof(SignatureCount));
            OnPropertyChanged(nameof(FormattedTotalAmount));
        }

        partial void OnCompanyNameChanged(string? value)
        {
            // Marks the field as touched so GetErrors stops hiding its errors, and refreshes
            // IsReadySumit.
            _companyNameTouched = true;
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnTaxCodeChanged(string? value)
        {
            // Any edit hides the GetInformation error and refreshes HasTaxCode and IsReadySumit.
            _taxCodeTouched = true;
            OnPropertyChanged(nameof(HasTaxCode));
            OnPropertyChanged(nameof(IsReadySumit));
            IsShowErrorTaxCode = false;
            ErrorMessageTaxCode = string.Empty;
        }

        partial void OnInvoiceAddressChanged(string? value)
        {
            // Marks the invoice address as touched and refreshes IsReadySumit.
            _invoiceAddressTouched = true;
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnInvoiceEmailChanged(string? value)
        {
            // Marks the invoice email as touched and refreshes IsReadySumit.
            _invoiceEmailTouched = true;
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnContactAddressChanged(string? value)
        {
            // Marks the contact address as touched. IsReadySumit is raised even though it does not
            // read this field.
            _contactAddressTouched = true;
            OnPropertyChanged(nameof(ContactAddress));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnContactEmailChanged(string? value)
        {
            // Any edit hides the error set by SubmitPlanBilling until the next submission.
            _contactEmailTouched = true;
            OnPropertyChanged(nameof(ContactEmail));
            OnPropertyChanged(nameof(IsReadySumit));
            IsShowErrorContactEmail = false;
            ErrorMessageContactEmail = string.Empty;
        }

        #endregion

    }


}
