/*
 * Backs an enterprise plan billing form that collects an amount to prepay plus company invoice
 * details, then passes the totals to a payment view model. The constructor copies the account's
 * details and the current and target plans from the root and parent view models, and sets the plan
 * flags. It then builds the notice texts. Each field's change hook marks the field as touched and
 * refreshes the submit readiness flag. GetErrors hides a field's errors until that field is
 * touched or ForceValidateAll is set. The submit commands write the results into the shared plan
 * billing model and navigate through the shared back stack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling.Invitation;
using ValleVia.ViewModels.General;
using Microsoft.IdentityModel.Tokens;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBilling.Enterprise
{
    public partial class GPAPlanBillingEnterprisePackageInfoViewModel : GPABaseViewModel
    {
        /// <summary>
        /// The logger is named after this type, with its namespace removed.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePackageInfoViewModel)));
        /// <summary>
        /// This constant is the minimum accepted amount and the per-signature price given to each
        /// preset option. The constant below, of equal value, is the divisor in SignatureCount.
        /// </summary>
        private const long DEFAULT_AMOUNT_PER_SIGNATURE = 3000;
        private const long DefaultAmountPerSignature = 3000;
        private readonly GPANavigationService _navigationService;


        #region Observable Properties

        [ObservableProperty]
        public partial GPAPlanBillingSharedDataModel? PlanBillingSharedDataModel { get; set; }

        [ObservableProperty]
        public partial GPAAuthSharedDataModel? AuthSharedDataModel { get; set; }

        [ObservableProperty]
        public partial GPABaseViewModel? RootViewModel { get; set; }

        [ObservableProperty]
        public partial GPAPlanBillingEnterprisePackageViewModel? ParentViewModel { get; set; }

        [ObservableProperty]
        public partial GPABaseViewModel? ChildViewModel { get; set; }

        [ObservableProperty]
        public partial GPAPlanInfoModel? SelectedPlanInfo { get; set; }

        [ObservableProperty]
        public partial GPAPlanInfoModel? TargetPlanInfo { get; set; }

        [ObservableProperty]
        public partial bool? IsDowngrade { get; set; } = false;

        [ObservableProperty]
        public partial bool? IsSwitchPayAsSignToOtherGrade { get; set; } = false;

        public string RefreshSVGLogoName { get; set; } = Enums.GPAGUIEnum.SvgIconName.REFESH.GetDescription()!;

        [ObservableProperty]
        public partial string? TextNotifyInfoUpDownSwitchGrade { get; set; }

        [ObservableProperty]
        public partial bool IsPayAsYouSignPlan { get; set; } = false;

        [ObservableProperty]
        public partial bool IsSupportAPI { get; set; } = false;

        [ObservableProperty]
        public partial string? TextNotifyInfoPayAsSignToAnotherGrade { get; set; }

        [ObservableProperty]
        public partial bool? IsShowSwitchPayAsSignToOtherGradeZeroAmount { get; set; } = false;

        [ObservableProperty]
        public partial string? TextNotifyInfoPayAsSignToOtherGradeZero { get; set; }

        [ObservableProperty]
        public partial bool IsSupportUnderTwoHour { get; set; } = false;

        [ObservableProperty]
        public partial bool IsPayAsYouSignPlanTarget { get; set; } = false;

        /// <summary>
        /// These are the preset amounts. The first one is the default selection and also the
        /// fallback whenever the typed amount cannot be used.
        /// </summary>
        [ObservableProperty]
        public partial ObservableCollection<GPAAmountOption> AmountOptions { get; set; } = new()
        {
            new GPAAmountOption(100_000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(200_000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(500_000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(1_000_000, DEFAULT_AMOUNT_PER_SIGNATURE)
        };

        /// <summary>
        /// Changing the selection rewrites TotalAmountText through OnSelectedAmountChanged, so
        /// picking a preset also fills in the text box.
        /// </summary>
        [ObservableProperty]
        public partial GPAAmountOption SelectedAmount { get; set; }

        /// <summary>
        /// A generated TotalAmountText property wraps this field. OnTotalAmountTextChanged
        /// validates it and reformats it.
        /// </summary>
        [NotifyPropertyChangedFor(nameof(SignatureCount))]
        [NotifyPropertyChangedFor(nameof(FormattedTotalAmount))]
        [ObservableProperty]
        private string _totalAmountText;

        /// <summary>
        /// Each touched flag is set by its field's change hook. Until a flag is set, GetErrors
        /// reports no errors for that field unless ForceValidateAll is on.
        /// </summary>
        private bool _totalAmountTextTouched = false;

        [ObservableProperty]
        public partial bool CheckedPolicy { get; set; } = true;

        [ObservableProperty]
        public partial bool IsShowErrorContactEmail { get; set; }

        [ObservableProperty]
        public partial string? ErrorMessageContactEmail { get; set; }

        [ObservableProperty]
        public partial string? CompanyName { get; set; }

        private bool _companyNameTouched = false;

        [ObservableProperty]
        public partial string? TaxCode { get; set; }

        private bool _taxCodeTouched = false;

        [ObservableProperty]
        public partial string? InvoiceAddress { get; set; }

        private bool _invoiceAddressTouched = false;

        [ObservableProperty]
        public partial string? InvoiceEmail { get; set; }

        private bool _invoiceEmailTouched = false;

        [ObservableProperty]
        public partial string? ContactAddress { get; set; }

        private bool _contactAddressTouched = false;

        [ObservableProperty]
        public partial string? ContactEmail { get; set; }

        private bool _contactEmailTouched = false;

        /// <summary>
        /// Changing this does not notify IsInformationReady. GetInformation raises that
        /// notification itself when it finishes.
        /// </summary>
        [ObservableProperty]
        public partial bool IsGettingInformation { get; set; } = false;
        #endregion

        #region Properties

        /// <summary>
        /// Falls back to the first preset when the text is empty, cannot be parsed, or is zero or
        /// less.
        /// </summary>
        public long TotalAmount 
        {
            get
            {
                // Commas are removed before parsing, so "12,500" becomes 12500. Any other
                // non-digit character makes the parse fail and the fallback is used.
                var normalized = TotalAmountText.Replace(",", "");
                if (long.TryParse(normalized, out long amount) && amount > 0)
                    return amount;
                return AmountOptions.First().Amount;
            }
        }
        
        /// <summary>
        /// This uses integer division: 12,500 / 3,000 gives 4 signatures, and the 100,000 fallback
        /// gives 33.
        /// </summary>
        public long SignatureCount => TotalAmount / DefaultAmountPerSignature;
        
        /// <summary>
        /// With no culture given, N0 formats using the current culture. TotalAmountText is
        /// formatted with the invariant culture.
        /// </summary>
        public string FormattedTotalAmount => $"{TotalAmount:N0}";

        public Action? CloseAction { get; set; }

        public bool IsValidCompanyName => !string.IsNullOrWhiteSpace(CompanyName);
        public bool HasTaxCode => !string.IsNullOrWhiteSpace(TaxCode);
        public bool IsvalidInvoiceAddress => !string.IsNullOrWhiteSpace(InvoiceAddress);
        /// <summary>
        /// The invoice email is required and must pass the email check.
        /// </summary>
        public bool IsvalidInvoiceEmail => !string.IsNullOrEmpty(InvoiceEmail) && GPAHelper.ValidateEmail(InvoiceEmail);
        public bool IsValidContactAddress => !string.IsNullOrWhiteSpace(ContactAddress);
        /// <summary>
        /// The contact email is optional: an empty value counts as valid.
        /// </summary>
        public bool IsvalidContactEmail => string.IsNullOrEmpty(ContactEmail) || GPAHelper.ValidateEmail(ContactEmail);

        /// <summary>
        /// Setting this makes GetErrors report errors for untouched fields too.
        /// </summary>
        public bool ForceValidateAll { get; set; } = false;
        public bool IsInformationReady => HasTaxCode && !IsGettingInformation;

        /// <summary>
        /// This flag covers the tax code, company name, invoice address, invoice email and policy
        /// checkbox. The contact fields and the amount are checked only when SubmitPlanBilling
        /// runs.
        /// </summary>
        public bool IsReadySumit => HasTaxCode
            && IsValidCompanyName
            && IsvalidInvoiceAddress
            && IsvalidInvoiceEmail
            && CheckedPolicy;
    #endregion

        #region Constructor

        public GPAPlanBillingEnterprisePackageInfoViewModel()
        {
            // Setting SelectedAmount runs OnSelectedAmountChanged, which already writes the
            // formatted amount. The next line then leaves the text unchanged.
            SelectedAmount = AmountOptions.First();
            TotalAmountText = SelectedAmount.Amount.ToString("N0");
        }

        /// <summary>
        /// The order matters here. The shared models and plan flags must be set before
        /// InitilizeText runs, because the notice texts depend on them. Assigning the account
        /// details also runs the change hooks, so any field given a non-null value here counts as
        /// touched.
        /// </summary>
        public GPAPlanBillingEnterprisePackageInfoViewModel(GPANavigationService navigationService,  GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
        {
            SelectedAmount = AmountOptions.First();
            TotalAmountText = SelectedAmount.Amount.ToString("N0");
            this._navigationService = navigationService;
            RootViewModel = rootViewModel;
            // This is null when the parent is a different view model type, such as the invitation
            // package view model handled below.
            ParentViewModel = parentViewModel as GPAPlanBillingEnterprisePackageViewModel;

            if (RootViewModel is GPAMainPlanBillingViewModel mainVM)
            {
                PlanBillingSharedDataModel = mainVM.PlanBillingSharedDataModel;
                AuthSharedDataModel  = mainVM.AuthSharedDataModel;

                TaxCode = AuthSharedDataModel?.CurrentAccount?.TaxCode;
                CompanyName = AuthSharedDataModel?.CurrentAccount?.CompanyName;
                InvoiceAddress = AuthSharedDataModel?.CurrentAccount?.InvoiceAddress;
                ContactAddress = AuthSharedDataModel?.CurrentAccount?.ContactAddress;
                InvoiceEmail = AuthSharedDataModel?.CurrentAccount?.InvoiceEmail;
            }

            if (ParentViewModel != null && ParentViewModel.SelectedPlanInfo != null)
            {
                // A plan supports API access unless it is the small package. It supports the
                // under-two-hour option when it is extra large or pay-as-you-sign.
                IsPayAsYouSignPlan = ParentViewModel.SelectedPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                IsPayAsYouSignPlanTarget = ParentViewModel.TargetPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                IsSupportAPI = ParentViewModel.SelectedPlanInfo.PlanPackage != GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                IsSupportUnderTwoHour = (ParentViewModel.SelectedPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE) || IsPayAsYouSignPlan;

                SelectedPlanInfo = ParentViewModel.SelectedPlanInfo;
                TargetPlanInfo = ParentViewModel.TargetPlanInfo;
                IsDowngrade = SelectedPlanInfo.PlanConfirmType == GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                // The switch flag is evaluated only when the target plan is pay-as-you-sign.
                // Otherwise it keeps its default of false.
                if (IsPayAsYouSignPlanTarget)
                {
                    IsSwitchPayAsSignToOtherGrade = SelectedPlanInfo.PlanConfirmType == GPAPlanBillingEnum.PlanConfirmType.SWITCH;
                }
            }

            // When opened from an invitation, a parent enterprise view model is created if none
            // exists. It is given the invitation's selected plan, so later reads of
            // ParentViewModel.SelectedPlanInfo work.
            if(parentViewModel is GPAPlanBillingInvitationPackageViewModel invitationModel)
            {
                PlanBillingSharedDataModel = invitationModel.PlanBillingSharedDataModel;
                ParentViewModel = ParentViewModel ?? new GPAPlanBillingEnterprisePackageViewModel();
                
                ParentViewModel.SelectedPlanInfo = invitationModel.SelectedPlanInfo;
                IsPayAsYouSignPlan = ParentViewModel.SelectedPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
            }

            AppModelBase.WindowTitle = "Plans And Billing";
            AppModelBase.IsSwapRoleButtonVisible = false;

            // Subscribing to language changes lets the notice texts be rebuilt when the language
            // changes.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            InitilizeText();

            Logger.Debug($"[1] ==> {IsShowSwitchPayAsSignToOtherGradeZeroAmount}");
            Logger.Debug($"[2] ==> {TextNotifyInfoPayAsSignToOtherGradeZero}");
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns an empty error list for any listed field that is not yet touched and not forced.
        /// All other cases fall through to the base validator.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (propertyName == nameof(CompanyName) && !_companyNameTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(TaxCode) && !_taxCodeTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(InvoiceAddress) && !_invoiceAddressTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(InvoiceEmail) && !_invoiceEmailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(ContactAddress) && !_contactAddressTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(ContactEmail) && !_contactEmailTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();
            else if (propertyName == nameof(TotalAmountText) && !_totalAmountTextTouched && !ForceValidateAll)
                return Enumerable.Empty<object>();

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Runs full validation, then calls each listed field's change hook directly. This marks
        /// every one of those fields as touched and refreshes IsReadySumit. The contact email is
        /// not included here; SubmitPlanBilling checks it.
        /// </summary>
        public void ValidateAllCustom()
        {
            ValidateAllProperties();
            OnTaxCodeChanged(TaxCode);
            OnCompanyNameChanged(CompanyName);
            OnInvoiceAddressChanged(InvoiceAddress);
            OnContactAddressChanged(ContactAddress);
            OnInvoiceEmailChanged(InvoiceEmail);
            OnTotalAmountTextChanged(TotalAmountText);
        }

        #endregion

        #region Command Methods   

        /// <summary>
        /// The checks run in this order: dependencies, contact email, amount. Then the method
        /// writes the totals into the shared model, opens the payment view model, and pushes a back
        /// entry that points to this form.
        /// </summary>
        [RelayCommand]
        public void SubmitPlanBilling()
        {
            try
            {
                if ((_navigationService == null || RootViewModel == null || ParentViewModel == null)  || PlanBillingSharedDataModel == null)
                    return;

                if (!IsvalidContactEmail)
                {
                    Logger.Error("INVALID CONTACT EMAIL " + ContactEmail);
                    IsShowErrorContactEmail = true;
                    ErrorMessageContactEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"];
                    return;
                }

                // This calls base.GetErrors on purpose, so the touched filter in the override
                // cannot hide an amount error.
                if (base.GetErrors(nameof(TotalAmountText)).Cast<object>().Any())
                {
                    Logger.Error("INVALID AMOUNT " + TotalAmountText);
                    return;
                }

                PlanBillingSharedDataModel.PlanInfo.SignaturesCalculated = SignatureCount;
                PlanBillingSharedDataModel.PlanInfo.AmountCalculated = FormattedTotalAmount;

                // The payment details are fixed values. Only the amount comes from this form.
                PlanBillingSharedDataModel.PaymentInfoModel.BankName = "ACB";
                PlanBillingSharedDataModel.PaymentInfoModel.AccountBankNumber = "778888867888";
                PlanBillingSharedDataModel.PaymentInfoModel.Beneficiary = "TELVALIO JSC";
                PlanBillingSharedDataModel.PaymentInfoModel.Content = "ACB-SEP00005743";
                PlanBillingSharedDataModel.PaymentInfoModel.Amount = FormattedTotalAmount;

                var childVM = new GPAPlanBillingEnterprisePaymentViewModel(_navigationService, RootViewModel, this);
                ChildViewModel = childVM;
                _navigationService.NavigateTo(childVM);
                // The back entry is pushed after navigating. The payment view can then return to
                // this form.
                GPABaseViewModel.BackStack.Push(new BackToViewArgs(_navigationService, this));
                Logger.Info("SUBMITTED PLAN BILLING");
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void SubmitSwitchChangePayAsSignToOther()
        {
            try
            {
                if (_navigationService == null || RootViewModel == null)
                    return;

                // The balance covers the new plan: the payment view model's zero-amount path
                // completes the switch under its own overlay.
                var childVM = new GPAPlanBillingEnterprisePaymentViewModel(_navigationService, RootViewModel, this);
                ChildViewModel = childVM;

                // Unlike SubmitPlanBilling, this method does not navigate and does not push a back
                // entry.
                childVM.PaymentZeroCommand.Execute(null);
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Navigates to the parent view model. The top back entry is popped only if it points to
        /// that parent, so entries for other views stay in place.
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            try
            {
                if (_navigationService == null || ParentViewModel == null)
                    return;

                _navigationService.NavigateTo(ParentViewModel);
                if (GPABaseViewModel.BackStack.Count > 0)
                {
                    var backTo = GPABaseViewModel.BackStack.Peek();
                    if (backTo.ViewModelToBack == ParentViewModel)
                    {
                        GPABaseViewModel.BackStack.Pop();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// AllowConcurrentExecutions lets the command start again while a previous run is still
        /// waiting. The finally block of whichever run ends first clears IsGettingInformation.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task GetInformation()
        {
            try
            {
                IsGettingInformation = true;

                // The fields are cleared before the delay, so the form shows empty values while
                // IsGettingInformation is true. They are then set to fixed values three seconds
                // later.
                CompanyName = string.Empty;
                InvoiceAddress = string.Empty;
                InvoiceEmail = string.Empty;
                await Task.Delay(3000);
                CompanyName = "Công ty TNHH ABC";
                TaxCode = "1234567890";
                InvoiceAddress = "123 Đường Nguyễn Huệ, Q.1, TP.HCM";
                InvoiceEmail = "tnhhABC@info.example";
                Logger.Info("COMPANY INFORMATION HAS BEEN FILLED IN SIMULATED");
            }
            catch (Exception ex)
            {
                Logger.Error("GET INFO COMPANY FAILED", ex);
            }
            finally
            {
                IsGettingInformation = false;
                // IsInformationReady is computed and gets no automatic notification, so it is
                // raised here after the flag is reset.
                OnPropertyChanged(nameof(IsInformationReady));
            }
        }

        /// <summary>
        /// Runs the root view model's upgrade command, then trims the back stack to two entries.
        /// </summary>
        [RelayCommand]
        public void ChangePlan()
        {
            try
            {
                if (_navigationService == null || RootViewModel == null)
                    return;

                if(RootViewModel is GPAMainPlanBillingViewModel vm)
                {
                    vm.UpgradePlanCommand.Execute(null);

                    // Only two entries are kept: the current top (from Peek) and the entry that
                    // Last() returns. They are pushed back so the former top stays on top.
                    if (GPABaseViewModel.BackStack.Count > 0)
                    {
                        var backTo = GPABaseViewModel.BackStack.Peek();
                        var last = GPABaseViewModel.BackStack.Last();
                        GPABaseViewModel.BackStack.Clear();
                        GPABaseViewModel.BackStack.Push(last);
                        GPABaseViewModel.BackStack.Push(backTo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Closes the window first and then hides the loading overlay.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            CloseAction?.Invoke();
            
            await GPAHelper.CloseLoadingAsync();
        }

        #endregion

        #region Special Methods

        /// <summary>
        /// Builds the notice texts from the downgrade and switch flags. It runs at construction and
        /// again on every language change.
        /// </summary>
        private void InitilizeText()
        {
            try
            {
                // Both flags start as false rather than null, so a non-downgrade still sets the
                // generic switch notice.
                if (IsDowngrade != null)
                {
                    if ((bool)IsDowngrade)
                    {
                        TextNotifyInfoUpDownSwitchGrade = $"{GPALanguageService.Instance.GetValue("PlanBillingsNotifyInfoDowngradeActiveUntil")} {TargetPlanInfo?.ExpirationDate}. {GPALanguageService.Instance.GetValue("PlanBillingsNotifyInfoDowngradeAfterSwitch")} {SelectedPlanInfo?.PlanPackage.GetDescription()}";
                    }
                    else
                    {
                        TextNotifyInfoUpDownSwitchGrade = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign") ?? "";
                    }
                }

                if (IsSwitchPayAsSignToOtherGrade != null)
                {
                    if ((bool)IsSwitchPayAsSignToOtherGrade)
                    {
                        // Commas are removed before parsing. For example, a target of "1,200,000"
                        // against a balance of "900,000" gives 1200000 ≥ 900000, so the
                        // zero-amount notice is shown. A null or unparseable amount throws, and
                        // the exception is caught and logged below.
                        long newAmountTotal = long.Parse(TargetPlanInfo?.AmountCalculated.Replace(",", string.Empty));
                        long currentAmountBalance = long.Parse(SelectedPlanInfo?.TotalAmount.Replace(",", string.Empty));
                        if (newAmountTotal >= currentAmountBalance)
                        {
                            IsShowSwitchPayAsSignToOtherGradeZeroAmount = true;
                            TextNotifyInfoPayAsSignToOtherGradeZero = $"Your balance has been converted to " +
                                $"9 months of the " +
                                $"{SelectedPlanInfo?.PlanPackage.GetDescription()} " +
                                $"plan. " +
                                $"No additional payment is required";
                        }
                        else
                        {
                            TextNotifyInfoPayAsSignToAnotherGrade = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // This runs even when building the texts failed, so the contact email error text
                // is always re-localized.
                ErrorMessageContactEmail = GPALanguagesHelper.Instance.Text["InvalidEmail"];
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The handler is wrapped in its own try/catch so a failure while rebuilding text does not
        /// reach the event raiser.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitilizeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region Partial Methods

        /// <summary>
        /// Invariant formatting keeps commas as the group separator, which TotalAmount and this
        /// parsing strip out.
        /// </summary>
        partial void OnSelectedAmountChanged(GPAAmountOption value)
        {
            if(value != null) TotalAmountText = value.Amount.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reformats whatever was typed into a grouped number and records an error when needed. For
        /// example, "12a,500" keeps only the digits "12500", is valid, and becomes "12,500".
        /// "2,000" becomes 2000, below 3000, so it is marked "Invalid amount" but still
        /// reformatted.
        /// </summary>
        partial void OnTotalAmountTextChanged(string value)
        {
            _totalAmountTextTouched = true;
            
            // Only the exact value "0" after removing commas counts as missing. A value like "000"
            // goes on to the minimum check instead.
            if (string.IsNullOrWhiteSpace(value) || value.Replace(",", "") == "0")
            {
                AddError(nameof(TotalAmountText), "Required");
            }
            else
            {
                string digitsOnly = "";
                foreach (char c in value)
                {
                    if (char.IsDigit(c)) digitsOnly += c;
                }

                // The parse fails when there are no digits at all or when the digits overflow a
                // long. In both cases the text is left as typed.
                if (long.TryParse(digitsOnly, out long result))
                {
                    if (result < DEFAULT_AMOUNT_PER_SIGNATURE)
                    {
                        AddError(nameof(TotalAmountText), "Invalid amount");
                    }
                    else
                    {
                        ClearErrors(nameof(TotalAmountText));
                    }

                    // The backing field is written directly so the generated setter, and this
                    // hook, do not run again. Because of that, the change is announced by hand.
                    _totalAmountText = result.ToString("N0", CultureInfo.InvariantCulture);
                    OnPropertyChanged(nameof(TotalAmountText));
                }
                else
                {
                    AddError(nameof(TotalAmountText), "Invalid number format");
                }
            }

            // These dependent values are refreshed on every path, including error paths where
            // TotalAmount falls back to the first preset.
            OnPropertyChanged(nameof(SignatureCount));
            OnPropertyChanged(nameof(FormattedTotalAmount));
        }

        partial void OnCheckedPolicyChanged(bool value)
        {
            // IsReadySumit is computed, so each input it depends on raises its notification by
            // hand.
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnCompanyNameChanged(string? value)
        {
            _companyNameTouched = true;
            OnPropertyChanged(nameof(CompanyName));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnTaxCodeChanged(string? value)
        {
            _taxCodeTouched = true;
            // The tax code raises HasTaxCode instead of its own name, because the generated setter
            // already notifies TaxCode.
            OnPropertyChanged(nameof(HasTaxCode));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnInvoiceAddressChanged(string? value)
        {
            _invoiceAddressTouched = true;
            OnPropertyChanged(nameof(InvoiceAddress));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnInvoiceEmailChanged(string? value)
        {
            _invoiceEmailTouched = true;
            OnPropertyChanged(nameof(InvoiceEmail));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnContactAddressChanged(string? value)
        {
            _contactAddressTouched = true;
            OnPropertyChanged(nameof(ContactAddress));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        /// <summary>
        /// Editing the contact email hides the error that SubmitPlanBilling set, until the next
        /// submit checks it again.
        /// </summary>
        partial void OnContactEmailChanged(string? value)
        {
            _contactEmailTouched = true;
            OnPropertyChanged(nameof(ContactEmail));
            OnPropertyChanged(nameof(IsReadySumit));

            IsShowErrorContactEmail = false;
            ErrorMessageContactEmail = string.Empty;
        }

        #endregion
    }
}
