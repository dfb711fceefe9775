/*
 * Backs a form where a personal user confirms a plan change, picks or types an amount, enters
 * personal details and continues to payment. The constructor that takes the navigation and parent
 * view models copies the selected and target plans from the parent. When the root is the main
 * plan-billing view model, it also pre-fills name, ID number and address from the current account,
 * then builds the notice texts. The amount change hook normalises and validates the typed text,
 * which feeds the derived total and signature count, and per-field touched flags keep GetErrors
 * quiet until a field is edited or ForceValidateAll is set. Submitting writes the computed amount
 * into the shared plan-billing data, navigates to a new payment view model and pushes a back-stack
 * entry, while the switch path runs that payment view model's zero-amount command without
 * navigating.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValleVia.ViewModels.Controls.PlanBilling.Personal
{
    public partial class GPAPlanBillingPersonalPackageInfoViewModel : GPABaseViewModel
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPackageInfoViewModel)));

        /// <summary>
        /// Price of one signature, in the same units as the amounts; SignatureCount divides by it
        /// and the amount hook rejects any total below it, so 3,000 is the smallest accepted
        /// amount.
        /// </summary>
        private const long DEFAULT_AMOUNT_PER_SIGNATURE = 3000;

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        [ObservableProperty]
        private GPABaseViewModel _rootViewModel;

        [ObservableProperty]
        private GPAPlanBillingPersonalPackageViewModel _parentViewModel;

        [ObservableProperty]
        private GPABaseViewModel _childViewModel;

        [ObservableProperty]
        private GPAPlanInfoModel _selectedPlanInfo;

        [ObservableProperty]
        private GPAPlanInfoModel _targetPlanInfo;

        [ObservableProperty]
        private bool? _isDowngrade = false;

        [ObservableProperty]
        private bool? _isSwitchPayAsSignToOtherGrade = false;

        [ObservableProperty]
        private string? _textNotifyInfoUpDownSwitchGrade;

        [ObservableProperty]
        private string? _textNotifyInfoPayAsSignToAnotherGrade;

        [ObservableProperty]
        private bool? _isShowSwitchPayAsSignToOtherGradeZeroAmount = false;

        [ObservableProperty]
        private string? _textNotifyInfoPayAsSignToOtherGradeZero;

        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        [ObservableProperty]
        private bool _isPayAsYouSignPlanTarget = false;

        [ObservableProperty]
        private bool _checkedPolicy = true;

        /// <summary>
        /// Preset amounts; the first is the default selection in both constructors and the fallback
        /// TotalAmount returns when the typed text cannot be used.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPAAmountOption> _amountOptions = new ObservableCollection<GPAAmountOption>
        {
            new GPAAmountOption(100000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(200000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(500000, DEFAULT_AMOUNT_PER_SIGNATURE),
            new GPAAmountOption(1000000, DEFAULT_AMOUNT_PER_SIGNATURE)
        };

        [ObservableProperty]
        private GPAAmountOption _selectedAmount;

        /// <summary>
        /// Raw or normalised amount text bound to the input; OnTotalAmountTextChanged rewrites it
        /// to comma-grouped digits, and the attributes refresh the two derived values on every set.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SignatureCount))]
        [NotifyPropertyChangedFor(nameof(FormattedTotalAmount))]
        private string _totalAmountText;
        /// <summary>
        /// Because both constructors assign TotalAmountText and the change hook sets this flag, it
        /// is already true once construction finishes, so amount errors show immediately.
        /// </summary>
        private bool _totalAmountTextTouched = false;

        [ObservableProperty]
        private string _fullName;
        /// <summary>
        /// The constructor's pre-fill sets this flag only when it assigns a non-null name, because
        /// the generated setter runs the hook only on an actual change.
        /// </summary>
        private bool _fullNameTouched = false;

        [ObservableProperty]
        private string _idCardNumber;
        private bool _idCardNumberTouched = false;

        [ObservableProperty]
        private string _address;
        private bool _addressTouched = false;

        [ObservableProperty]
        private string _email;
        private bool _emailTouched = false;

        public long TotalAmount
        {
            get
            {
                // Strips grouping commas before parsing; "250,000" gives 250000, while "abc", "0"
                // or a negative value falls back to the first preset, 100,000.
                string cleaned = TotalAmountText.Replace(",", "");
                if (long.TryParse(cleaned, out long value) && value > 0)
                    return value;

                return AmountOptions.First().Amount;
            }
        }

        /// <summary>
        /// Integer division drops the remainder: 250,000 / 3,000 gives 83 signatures, with 1,000
        /// left uncounted.
        /// </summary>
        public long SignatureCount => TotalAmount / DEFAULT_AMOUNT_PER_SIGNATURE;

        /// <summary>
        /// Uses the current culture's grouping, unlike the change hooks, which format with the
        /// invariant culture.
        /// </summary>
        public string FormattedTotalAmount => string.Format("{0:N0}", TotalAmount);

        /// <summary>
        /// Set by whoever hosts this view; invoked after a submit, a switch or a cancel to close
        /// it.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// When true, GetErrors reports errors for fields the user has not yet edited.
        /// </summary>
        public bool ForceValidateAll { get; set; } = false;

        public bool IsValidFullName => !string.IsNullOrEmpty(FullName);

        public bool IsVaildIdCardNumber => !string.IsNullOrEmpty(IdCardNumber);

        public bool IsValidAddress => !string.IsNullOrEmpty(Address);

        /// <summary>
        /// Email is optional: empty passes, anything else must pass the helper's format check.
        /// </summary>
        public bool IsValidEmail => string.IsNullOrEmpty(Email) || GPAHelper.ValidateEmail(Email);

        /// <summary>
        /// Amount errors are not part of this check; SubmitPlanBilling tests them separately before
        /// continuing.
        /// </summary>
        public bool IsReadySumit => IsValidFullName &&
                                    IsVaildIdCardNumber &&
                                    IsValidAddress &&
                                    IsValidEmail &&
                                    CheckedPolicy;

        /// <summary>
        /// Leaves the navigation service and parent null, so the commands return early; notice
        /// texts are built only when the language changes.
        /// </summary>
        public GPAPlanBillingPersonalPackageInfoViewModel()
        {
            SelectedAmount = AmountOptions.First();
            // The assignment above already wrote invariant text through OnSelectedAmountChanged;
            // this current-culture text re-enters the amount hook, which strips any non-digit
            // separator and regroups it with commas.
            TotalAmountText = SelectedAmount.Amount.ToString("N0");
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        public GPAPlanBillingPersonalPackageInfoViewModel(GPANavigationService navigationService,
                                                          GPABaseViewModel rootViewModel,
                                                          GPABaseViewModel parentViewModel)
        {
            SelectedAmount = AmountOptions.First();
            TotalAmountText = SelectedAmount.Amount.ToString("N0");

            _navigationService = navigationService;
            RootViewModel = rootViewModel;
            // The cast yields null for any other parent type, which leaves the plan fields unset
            // and makes Submit and Back return early.
            ParentViewModel = parentViewModel as GPAPlanBillingPersonalPackageViewModel;

            // The shared data models come only from this root type; without them SubmitPlanBilling
            // returns before doing anything.
            if (RootViewModel is GPAMainPlanBillingViewModel planBillRootView)
            {
                PlanBillingSharedDataModel = planBillRootView.PlanBillingSharedDataModel;
                AuthSharedDataModel = planBillRootView.AuthSharedDataModel;

                FullName = AuthSharedDataModel?.CurrentAccount?.PersonalName;
                IdCardNumber = AuthSharedDataModel?.CurrentAccount?.PersonalNumber;
                Address = AuthSharedDataModel?.CurrentAccount?.ContactAddress;
            }

            if (ParentViewModel != null && ParentViewModel.SelectedPlanInfo != null)
            {
                IsPayAsYouSignPlan = ParentViewModel.SelectedPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                IsPayAsYouSignPlanTarget = ParentViewModel.TargetPlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;

                SelectedPlanInfo = ParentViewModel.SelectedPlanInfo;
                TargetPlanInfo = ParentViewModel.TargetPlanInfo;

                // Drives the choice of notice text in InitText.
                IsDowngrade = SelectedPlanInfo.PlanConfirmType == GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;

                // The switch flag is computed only when the target plan is pay-as-you-sign;
                // otherwise it stays false.
                if (IsPayAsYouSignPlanTarget)
                    IsSwitchPayAsSignToOtherGrade = SelectedPlanInfo.PlanConfirmType == GPAPlanBillingEnum.PlanConfirmType.SWITCH;
            }

            AppModelBase.WindowTitle = "Plans And Billing";
            AppModelBase.IsSwapRoleButtonVisible = false;

            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

            // Must run last, because it reads the downgrade and switch flags and both plan infos
            // set above.
            InitText();
        }

        /// <summary>
        /// For the five form fields, returns no errors until that field has been edited or
        /// validation is forced; every other property goes straight to the base errors.
        /// </summary>
        public new IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == nameof(FullName))
            {
                if (!_fullNameTouched && !ForceValidateAll)
                    return Enumerable.Empty<object>();
            }

            if (propertyName == nameof(IdCardNumber))
            {
                if (!_idCardNumberTouched && !ForceValidateAll)
                    return Enumerable.Empty<object>();
            }

            if (propertyName == nameof(Address))
            {
                if (!_addressTouched && !ForceValidateAll)
                    return Enumerable.Empty<object>();
            }

            if (propertyName == nameof(Email))
            {
                if (!_emailTouched && !ForceValidateAll)
                    return Enumerable.Empty<object>();
            }

            if (propertyName == nameof(TotalAmountText))
            {
                if (!_totalAmountTextTouched && !ForceValidateAll)
                    return Enumerable.Empty<object>();
            }

            return base.GetErrors(propertyName);
        }

        /// <summary>
        /// Runs attribute validation, then calls the change hooks directly to mark each field
        /// touched, refresh IsReadySumit and re-run the amount check; Email is not included, so its
        /// flag is left as it was.
        /// </summary>
        public void ValidateAllCustom()
        {
            ValidateAllProperties();
            OnFullNameChanged(FullName);
            OnIdCardNumberChanged(IdCardNumber);
            OnAddressChanged(Address);
            OnTotalAmountTextChanged(TotalAmountText);
        }

        [RelayCommand]
        public void SubmitPlanBilling()
        {
            try
            {
                if (_navigationService == null ||
                    RootViewModel == null ||
                    ParentViewModel == null ||
                    PlanBillingSharedDataModel == null)
                {
                    return;
                }

                // Calls the base method so the touched filter cannot hide an amount error.
                if (base.GetErrors(nameof(TotalAmountText)).Cast<object>().Any())
                {
                    Logger.Error("INVALID AMOUNT " + TotalAmountText);
                    return;
                }

                // Update PlanInfo
                PlanBillingSharedDataModel.PlanInfo.SignaturesCalculated = SignatureCount;
                // Both values come from the parsed amount, so they fall back to the first preset
                // if the text cannot be parsed.
                PlanBillingSharedDataModel.PlanInfo.AmountCalculated = FormattedTotalAmount;

                // Update PaymentInfoModel
                PlanBillingSharedDataModel.PaymentInfoModel.BankName = "ACB";
                PlanBillingSharedDataModel.PaymentInfoModel.AccountBankNumber = "000000000000";
                PlanBillingSharedDataModel.PaymentInfoModel.Beneficiary = "SAMPLE SOLUTIONS CO";
                PlanBillingSharedDataModel.PaymentInfoModel.Content = "ACB-SEP00000000";
                PlanBillingSharedDataModel.PaymentInfoModel.Amount = FormattedTotalAmount;

                // The payment view model gets this instance as its parent and is kept in
                // ChildViewModel.
                var childView = new GPAPlanBillingPersonalPaymentViewModel(_navigationService, RootViewModel, this);
                ChildViewModel = childView;
                _navigationService.NavigateTo(childView);

                // The back entry is pushed after navigation and refers to this view model.
                GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));

                Logger.Info($"SUBMITTED PLAN BILLING");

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
                if (_navigationService == null ||
                    RootViewModel == null)
                {
                    return;
                }

                // The balance covers the new plan, so the payment view model is not shown: its
                // zero-amount path completes the switch under its own overlay.
                GPAPlanBillingPersonalPaymentViewModel childView = new GPAPlanBillingPersonalPaymentViewModel(_navigationService, RootViewModel, this);
                ChildViewModel = childView;

                childView.PaymentZeroCommand.Execute(null);
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void Back()
        {
            try
            {
                if (_navigationService == null || ParentViewModel == null)
                {
                    return;
                }

                // Navigates first, then pops the top back entry only if it points to the parent,
                // so an entry for any other view is left on the stack.
                _navigationService.NavigateTo(ParentViewModel);

                // Kiem tra va pop cac vm cu di
                if (BackStack.Count > 0)
                {
                    var view = BackStack.Peek();
                    if (view.ViewModelToBack != ParentViewModel)
                        return;

                    BackStack.Pop();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void ChangePlan()
        {
            try
            {
                if (_navigationService == null ||
                    RootViewModel == null)
                {
                    return;
                }

                if (RootViewModel is GPAMainPlanBillingViewModel planBillRootView)
                {
                    // After the root's upgrade command runs, the stack is rebuilt with only the
                    // entry Peek returns and the last one enumerated, with the Peek entry back on
                    // top; a single entry ends up pushed twice.
                    planBillRootView.UpgradePlanCommand.Execute(null);

                    // Kiem tra va pop cac vm cu di
                    if (BackStack.Count > 0)
                    {
                        var toBackView = BackStack.Peek();
                        var toClearBackView = BackStack.Last();
                        BackStack.Clear();
                        BackStack.Push(toClearBackView);
                        BackStack.Push(toBackView);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        private void InitText()
        {
            try
            {
                if (IsDowngrade != null)
                {
                    if ((bool)IsDowngrade == true)
                    {
                        // Downgrade text joins two localized fragments with the target plan's
                        // expiration date and the selected plan's description.
                        TextNotifyInfoUpDownSwitchGrade = $"{GPALanguageService.Instance.GetValue("PlanBillingsNotifyInfoDowngradeActiveUntil")} {TargetPlanInfo?.ExpirationDate}. {GPALanguageService.Instance.GetValue("PlanBillingsNotifyInfoDowngradeAfterSwitch")} {SelectedPlanInfo?.PlanPackage.GetDescription()}";
                    }
                    else
                    {
                        TextNotifyInfoUpDownSwitchGrade = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign") ?? "";
                    }
                }

                if (IsSwitchPayAsSignToOtherGrade != null)
                {
                    if ((bool)IsSwitchPayAsSignToOtherGrade == true)
                    {
                        // Both amounts are parsed after removing commas, so "1,200,000" becomes
                        // 1200000; a missing or malformed value makes the parse throw, which the
                        // catch below logs, leaving the later texts unset.
                        long baseAmount = long.Parse(TargetPlanInfo?.AmountCalculated.Replace(",", string.Empty)!);
                        long curAmount = long.Parse(SelectedPlanInfo?.TotalAmount.Replace(",", string.Empty)!);
                        // When the target's calculated amount covers the selected plan's total,
                        // the zero-amount notice is shown instead of the pay-more notice.
                        if (baseAmount >= curAmount)
                        {
                            IsShowSwitchPayAsSignToOtherGradeZeroAmount = true;

                            TextNotifyInfoPayAsSignToOtherGradeZero =
                                $"Your balance has been converted to " +
                                $"9 months of the " +
                                $"{SelectedPlanInfo?.PlanPackage.GetDescription()} " +
                                $"plan. " +
                                $"No additional payment is required";
                        }
                        else
                        {
                            TextNotifyInfoPayAsSignToAnotherGrade = GPALanguageService.Instance.GetValue("PlanBillngsNotifyInfoPayAsSignToOtherGradeNotZero");
                        }
                    }
                    else
                    {
                        TextNotifyInfoPayAsSignToAnotherGrade = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnCheckedPolicyChanged(bool value)
        {
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnSelectedAmountChanged(GPAAmountOption value)
        {
            // Writing the preset's grouped text re-enters OnTotalAmountTextChanged, which
            // validates it and marks the amount as touched.
            if (value != null)
                TotalAmountText = value.Amount.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
        }

        partial void OnTotalAmountTextChanged(string value)
        {
            _totalAmountTextTouched = true;

            // Blank text or exactly "0" is reported as required; "0,00" passes this test but
            // parses to 0 below and fails the minimum check instead.
            if (string.IsNullOrWhiteSpace(value) || value.Replace(",", "") == "0")
            {
                AddError(nameof(TotalAmountText), "Required");
            }
            else
            {
                string digitsOnly = "";
                // Keeps digits only, so "12a,5 00" becomes "12500" and is shown as "12,500"; text
                // with no digits, or digits too long for a long, fails TryParse.
                foreach (char c in value)
                {
                    if (char.IsDigit(c))
                        digitsOnly += c;
                }

                if (long.TryParse(digitsOnly, out long parsed))
                {
                    // Amounts under one signature's price are flagged, but the text is still
                    // rewritten in grouped form.
                    if (parsed < DEFAULT_AMOUNT_PER_SIGNATURE)
                    {
                        AddError(nameof(TotalAmountText), "Invalid amount");
                    }
                    else
                    {
                        ClearErrors(nameof(TotalAmountText));
                    }

                    // Writes the backing field, not the property, so the normalised text does not
                    // re-enter this hook recursively.
                    _totalAmountText = parsed.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
                    OnPropertyChanged(nameof(TotalAmountText));
                }
                else
                {
                    AddError(nameof(TotalAmountText), "Invalid number format");
                }
            }

            // Derived values are refreshed on every path, including the error paths, where
            // TotalAmount falls back to the first preset.
            OnPropertyChanged(nameof(SignatureCount));
            OnPropertyChanged(nameof(FormattedTotalAmount));
        }

        partial void OnFullNameChanged(string value)
        {
            // Marks the name as edited so GetErrors stops hiding its errors, and refreshes
            // IsReadySumit, which depends on it.
            _fullNameTouched = true;
            OnPropertyChanged(nameof(FullName));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnIdCardNumberChanged(string value)
        {
            // Same pattern as the name: marks the ID number as edited and refreshes the readiness
            // check.
            _idCardNumberTouched = true;
            OnPropertyChanged(nameof(IdCardNumber));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnAddressChanged(string value)
        {
            // Same pattern for the address: it becomes visible to GetErrors and re-evaluates
            // readiness.
            _addressTouched = true;
            OnPropertyChanged(nameof(Address));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        partial void OnEmailChanged(string value)
        {
            // Marks the optional email as edited; IsReadySumit then reflects its format check.
            _emailTouched = true;
            OnPropertyChanged(nameof(Email));
            OnPropertyChanged(nameof(IsReadySumit));
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the notice texts in the new language from the flags and plan infos
                // already stored.
                InitText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
