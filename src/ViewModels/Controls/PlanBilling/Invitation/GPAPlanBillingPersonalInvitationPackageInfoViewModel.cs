/*
 * Collects a personal buyer's details and a top-up amount for an invitation plan, then forwards
 * them to the payment page. Field edits go through the generated change handlers, which mark a
 * field touched and raise notifications for derived values. GetErrors hides a field's errors until
 * that field is touched or ForceValidateAll is set. SubmitPlanBilling copies the entered data into
 * the shared plan and auth models, pushes this view model onto the shared back stack and navigates
 * to the payment view model. Back and ChangePlan return to the parent package view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation;

public partial class GPAPlanBillingPersonalInvitationPackageInfoViewModel : GPABaseViewModel
{
    private readonly GPANavigationService _navigationService;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SignatureCount), nameof(FormattedTotalAmount))]
    private string _totalAmountText;

    /// <summary>
    /// Strips commas before parsing, so it relies on TotalAmountText using comma grouping. Empty,
    /// unparsable or non-positive text falls back to the first option: "250,000" gives 250000,
    /// while "abc" gives 100000.
    /// </summary>
    public long TotalAmount
    {
        get
        {
            var cleaned = TotalAmountText.Replace(",", "");
            if (long.TryParse(cleaned, out var customAmount) && customAmount > 0)
            {
                return customAmount;
            }
            return AmountOptions.First().Amount;
        }
    }

    /// <summary>
    /// This flag and the other touched flags are only set inside the change handlers. GetErrors
    /// reads them to keep errors hidden on fields the user has not edited yet.
    /// </summary>
    private bool _totalAmountTextTouched = false;

    private const long DefaultAmountPerSignature = 3000;

    /// <summary>
    /// Uses integer division, so the remainder is dropped: 100000 / 3000 gives 33, and 250000 /
    /// 3000 gives 83.
    /// </summary>
    public long SignatureCount => TotalAmount / DefaultAmountPerSignature;

    /// <summary>
    /// Formats with the current culture, unlike the invariant formatting the change handler writes
    /// back into TotalAmountText.
    /// </summary>
    public string FormattedTotalAmount => string.Format("{0:N0}", TotalAmount);

    public Action CloseAction { get; set; }

    public bool ForceValidateAll { get; set; }

    [ObservableProperty]
    private bool _isPayAsYouSignPlan = false;

    [ObservableProperty]
    private bool _checkedPolicy = true;

    [ObservableProperty]
    private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

    [ObservableProperty]
    private GPAAuthSharedDataModel _authSharedDataModel;

    [ObservableProperty]
    private GPABaseViewModel _rootViewModel;

    [ObservableProperty]
    private GPAPlanBillingInvitationPackageViewModel _parentViewModel;

    [ObservableProperty]
    private GPABaseViewModel _childViewModel;

    [ObservableProperty]
    private GPAPlanInfoModel _selectedPlanInfo;

    [ObservableProperty]
    private GPAAmountOption _selectedAmount;

    /// <summary>
    /// Every preset passes the same per-signature constant, and TotalAmount falls back to the first
    /// entry.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<GPAAmountOption> _amountOptions = new()
    {
        new GPAAmountOption(100000, DefaultAmountPerSignature),
        new GPAAmountOption(200000, DefaultAmountPerSignature),
        new GPAAmountOption(500000, DefaultAmountPerSignature),
        new GPAAmountOption(1000000, DefaultAmountPerSignature)
    };

    [ObservableProperty]
    private string _fullName;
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

    /// <summary>
    /// Navigation and parent stay null, so SubmitPlanBilling, Back and ChangePlan do nothing when
    /// built this way.
    /// </summary>
    public GPAPlanBillingPersonalInvitationPackageInfoViewModel()
    {
        SelectedAmount = AmountOptions.First();
        TotalAmountText = SelectedAmount.Amount.ToString("N0");
    }

    public GPAPlanBillingPersonalInvitationPackageInfoViewModel(GPANavigationService navigationService,
        GPABaseViewModel rootViewModel,
        GPABaseViewModel parentViewModel)
    {
        SelectedAmount = AmountOptions.First();
        TotalAmountText = SelectedAmount.Amount.ToString("N0");
        // Init
        _navigationService = navigationService;
        RootViewModel = rootViewModel;
        // The `as` cast gives null for any other parent type. The plan type, plan info and shared
        // model are then left unset, and Submit and Back later stop at their null checks.
        ParentViewModel = parentViewModel as GPAPlanBillingInvitationPackageViewModel;
        if (ParentViewModel != null && ParentViewModel.SelectedPlanInfo != null)
        {
            IsPayAsYouSignPlan = ParentViewModel.SeletcedPlanSubscriptionType == GPAPlanBillingEnum.PlanSubscriptionType.PAY_AS_YOU_SIGN;
            SelectedPlanInfo = ParentViewModel.SelectedPlanInfo;
            PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
        }
        AppModelBase.WindowTitle = "Plans And Billing";
        AppModelBase.IsSwapRoleButtonVisible = false;
    }

    public IEnumerable GetErrors(string propertyName)
    {
        // Each check returns no errors for an untouched field unless ForceValidateAll is set. Any
        // other property name goes straight to the base.
        if (propertyName == nameof(FullName) && !_fullNameTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(IdCardNumber) && !_idCardNumberTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(Address) && !_addressTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(Email) && !_emailTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();
        if (propertyName == nameof(TotalAmountText) && !_totalAmountTextTouched && !ForceValidateAll)
            return Enumerable.Empty<object>();

        return base.GetErrors(propertyName);
    }

    public void ValidateAllCustom()
    {
        // After the base validation, calling the handlers marks name, ID card, address and amount
        // as touched, so GetErrors stops hiding their errors.
        ValidateAllProperties();
        OnFullNameChanged(FullName);
        OnIdCardNumberChanged(IdCardNumber);
        OnAddressChanged(Address);
        OnTotalAmountTextChanged(TotalAmountText);
    }

    partial void OnSelectedAmountChanged(GPAAmountOption value)
    {
        if (value != null)
            TotalAmountText = value.Amount.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The generated setter calls this only when the value actually changes.
    /// </summary>
    partial void OnTotalAmountTextChanged(string value)
    {
        _totalAmountTextTouched = true;

        // The "0" test runs after removing commas only. "0,0" becomes "00", skips this branch and
        // is reported below as "Invalid amount".
        if (string.IsNullOrWhiteSpace(value) || value.Replace(",", "") == "0")
        {
            AddError(nameof(TotalAmountText), "Required");
        }
        else
        {
            // Loại bỏ ký tự không phải số (ví dụ dấu phẩy do người dùng nhập)
            var cleaned = "";
            foreach (var c in value)
            {
                if (char.IsDigit(c))
                    cleaned += c;
            }

            // Parsing fails when no digits remain, as with "abc", or when the digits overflow a
            // long. Both cases give "Invalid number format".
            if (long.TryParse(cleaned, out var number))
            {
                // Anything below the price of one signature is rejected: "2,500" fails here, while
                // "1a2,500" becomes 12500 and passes.
                if (number < DefaultAmountPerSignature)
                {
                    AddError(nameof(TotalAmountText), "Invalid amount");
                }
                else
                {
                    ClearErrors(nameof(TotalAmountText));
                }

                // Cập nhật lại định dạng hiển thị
                _totalAmountText = number.ToString("N0", CultureInfo.InvariantCulture);
                // The value goes into the backing field instead of the property, so setting it
                // does not call this handler again. PropertyChanged is then raised by hand so the
                // view shows the reformatted text.
                OnPropertyChanged(nameof(TotalAmountText));
            }
            else
            {
                AddError(nameof(TotalAmountText), "Invalid number format");

            }
        }

        // Raised on every path, including error paths, because both values are computed from the
        // text.
        OnPropertyChanged(nameof(SignatureCount));
        OnPropertyChanged(nameof(FormattedTotalAmount));
    }


    // Helpful Vars
    public bool IsValidFullName => !string.IsNullOrEmpty(FullName);
    public bool IsVaildIdCardNumber => !string.IsNullOrEmpty(IdCardNumber);
    public bool IsValidAddress => !string.IsNullOrEmpty(Address);
    /// <summary>
    /// An empty email counts as valid. Only non-empty input is checked by GPAHelper.ValidateEmail.
    /// </summary>
    public bool IsValidEmail => string.IsNullOrEmpty(Email) || GPAHelper.ValidateEmail(Email);

    public bool IsReadySumit =>
        IsValidFullName &&
        IsVaildIdCardNumber &&
        IsValidAddress &&
        IsValidEmail &&
        CheckedPolicy;

    partial void OnFullNameChanged(string value)
    {
        _fullNameTouched = true;
        // IsReadySumit is computed and has no notification of its own, so each field handler
        // raises it explicitly.
        OnPropertyChanged(nameof(FullName));
        OnPropertyChanged(nameof(IsReadySumit));
    }

    partial void OnIdCardNumberChanged(string value)
    {
        _idCardNumberTouched = true;
        OnPropertyChanged(nameof(IdCardNumber));
        OnPropertyChanged(nameof(IsReadySumit));
    }

    partial void OnAddressChanged(string value)
    {
        _addressTouched = true;
        OnPropertyChanged(nameof(Address));
        OnPropertyChanged(nameof(IsReadySumit));
    }

    partial void OnEmailChanged(string value)
    {
        _emailTouched = true;
        OnPropertyChanged(nameof(Email));
        OnPropertyChanged(nameof(IsReadySumit));
    }

    partial void OnCheckedPolicyChanged(bool value)
    {
        OnPropertyChanged(nameof(IsReadySumit));
    }


    /// <summary>
    /// The logger name is the type name without its namespace.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalInvitationPackageInfoViewModel)));

    [RelayCommand]
    public void SubmitPlanBilling()
    {
        try
        {
            // Without navigation, root and parent the command silently does nothing. This is also
            // the case for the parameterless constructor.
            if (_navigationService != null && RootViewModel != null && ParentViewModel != null)
            {
                if (PlanBillingSharedDataModel == null)
                {
                    return;
                }

                // Calls base.GetErrors directly, bypassing the touched filter, so an amount error
                // blocks submission even when the view is not showing it.
                if (base.GetErrors(nameof(TotalAmountText)).Cast<object>().Any())
                {
                    Logger.Error("INVALID AMOUNT " + TotalAmountText);
                    return;
                }

                // Good to go

                AuthSharedDataModel = new()
                {
                    CurrentAccount = new GPAAccountInfoModel
                    {
                        PersonalName = FullName,
                        PersonalNumber = IdCardNumber,
                        ContactAddress = Address,
                        ContactEmail = Email,
                    },
                };

                // Stores the signature count and the culture-formatted amount in the shared plan
                // info so the payment step can read them.
                PlanBillingSharedDataModel.PlanInfo.SignaturesCalculated = SignatureCount;
                PlanBillingSharedDataModel.PlanInfo.AmountCalculated = FormattedTotalAmount;
                // The payment details are filled with fixed values, and the payment amount matches
                // the formatted total.
                PlanBillingSharedDataModel.PaymentInfoModel.BankName = "ACB";
                PlanBillingSharedDataModel.PaymentInfoModel.AccountBankNumber = "000000000000";
                PlanBillingSharedDataModel.PaymentInfoModel.Beneficiary = "SAMPLE PAYEE LTD";
                PlanBillingSharedDataModel.PaymentInfoModel.Content = "PAYMENT-REFERENCE";
                PlanBillingSharedDataModel.PaymentInfoModel.Amount = FormattedTotalAmount;

                // Redirect to Payment page
                var paymentViewModel = new GPAPlanBillingPersonalInvitationPaymentViewModel(_navigationService, RootViewModel, this);
                ChildViewModel = paymentViewModel;
                // ChildViewModel is assigned before navigating, so it already points at the
                // payment view model when navigation happens.
                _navigationService.NavigateTo(paymentViewModel);

                // Record to back stack
                GPABaseViewModel.BackStack.Push(
                    new GPABaseViewModel.BackToViewArgs(_navigationService, this)
                );

                Logger.Info("SUBMITTED PLAN BILLING");

                // Runs only on a successful submit. Every early return above skips it.
                CloseAction?.Invoke();
            }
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
            if (_navigationService != null && ParentViewModel != null)
            {
                // Navigation happens first. The stack is checked afterwards so that a stale entry
                // for the parent is not left behind.
                _navigationService.NavigateTo(ParentViewModel);

                // Check if need remove backstack
                if (GPABaseViewModel.BackStack.Count > 0)
                {
                    GPABaseViewModel.BackToViewArgs args = GPABaseViewModel.BackStack.Peek();
                    // The entry is popped only when the top of the stack is the parent. Entries
                    // for other views are left in place.
                    if (args.ViewModelToBack == ParentViewModel)
                    {
                        GPABaseViewModel.BackStack.Pop();
                    }
                }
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
            if (_navigationService != null && ParentViewModel != null && RootViewModel != null)
            {
                // Reuses Back, but this guard also requires RootViewModel, which Back does not
                // check.
                BackCommand.Execute(null);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    [RelayCommand]
    public async Task Cancel()
    {
        // Closes first, then awaits hiding the loading indicator.
        CloseAction?.Invoke();

        await GPAHelper.CloseLoadingAsync();
    }
}
