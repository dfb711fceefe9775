/*
 * Backs the enterprise plan picker. It exposes each tier's price and signature count, lowercase
 * "true"/"false" flags that mark the current tier and billing period, and one label per tier
 * button saying whether picking that tier is an upgrade, a downgrade, a switch or the current
 * plan. The constructor takes the shared plan data from a GPAMainPlanBillingViewModel parent and
 * listens for plan and language changes. Changes to IsYearly and IsPayAsSignPlan re-run pricing
 * and re-raise the label notifications. When a package is picked, PlanBillingPackageInfo fills
 * TargetPlanInfo from the current plan and SelectedPlanInfo from the choice, takes the confirm
 * type from the button label, and opens a modal confirmation dialog that receives this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System;
using log4net;
using ValleVia.Views.Dialogs;
using ValleVia.ViewModels.Bases;
using ValleVia.Services;
using ValleVia.Helpers;
using ValleVia.Enums;
using ValleVia.ViewModels.Dialogs;
using ValleVia.Models.Controls.Certificate;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs.PlanBilling;
using ValleVia.Extensions;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.PlanBilling;

namespace ValleVia.ViewModels.Controls.PlanBilling.Enterprise;

public partial class GPAPlanBillingEnterprisePackageViewModel : GPABaseViewModel
{
    /// <summary>
    /// Null when the parameterless constructor is used. PlanBillingPackageInfo then returns at
    /// once, so no dialog can open.
    /// </summary>
    private readonly GPANavigationService _navigationService;

    public Action? CloseAction { get; set; }

    /// <summary>
    /// Taken from a GPAMainPlanBillingViewModel parent in the constructor and left null for any
    /// other parent. Every flag, every label and the package command read the current plan from its
    /// PlanInfo.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

    /// <summary>
    /// Describes the package the user just picked and is built by PlanBillingPackageInfo before the
    /// confirmation dialog opens. The same instance is overwritten on each pick, so any field a
    /// case does not set keeps its earlier value.
    /// </summary>
    [ObservableProperty]
    private GPAPlanInfoModel _selectedPlanInfo = new();

    /// <summary>
    /// Snapshot of the account's current plan (package, dates, display type and amount), refilled
    /// at the start of each PlanBillingPackageInfo call.
    /// </summary>
    [ObservableProperty]
    private GPAPlanInfoModel _targetPlanInfo = new();

    /// <summary>
    /// Set from the constructor argument. Only a GPAMainPlanBillingViewModel parent supplies shared
    /// plan data and the remaining balance.
    /// </summary>
    [ObservableProperty]
    private GPABaseViewModel? _parentViewModel;

    /// <summary>
    /// True only when the current plan's PlanType is ANNUALLY; a null shared model, a null type or
    /// any other type gives false. The listed properties are re-raised on each change, and
    /// OnIsYearlyChanged refreshes prices and button labels.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSmallPlanMonthly))]
    [NotifyPropertyChangedFor(nameof(IsSmallPlanYearly))]
    [NotifyPropertyChangedFor(nameof(IsMediumPlanMonthly))]
    [NotifyPropertyChangedFor(nameof(IsMediumPlanYearly))]
    [NotifyPropertyChangedFor(nameof(IsLargePlanMonthly))]
    [NotifyPropertyChangedFor(nameof(IsLargePlanYearly))]
    [NotifyPropertyChangedFor(nameof(IsExtraLargePlanMonthly))]
    [NotifyPropertyChangedFor(nameof(IsExtraLargePlanYearly))]
    [NotifyPropertyChangedFor(nameof(IsPayAsSignPlan))]
    private bool _isYearly;

    /// <summary>
    /// Each flag here is the lowercase string "true" or "false", and is "true" only when the
    /// current plan has that exact package and type. A null shared model or PlanInfo makes the
    /// first comparison false, so the second is never evaluated. For a current ENTERPRISE_LARGE
    /// ANNUALLY plan, only IsLargePlanYearly reads "true".
    /// </summary>
    public string IsSmallPlanYearly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY).ToString().ToLower();
    public string IsSmallPlanMonthly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.MONTHLY).ToString().ToLower();
    public string IsMediumPlanYearly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY).ToString().ToLower();
    public string IsMediumPlanMonthly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.MONTHLY).ToString().ToLower();
    public string IsLargePlanYearly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY).ToString().ToLower();
    public string IsLargePlanMonthly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.MONTHLY).ToString().ToLower();
    public string IsExtraLargePlanYearly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY).ToString().ToLower();
    public string IsExtraLargePlanMonthly => (PlanBillingSharedDataModel?.PlanInfo?.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE && PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.MONTHLY).ToString().ToLower();
    /// <summary>
    /// True for the pay-as-you-sign package whatever its PlanType. It is not in the IsYearly
    /// notification list, so the plan-info handler raises it separately.
    /// </summary>
    public string IsPayAsSign => ((PlanBillingSharedDataModel?.PlanInfo != null) && PlanBillingSharedDataModel.PlanInfo.PlanPackage == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN).ToString().ToLower();

    /// <summary>
    /// Prices and signature counts per tier and period, held as text taken from the enum
    /// descriptions in UpdateText. PlanBillingPackageInfo copies them into SelectedPlanInfo and
    /// TargetPlanInfo.
    /// </summary>
    [ObservableProperty]
    private string? _smallTotalAmountMonth;
    [ObservableProperty]
    private string? _smallTotalAmountYear;
    [ObservableProperty]
    private string? _smallTotalSignaturesMonth;
    [ObservableProperty]
    private string? _smallTotalSignaturesYear;

    [ObservableProperty]
    private string? _mediumTotalAmountMonth;
    [ObservableProperty]
    private string? _mediumTotalAmountYear;
    [ObservableProperty]
    private string? _mediumTotalSignaturesMonth;
    [ObservableProperty]
    private string? _mediumTotalSignaturesYear;

    [ObservableProperty]
    private string? _largeTotalAmountMonth;
    [ObservableProperty]
    private string? _largeTotalAmountYear;
    [ObservableProperty]
    private string? _largeTotalSignaturesMonth;
    [ObservableProperty]
    private string? _largeTotalSignaturesYear;

    [ObservableProperty]
    private string? _extraLargeTotalAmountMonth;
    [ObservableProperty]
    private string? _extraLargeTotalAmountYear;
    [ObservableProperty]
    private string? _extraLargeTotalSignaturesMonth;
    [ObservableProperty]
    private string? _extraLargeTotalSignaturesYear;

    /// <summary>
    /// The pay-as-you-sign pair follows the value IsYearly had when UpdateText last ran, taking
    /// either the yearly or the monthly descriptions.
    /// </summary>
    [ObservableProperty]
    private string? _payAsSignTotalAmount;
    [ObservableProperty]
    private string? _payAsSignTotalSignatures;
    /// <summary>
    /// Set when the signed-in account's role is ENTERPRISE_PAY_AS_YOU_SIGN. While it is true, every
    /// tier label reads as the switch text and the pay-as-you-sign label reads as the current-plan
    /// text.
    /// </summary>
    [ObservableProperty]
    private bool _isPayAsSignPlanTarget = false;
    /// <summary>
    /// Uses the same account-role test as the flag above, but a change here also recomputes
    /// IsShowNormalMonthPlan through OnIsPayAsSignPlanChanged.
    /// </summary>
    [ObservableProperty]
    private bool _isPayAsSignPlan = false;
    /// <summary>
    /// Kept equal to !IsYearly &amp;&amp; !IsPayAsSignPlan by the two change hooks at the end of
    /// the class. A monthly plan on an account that is not pay-as-you-sign gives true; a yearly
    /// plan or a pay-as-you-sign account gives false.
    /// </summary>
    [ObservableProperty]
    private bool _isShowNormalMonthPlan = false;

    /// <summary>
    /// Computed on every read, so the view gets new text only after a property-changed notification
    /// for that name. Each read also rewrites PayAsSignButtonText, as a side effect of
    /// GetPlanButtonText.
    /// </summary>
    public string SmallMonthlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL, GPAPlanBillingEnum.PlanType.MONTHLY);
    public string SmallYearlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL, GPAPlanBillingEnum.PlanType.ANNUALLY);
    public string MediumMonthlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM, GPAPlanBillingEnum.PlanType.MONTHLY);
    public string MediumYearlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM, GPAPlanBillingEnum.PlanType.ANNUALLY);
    public string LargeMonthlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE, GPAPlanBillingEnum.PlanType.MONTHLY);
    public string LargeYearlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE, GPAPlanBillingEnum.PlanType.ANNUALLY);
    public string ExLargeMonthlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE, GPAPlanBillingEnum.PlanType.MONTHLY);
    public string ExLargeYearlyButtonText => GetPlanButtonText(GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE, GPAPlanBillingEnum.PlanType.ANNUALLY);


    /// <summary>
    /// The logger is named after the class with its namespace removed, through the helper.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePackageViewModel)));

    /// <summary>
    /// Written by GetPlanButtonText whenever any tier label is read, rather than computed on its
    /// own.
    /// </summary>
    [ObservableProperty]
    private string? _payAsSignButtonText;

    /// <summary>
    /// Localized labels cached from the language service. GetPlanButtonText returns them as button
    /// labels, and PlanBillingPackageInfo matches those labels back against them with Contains to
    /// pick the confirm type. OnLanguageChanged reloads them.
    /// </summary>
    private string _currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
    private string _upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
    private string _downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
    private string _switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
    private string _switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
    private string _switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");

    /// <summary>
    /// Relies on the field initializers for the labels, so the shared data, parent and navigation
    /// service stay null. Tier labels then fall back to the upgrade text, and the package command
    /// does nothing.
    /// </summary>
    public GPAPlanBillingEnterprisePackageViewModel()
    {
        // Fills the price and signature strings. IsYearly is false here, so the pay-as-you-sign
        // pair gets the monthly descriptions.
        UpdateText();
        // Subscribes to language changes so the cached labels follow the active language.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged; ;
    }

    /// <summary>
    /// Wires up the navigation service and parent, pulls in the shared plan data, and seeds the
    /// yearly and pay-as-you-sign flags. It then sets the window title and subscribes to plan and
    /// language changes.
    /// </summary>
    public GPAPlanBillingEnterprisePackageViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel)
    {
        Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePackageViewModel)));
        _selectedPlanInfo = new();
        _targetPlanInfo = new();

        // Loads the six labels from the language service so they match the language active at
        // construction.
        _currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
        _upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
        _downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
        _switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
        _switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
        _switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");

        _navigationService = navigationService;
        // Goes through the generated setter, so a ParentViewModel change notification is raised.
        ParentViewModel = parentViewModel;

        // Only this parent type supplies shared plan data. For any other parent the shared model
        // stays null and every flag reads "false".
        if (ParentViewModel is GPAMainPlanBillingViewModel mainPlanBillingViewModel)
        {
            PlanBillingSharedDataModel = mainPlanBillingViewModel.PlanBillingSharedDataModel;
            // Setting IsYearly to true fires OnIsYearlyChanged, which runs UpdateText and
            // recomputes IsShowNormalMonthPlan before IsPayAsSignPlan is known. Setting false
            // leaves the value unchanged, so no hook fires.
            IsYearly = PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY;

            // IsPayAsSignPlan is still false at this point. If the next line sets it true,
            // OnIsPayAsSignPlanChanged sets this value back to false.
            IsShowNormalMonthPlan = !IsYearly && !IsPayAsSignPlan;

            // Both pay-as-you-sign flags come from the signed-in account's role, not from
            // PlanInfo. A null AuthSharedDataModel or CurrentAccount gives false.
            IsPayAsSignPlan = mainPlanBillingViewModel.AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
            IsPayAsSignPlanTarget = mainPlanBillingViewModel.AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
        }

        // Sets the window title and hides the role-swap button while this page is shown.
        AppModelBase.WindowTitle = "Plans And Billing";
        AppModelBase.IsSwapRoleButtonVisible = false;

        // Runs again once IsYearly is settled, so the pay-as-you-sign prices use the yearly or
        // monthly descriptions to match.
        UpdateText();

        // The handler is attached to the PlanInfo instance present now. A PlanInfo object later
        // put in its place on the shared model is not observed.
        if (PlanBillingSharedDataModel?.PlanInfo != null)
            PlanBillingSharedDataModel.PlanInfo.PropertyChanged += OnPlanBillingSharedDataModelPropPropertyChanged; ;
        // Subscribes to language changes, as the parameterless constructor does.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged; ;
    }


    /// <summary>
    /// Bound as PlanBillingPackageInfoCommand with a package name string such as
    /// "ENTERPRISE_SMALL_MONTHLY". It snapshots the current plan into TargetPlanInfo, describes the
    /// chosen package in SelectedPlanInfo, sets the confirm type from that tier's button label and
    /// opens the modal confirmation dialog. Any exception is logged and not rethrown.
    /// </summary>
    [RelayCommand]
    public void PlanBillingPackageInfo(string planName)
    {
        try
        {
            // Without the navigation service, the parent or the shared data there is nothing to
            // show, so the call returns without logging.
            if (_navigationService == null || ParentViewModel == null || PlanBillingSharedDataModel == null) return;

            // Enum.TryParse also accepts numeric strings, even ones that match no named member;
            // such values pass here and end in the switch's default log entry. A null or unknown
            // name goes to the warning in the else branch.
            if (Enum.TryParse(planName, out GPAPlanBillingEnum.PlanPackageType planPackage))
            {
                GPAMainDigalogViewModel? dialogViewModel = null;
                GPAGeneralDialog? generalDialog = null;

                // TargetPlanInfo starts as a copy of the current package and its dates.
                TargetPlanInfo.PlanPackage = PlanBillingSharedDataModel.PlanInfo.PlanPackage;
                TargetPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                TargetPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                // One clock reading is shared by the start date and the computed end date. endDate
                // defaults to one year ahead, and each named case overwrites it.
                var dateTimeNow = DateTime.Now;
                var endDate = dateTimeNow.AddYears(1);

                // A null current PlanType takes the annual branch further down, the same as any
                // type other than MONTHLY.
                if (PlanBillingSharedDataModel.PlanInfo.PlanType != null)
                {
                    // MONTHLY maps to its display variant, and the amount comes from the matching
                    // tier's monthly price.
                    if (PlanBillingSharedDataModel.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.MONTHLY)
                    {

                        TargetPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;

                        switch (PlanBillingSharedDataModel.PlanInfo.PlanPackage)
                        {
                            // TotalAmount and AmountCalculated both get the same tier price
                            // string. TotalSignatures is not set in the tier cases and keeps its
                            // earlier value.
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL:
                                TargetPlanInfo.TotalAmount = SmallTotalAmountMonth;
                                TargetPlanInfo.AmountCalculated = SmallTotalAmountMonth;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM:
                                TargetPlanInfo.TotalAmount = MediumTotalAmountMonth;
                                TargetPlanInfo.AmountCalculated = MediumTotalAmountMonth;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE:
                                TargetPlanInfo.TotalAmount = LargeTotalAmountMonth;
                                TargetPlanInfo.AmountCalculated = LargeTotalAmountMonth;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE:
                                TargetPlanInfo.TotalAmount = ExtraLargeTotalAmountMonth;
                                TargetPlanInfo.AmountCalculated = ExtraLargeTotalAmountMonth;
                                break;
                            // Non-tier packages such as pay-as-you-sign take the amount and
                            // signatures from the current plan, and the remaining balance from the
                            // parent's shared data. The balance is formatted with N0, so 12345
                            // becomes "12,345" under an en-US culture, with no decimals.
                            default:
                                if (ParentViewModel is GPAMainPlanBillingViewModel mainViewModel)
                                {
                                    TargetPlanInfo.TotalAmount = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalAmount;
                                    TargetPlanInfo.AmountCalculated = mainViewModel.ParentViewModel?.SharedDataModel?.BalanceLeft.ToString("N0");
                                    TargetPlanInfo.TotalSignatures = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalSignatures;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Any non-null type other than MONTHLY is shown as annual, with the yearly
                        // tier prices.
                        TargetPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;

                        switch (PlanBillingSharedDataModel.PlanInfo.PlanPackage)
                        {
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL:
                                TargetPlanInfo.TotalAmount = SmallTotalAmountYear;
                                TargetPlanInfo.AmountCalculated = SmallTotalAmountYear;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM:
                                TargetPlanInfo.TotalAmount = MediumTotalAmountYear;
                                TargetPlanInfo.AmountCalculated = MediumTotalAmountYear;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE:
                                TargetPlanInfo.TotalAmount = LargeTotalAmountYear;
                                TargetPlanInfo.AmountCalculated = LargeTotalAmountYear;
                                break;
                            case GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE:
                                TargetPlanInfo.TotalAmount = ExtraLargeTotalAmountYear;
                                TargetPlanInfo.AmountCalculated = ExtraLargeTotalAmountYear;
                                break;
                            default:
                                if (ParentViewModel is GPAMainPlanBillingViewModel mainViewModel)
                                {
                                    TargetPlanInfo.TotalAmount = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalAmount;
                                    TargetPlanInfo.AmountCalculated = mainViewModel.ParentViewModel?.SharedDataModel?.BalanceLeft.ToString("N0");
                                    TargetPlanInfo.TotalSignatures = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalSignatures;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // A null PlanType is handled exactly like the annual branch above.
                    TargetPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;

                    switch (PlanBillingSharedDataModel.PlanInfo.PlanPackage)
                    {
                        case GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL:
                            TargetPlanInfo.TotalAmount = SmallTotalAmountYear;
                            TargetPlanInfo.AmountCalculated = SmallTotalAmountYear;
                            break;
                        case GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM:
                            TargetPlanInfo.TotalAmount = MediumTotalAmountYear;
                            TargetPlanInfo.AmountCalculated = MediumTotalAmountYear;
                            break;
                        case GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE:
                            TargetPlanInfo.TotalAmount = LargeTotalAmountYear;
                            TargetPlanInfo.AmountCalculated = LargeTotalAmountYear;
                            break;
                        case GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE:
                            TargetPlanInfo.TotalAmount = ExtraLargeTotalAmountYear;
                            TargetPlanInfo.AmountCalculated = ExtraLargeTotalAmountYear;
                            break;
                        default:
                            if (ParentViewModel is GPAMainPlanBillingViewModel mainViewModel)
                            {
                                TargetPlanInfo.TotalAmount = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalAmount;
                                TargetPlanInfo.AmountCalculated = mainViewModel.ParentViewModel?.SharedDataModel?.BalanceLeft.ToString("N0");
                                TargetPlanInfo.TotalSignatures = mainViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalSignatures;
                            }
                            break;
                    }
                }


                // The start date is today for every pick, formatted with the helper's
                // DateMonthYear pattern and a slash delimiter. The pay-as-you-sign case replaces
                // it with the current plan's start date.
                SelectedPlanInfo.StartDate = GPADateTimeHelper.Format(dateTimeNow, GPAHelperEnum.DateTimePattern.DateMonthYear, GPAHelperEnum.DateTimeDelimiter.Slash);

                switch (planPackage)
                {
                    #region SMALL

                    // Small monthly: fills SelectedPlanInfo from the small monthly prices and sets
                    // the end date one month ahead.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_SMALL_MONTHLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (SmallTotalAmountMonth);
                        SelectedPlanInfo.TotalSignatures = (SmallTotalSignaturesMonth);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                        endDate = dateTimeNow.AddMonths(1);

                        // Only this case also overwrites TargetPlanInfo.TotalAmount, with the
                        // small monthly price.
                        TargetPlanInfo.TotalAmount = SmallTotalAmountMonth;

                        // The confirm type is inferred from the label GetPlanButtonText gives this
                        // tier. The checks run in order and a later match overrides an earlier
                        // one. If the label is the current-plan text, none match and
                        // PlanConfirmType keeps its previous value.
                        if (SmallMonthlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (SmallMonthlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (SmallMonthlyButtonText.Contains(_switchToAnnualPlanText) || SmallMonthlyButtonText.Contains(_switchToMonthlyPlanText) || SmallMonthlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        // The dialog host has no preset action and is owned by the main window.
                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            // The title is set directly on the dialog's TextBlock, not through a
                            // binding.
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            // The confirmation view model receives this view model, and its
                            // CloseAction closes the hosting window.
                            var confirmDialogViewModel = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close()
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel);
                            // ShowDialog is modal, so this call returns only after the dialog
                            // closes. SelectedPlanInfo.ExpirationDate, set after the switch, is
                            // therefore assigned only then.
                            generalDialog.ShowDialog();
                        break;
                    // Small yearly: yearly prices and an end date one year ahead. TargetPlanInfo
                    // keeps the amount set before the switch.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_SMALL_YEARLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (SmallTotalAmountYear);
                        SelectedPlanInfo.TotalSignatures = (SmallTotalSignaturesYear);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                        endDate = dateTimeNow.AddYears(1);

                        // Uses the same ordered label matching as the monthly case.
                        if (SmallYearlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (SmallYearlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (SmallYearlyButtonText.Contains(_switchToAnnualPlanText) || SmallYearlyButtonText.Contains(_switchToMonthlyPlanText) || SmallYearlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel2 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close(),
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel2);
                            generalDialog.ShowDialog();
                        break;
                    #endregion

                    #region MEDIUM
                    // Medium monthly: the same pattern with the medium monthly prices and a
                    // one-month end date.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_MEDIUM_MONTHLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (MediumTotalAmountMonth);
                        SelectedPlanInfo.TotalSignatures = (MediumTotalSignaturesMonth);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                        endDate = dateTimeNow.AddMonths(1);

                        if (MediumMonthlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (MediumMonthlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (MediumMonthlyButtonText.Contains(_switchToAnnualPlanText) || MediumMonthlyButtonText.Contains(_switchToMonthlyPlanText) || MediumMonthlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        // Each case builds its own dialog host and confirmation view model; none
                        // is reused between calls.
                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel3 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close(),
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel3);
                            generalDialog.ShowDialog();
                        break;
                    // Medium yearly: medium yearly prices and a one-year end date.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_MEDIUM_YEARLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (MediumTotalAmountYear);
                        SelectedPlanInfo.TotalSignatures = (MediumTotalSignaturesYear);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                        endDate = dateTimeNow.AddYears(1);

                        if (MediumYearlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (MediumYearlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (MediumYearlyButtonText.Contains(_switchToAnnualPlanText) || MediumYearlyButtonText.Contains(_switchToMonthlyPlanText) || MediumYearlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel4 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close(),
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel4);
                            generalDialog.ShowDialog();
                        break;
                    #endregion

                    #region LARGE
                    // Large monthly: large monthly prices and a one-month end date.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_LARGE_MONTHLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (LargeTotalAmountMonth);
                        SelectedPlanInfo.TotalSignatures = (LargeTotalSignaturesMonth);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                        endDate = dateTimeNow.AddMonths(1);

                        if (LargeMonthlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (LargeMonthlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (LargeMonthlyButtonText.Contains(_switchToAnnualPlanText) || LargeMonthlyButtonText.Contains(_switchToMonthlyPlanText) || LargeMonthlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel5 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close(),
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel5);
                            generalDialog.ShowDialog();
                        break;
                    // Large yearly: large yearly prices and a one-year end date.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_LARGE_YEARLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (LargeTotalAmountYear);
                        SelectedPlanInfo.TotalSignatures = (LargeTotalSignaturesYear);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                        endDate = dateTimeNow.AddYears(1);

                        if (LargeYearlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (LargeYearlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (LargeYearlyButtonText.Contains(_switchToAnnualPlanText) || LargeYearlyButtonText.Contains(_switchToMonthlyPlanText) || LargeYearlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel6 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close(),
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel6);
                            generalDialog.ShowDialog();
                        break;
                    #endregion

                    #region EXTRA LARGE
                    // Extra large monthly: reads its label from the ExLarge property names.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_EXTRA_LARGE_MONTHLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (ExtraLargeTotalAmountMonth);
                        SelectedPlanInfo.TotalSignatures = (ExtraLargeTotalSignaturesMonth);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                        endDate = dateTimeNow.AddMonths(1);

                        if (ExLargeMonthlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (ExLargeMonthlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (ExLargeMonthlyButtonText.Contains(_switchToAnnualPlanText) || ExLargeMonthlyButtonText.Contains(_switchToMonthlyPlanText) || ExLargeMonthlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel7 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close()
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel7);
                            generalDialog.ShowDialog();
                        break;
                    // Extra large yearly: extra large yearly prices and a one-year end date.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_EXTRA_LARGE_YEARLY:

                        SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                        SelectedPlanInfo.TotalAmount = (ExtraLargeTotalAmountYear);
                        SelectedPlanInfo.TotalSignatures = (ExtraLargeTotalSignaturesYear);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                        endDate = dateTimeNow.AddYears(1);

                        if (ExLargeYearlyButtonText.Contains(_upgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.UPGRADE;
                        if (ExLargeYearlyButtonText.Contains(_downgradePlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE;
                        if (ExLargeYearlyButtonText.Contains(_switchToAnnualPlanText) || ExLargeYearlyButtonText.Contains(_switchToMonthlyPlanText) || ExLargeYearlyButtonText.Contains(_switchPlanText))
                            SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel8 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close()
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel8);
                            generalDialog.ShowDialog();
                        break;
                    #endregion

                    #region PAY AS YOU SIGN
                    // Pay-as-you-sign: PlanType is not set here, so SelectedPlanInfo keeps the
                    // type from any earlier pick. The confirm type is always SWITCH, the start
                    // date is the current plan's, and the expiration text is the localized NoLimit
                    // value.
                    case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_PAY_AS_YOU_SIGN:

                        SelectedPlanInfo.TotalAmount = (PayAsSignTotalAmount);
                        SelectedPlanInfo.TotalSignatures = (PayAsSignTotalSignatures);
                        SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                        SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                        SelectedPlanInfo.ExpirationDate = GPALanguageService.Instance.GetValue("NoLimit");
                        SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;
                        // endDate is today, so once the dialog closes the assignment after the
                        // switch replaces the NoLimit text with today's formatted date.
                        endDate = dateTimeNow;

                        dialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                            generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = dialogViewModel,
                                Owner = System.Windows.Application.Current.MainWindow,
                            };
                            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";
                            var confirmDialogViewModel9 = new GPAPlanBillingConfirmChangePlanViewModel(_navigationService, this)
                            {
                                CloseAction = () => generalDialog.Close()
                            };
                            dialogViewModel.NavigateToDialog(confirmDialogViewModel9);
                            generalDialog.ShowDialog();
                        break;
                    #endregion

                    // Parsed values with no case, including numeric strings, are only logged. No
                    // dialog opens, but the expiration date after the switch is still set one year
                    // ahead.
                    default:
                        Logger.Error($"[COMMAND] UNHANDLED PLAN {planPackage}");
                        break;
                }

                // Runs after any dialog has closed. endDate is one month or one year from now, or
                // today for pay-as-you-sign.
                SelectedPlanInfo.ExpirationDate = GPADateTimeHelper.Format(endDate, GPAHelperEnum.DateTimePattern.DateMonthYear, GPAHelperEnum.DateTimeDelimiter.Slash);
            }
            else
            {
                // Reached when planName is null or names no PlanPackageType member.
                Logger.Warn($"[COMMAND] CANNOT PARSE  PARAMETER '{planName}' TO [UserRoleLevel]");
            }
        }
        catch (Exception ex) { Logger.Error(ex); }
    }

    /// <summary>
    /// Sets every tier price and signature string from the pricing enum descriptions; each
    /// generated setter raises PropertyChanged only when the text differs. It runs at construction
    /// and on every IsYearly change, and only the pay-as-you-sign pair depends on IsYearly.
    /// </summary>
    private void UpdateText()
    {
        SmallTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_MONTHLY_TOTAL_AMOUNT.GetDescription();
        SmallTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_YEARLY_TOTAL_AMOUNT.GetDescription();
        SmallTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_MONTHLY_TOTAL_SIGNATURES.GetDescription();
        SmallTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_YEARLY_TOTAL_SIGNATURES.GetDescription();

        MediumTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_MONTHLY_TOTAL_AMOUNT.GetDescription();
        MediumTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_YEARLY_TOTAL_AMOUNT.GetDescription();
        MediumTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_MONTHLY_TOTAL_SIGNATURES.GetDescription();
        MediumTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_YEARLY_TOTAL_SIGNATURES.GetDescription();

        LargeTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_MONTHLY_TOTAL_AMOUNT.GetDescription();
        LargeTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_YEARLY_TOTAL_AMOUNT.GetDescription();
        LargeTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_MONTHLY_TOTAL_SIGNATURES.GetDescription();
        LargeTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_YEARLY_TOTAL_SIGNATURES.GetDescription();

        ExtraLargeTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_MONTHLY_TOTAL_AMOUNT.GetDescription();
        ExtraLargeTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_YEARLY_TOTAL_AMOUNT.GetDescription();
        ExtraLargeTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_MONTHLY_TOTAL_SIGNATURES.GetDescription();
        ExtraLargeTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_YEARLY_TOTAL_SIGNATURES.GetDescription();

        // With IsYearly true the PAY_AS_SIGN_YEARLY descriptions are used; with false, the monthly
        // ones.
        PayAsSignTotalAmount = IsYearly ? GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_YEARLY_TOTAL_AMOUNT.GetDescription() : GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT.GetDescription();
        PayAsSignTotalSignatures = IsYearly ? GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_YEARLY_TOTAL_SIGNATURES.GetDescription() : GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES.GetDescription();
    }

    /// <summary>
    /// Another label rule, which weighs the billing period before the rank when the packages
    /// differ. With equal periods it compares ranks. Across periods it calls a move from the
    /// zero-value type to ANNUALLY an upgrade, and ANNUALLY to MONTHLY a downgrade, whatever the
    /// ranks. It also rewrites PayAsSignButtonText.
    /// </summary>
    private string GetPlanButtonTextBak(GPAAuthEnum.UserRoleLevel targetPackage, GPAPlanBillingEnum.PlanType targetType)
    {
        // A pay-as-you-sign account sees the switch text on every tier and the current-plan text
        // on the pay-as-you-sign button.
        if (IsPayAsSignPlanTarget)
        {
            PayAsSignButtonText = _currentPlanText;

            return _switchPlanText;
        }

        PayAsSignButtonText = _switchPlanText;

        var selectedPlanInfo = PlanBillingSharedDataModel?.PlanInfo;

        // With no current plan info, every tier shows the upgrade text.
        if (selectedPlanInfo == null) return _upgradePlanText;

        var currentPackage = selectedPlanInfo.PlanPackage;
        // A null PlanType becomes the enum's zero value.
        var selectedType = selectedPlanInfo.PlanType!.GetValueOrDefault();
        int currentRank = GetRole(currentPackage);
        int targetRank = GetRole(targetPackage);

        // ---------------------------
        // CASE 1: SAME ROLE
        // ---------------------------
        if (currentPackage == targetPackage)
        {
            // Case 1.1 → MONTHLY đang dùng → target ANNUALLY
            if (selectedType == targetType) return _currentPlanText;
            if (selectedType == 0 && targetType == GPAPlanBillingEnum.PlanType.ANNUALLY) return _switchToAnnualPlanText;

            // Case 1.2 → ANNUALLY đang dùng → target MONTHLY
            if (selectedType == GPAPlanBillingEnum.PlanType.ANNUALLY && targetType == GPAPlanBillingEnum.PlanType.MONTHLY) return _switchToMonthlyPlanText;
        }

        // ---------------------------
        // CASE 2: ROLE KHÁC
        // ---------------------------

        // Case 2.1 → Role khác nhưng cùng loại gói (monthly→monthly hoặc annually→annually)
        if (selectedType == targetType)
        {
            // With equal periods the rank alone decides; for example, SMALL to LARGE is an
            // upgrade.
            if (targetRank > currentRank) return _upgradePlanText;
            if (targetRank < currentRank) return _downgradePlanText;
            return _upgradePlanText; // trường hợp bằng rank nhưng khác role
        }

        // Case 2.2 / 2.3 → monthly ↔ annually

        if (selectedType == 0 && targetType == GPAPlanBillingEnum.PlanType.ANNUALLY)
            return _upgradePlanText; // vd MONTHLY_EXTRA_LARGE và ANNUALLY_LARGE

        if (selectedType == GPAPlanBillingEnum.PlanType.ANNUALLY &&
            targetType == GPAPlanBillingEnum.PlanType.MONTHLY)
            return _downgradePlanText; // vd ANNUALLY_SMALL và MONTHLY_MEDIUM

        // fallback
        return _upgradePlanText;
    }

    /// <summary>
    /// Label for one tier button, compared against the current plan in PlanBillingSharedDataModel.
    /// With a current ENTERPRISE_MEDIUM plan, the same package and type gives the current-plan
    /// text, ENTERPRISE_LARGE gives upgrade (rank 3 &gt; 2) and ENTERPRISE_SMALL gives downgrade (1
    /// &lt; 2), whatever the period. Each call also sets PayAsSignButtonText.
    /// </summary>
    private string GetPlanButtonText(GPAAuthEnum.UserRoleLevel targetPackage, GPAPlanBillingEnum.PlanType targetType)
    {
        // Checked first, so a pay-as-you-sign account sees the switch text on every tier
        // regardless of its plan info.
        if (IsPayAsSignPlanTarget)
        {
            PayAsSignButtonText = _currentPlanText;
            return _switchPlanText;
        }

        // Any other account sees the switch text on the pay-as-you-sign button.
        PayAsSignButtonText = _switchPlanText;

        var selectedPlanInfo = PlanBillingSharedDataModel?.PlanInfo;
        // Without plan info, every tier reads as an upgrade.
        if (selectedPlanInfo == null) return _upgradePlanText;

        var currentPackage = selectedPlanInfo.PlanPackage;
        // A null PlanType becomes the enum's zero value, which the checks below compare against 0.
        var selectedType = selectedPlanInfo.PlanType ?? 0;

        // GetRole gives 1 to 4 for the four tiers and 0 for anything else.
        int currentRank = GetRole(currentPackage);
        int targetRank = GetRole(targetPackage);

        // =====================================
        // 1) CASE: SAME PACKAGE ONLY TYPE DIFF
        // =====================================
        if (currentPackage == targetPackage)
        {
            // The same package with the same type is the current plan. A differing type gives
            // switch-to-annual only when moving from the zero value to ANNUALLY, and
            // switch-to-monthly for every other mismatch.
            if (selectedType == targetType) return _currentPlanText;

            return selectedType == 0 && targetType == GPAPlanBillingEnum.PlanType.ANNUALLY ? _switchToAnnualPlanText : _switchToMonthlyPlanText;
        }

        // =====================================
        // 2) CASE: DIFFERENT PACKAGE ROLES
        // =====================================

        // A) UPWARD ROLE = UPGRADE
        if (targetRank > currentRank) return _upgradePlanText;

        // B) DOWN ROLE = DOWNGRADE
        if (targetRank < currentRank) return _downgradePlanText;

        // C) SAME ROLE ONLY TYPE DIFF
        if (selectedType == targetType) return _upgradePlanText;

        // Reached only when the packages differ but their ranks match. For the eight tier labels
        // the target always ranks 1 to 4, so a current pay-as-you-sign plan, or any other rank-0
        // plan, has already returned the upgrade text above.
        if (selectedType == 0 && targetType == GPAPlanBillingEnum.PlanType.ANNUALLY)
            return _upgradePlanText;

        if (selectedType == GPAPlanBillingEnum.PlanType.ANNUALLY && targetType == GPAPlanBillingEnum.PlanType.MONTHLY)
            return _downgradePlanText;

        // fallback everything else
        return _upgradePlanText;
    }

    /// <summary>
    /// Reloads the six cached labels when the language changes. Only the fields change here; the
    /// tier label properties are re-read when their notifications are next raised, for example by
    /// an IsYearly change.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        try
        {
            _currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
            _upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
            _downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
            _switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
            _switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
            _switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");
        }
        catch (Exception ex) { Logger.Error(ex); }
    }

    // Ranking
    private int GetRole(GPAAuthEnum.UserRoleLevel role) => role switch
    {
        GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL => 1,
        GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM => 2,
        GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE => 3,
        GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE => 4,
        _ => 0
    };

    /// <summary>
    /// Reacts to PlanPackage or PlanType changes on the observed PlanInfo. nameof yields only the
    /// last identifier, so the test compares against "PlanPackage" and "PlanType". The flags are
    /// raised here explicitly because a package change with an unchanged period would not trigger
    /// the IsYearly notifications.
    /// </summary>
    void OnPlanBillingSharedDataModelPropPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GPAPlanBillingSharedDataModel.PlanInfo.PlanPackage) || e.PropertyName == nameof(GPAPlanBillingSharedDataModel.PlanInfo.PlanType))
        {
            // Setting IsYearly to a new value also fires OnIsYearlyChanged, which refreshes prices
            // and re-raises the label notifications.
            IsYearly = PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY;

            OnPropertyChanged(nameof(IsSmallPlanMonthly));
            OnPropertyChanged(nameof(IsSmallPlanYearly));
            OnPropertyChanged(nameof(IsMediumPlanMonthly));
            OnPropertyChanged(nameof(IsMediumPlanYearly));
            OnPropertyChanged(nameof(IsLargePlanMonthly));
            OnPropertyChanged(nameof(IsLargePlanYearly));
            OnPropertyChanged(nameof(IsExtraLargePlanMonthly));
            OnPropertyChanged(nameof(IsExtraLargePlanYearly));
            OnPropertyChanged(nameof(IsPayAsSignPlan));

            // IsPayAsSign is not covered by the IsYearly attributes, so it is raised here.
            OnPropertyChanged(nameof(IsPayAsSign));
        }
    }

    /// <summary>
    /// Generated hook that runs after IsYearly changes value. It refreshes the pay-as-you-sign
    /// prices, keeps IsShowNormalMonthPlan in step, and re-raises the label properties so bound
    /// buttons call GetPlanButtonText again.
    /// </summary>
    partial void OnIsYearlyChanged(bool value)
    {
        UpdateText();

        // Monthly khi không phải Pay-as-Sign và !Yearly
        IsShowNormalMonthPlan = !value && !IsPayAsSignPlan;

        // Notify button text
        OnPropertyChanged(nameof(SmallMonthlyButtonText));
        OnPropertyChanged(nameof(SmallYearlyButtonText));
        OnPropertyChanged(nameof(MediumMonthlyButtonText));
        OnPropertyChanged(nameof(MediumYearlyButtonText));
        OnPropertyChanged(nameof(LargeMonthlyButtonText));
        OnPropertyChanged(nameof(LargeYearlyButtonText));
        OnPropertyChanged(nameof(ExLargeMonthlyButtonText));
        OnPropertyChanged(nameof(ExLargeYearlyButtonText));
        OnPropertyChanged(nameof(PayAsSignButtonText));
    }

    /// <summary>
    /// Keeps IsShowNormalMonthPlan equal to !IsYearly &amp;&amp; !IsPayAsSignPlan from this side.
    /// Pay-as-you-sign hides the normal monthly plans; otherwise they show whenever the plan is not
    /// yearly.
    /// </summary>
    partial void OnIsPayAsSignPlanChanged(bool value)
    {
        if (value)
        {
            IsShowNormalMonthPlan = false;
        }
        else
        {
            IsShowNormalMonthPlan = !IsYearly;
        }

        // Re-raises the labels so bound buttons call GetPlanButtonText again, which also rewrites
        // PayAsSignButtonText.
        OnPropertyChanged(nameof(SmallMonthlyButtonText));
        OnPropertyChanged(nameof(SmallYearlyButtonText));
        OnPropertyChanged(nameof(MediumMonthlyButtonText));
        OnPropertyChanged(nameof(MediumYearlyButtonText));
        OnPropertyChanged(nameof(LargeMonthlyButtonText));
        OnPropertyChanged(nameof(LargeYearlyButtonText));
        OnPropertyChanged(nameof(ExLargeMonthlyButtonText));
        OnPropertyChanged(nameof(ExLargeYearlyButtonText));
        OnPropertyChanged(nameof(PayAsSignButtonText));
    }
}
