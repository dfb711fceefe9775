/*
 * Shows the personal pricing plans built from the billing items API and routes the user to the
 * selected-plan view when one is picked. PrepareData must run first: it fills the shared amount
 * options and the _allPlans cache, sets the billing mode, and then calls UpdatePlans and
 * InitializeText. After that, each change of BMode refills the bound Plans list from the cache and
 * reapplies the localized texts. SelectPlan stores the chosen plan in the shared model, prepares
 * payment methods and banks, and navigates only if that step succeeds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAPlanBillingV2Enum;
using static ValleVia.Helpers.GPALanguagesHelper;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Personal;

public partial class GPAPlanPricingPersonalV2ViewModel : GPABaseViewModel
{
    private readonly GPANavigationService? _navigationService;

    #region Properties

    /// <summary>
    /// Passed in by the constructor; this view model does not read it again.
    /// </summary>
    [ObservableProperty]
    private GPABaseViewModel? _parentViewModel;

    /// <summary>
    /// Shared with the selected-plan view model created in SelectPlan; the selected plan, amount
    /// options and action type all travel through it.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingSharedDataV2Model? _planBillingSharedDataV2Model;

    /// <summary>
    /// Drives the Plans filter and the radio-button flags; the generated setter runs OnBModeChanged
    /// only when the value actually changes.
    /// </summary>
    [ObservableProperty]
    private BillingMode? _bMode;

    /// <summary>
    /// Stays unset when the action type is NEW; otherwise PrepareData sets it, and GetAction
    /// compares each plan against it.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingV2Enum.UserSubscription _userSubscription;

    [ObservableProperty]
    private string? _currencyUnitText;

    [ObservableProperty]
    private string? _suffixSigningFee;

    #endregion Properties

    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPersonalV2ViewModel)));

    #region ObservableCollections

    /// <summary>
    /// UpdatePlans clears and refills the same instance, so XAML bindings keep pointing at one
    /// collection.
    /// </summary>
    public ObservableCollection<GPAPlanInfoV2Model> Plans { get; } = [];

    #endregion ObservableCollections

    #region Cache data

    /// <summary>
    /// Holds every plan PrepareData built, across all modes; UpdatePlans filters it for display and
    /// nothing here removes entries.
    /// </summary>
    private List<GPAPlanInfoV2Model> _allPlans = [];

    #endregion Cache data

    #region Actions

    // Cập nhật biến Boolean cho XAML Binding
    public bool IsPayAsYouGo
    {
        // A true value selects ON_DEMAND and false falls back to MONTHLY; a null BMode reads as
        // the enum's zero value.
        get => BMode.GetValueOrDefault() == BillingMode.ON_DEMAND;
        set { if (value) BMode = BillingMode.ON_DEMAND; else BMode = BillingMode.MONTHLY; }
    }

    public bool IsIndividual
    {
        // Is true for any mode other than ON_DEMAND, including YEARLY; setting false is ignored,
        // so the other radio button's setter decides the mode.
        get => BMode.GetValueOrDefault() != BillingMode.ON_DEMAND;
        set { if (value) BMode = BillingMode.MONTHLY; }
    }

    public bool IsYearly
    {
        // Unchecking yearly returns the mode to MONTHLY, not to the previous mode.
        get => BMode.GetValueOrDefault() == BillingMode.YEARLY;
        set { if (value) BMode = BillingMode.YEARLY; else BMode = BillingMode.MONTHLY; }
    }

    public bool IsMonthly
    {
        get => BMode.GetValueOrDefault() == BillingMode.MONTHLY;
    }

    /// <summary>
    /// Runs only after BMode really changed; a null mode leaves the list and texts untouched.
    /// </summary>
    partial void OnBModeChanged(BillingMode? value)
    {
        if (!value.HasValue) return;
        // The list is rebuilt before texts are applied, because InitializeText only localizes
        // items currently in Plans.
        UpdatePlans();
        // These flags are computed from BMode, not stored, so the UI must be told about each one
        // explicitly.
        OnPropertyChanged(nameof(IsPayAsYouGo));
        OnPropertyChanged(nameof(IsIndividual));
        OnPropertyChanged(nameof(IsYearly));
        OnPropertyChanged(nameof(IsMonthly));
        InitializeText();
    }

    // Lệnh bấm nút Radio
    [RelayCommand]
    private void ChangeMode(BillingMode newMode) => BMode = newMode;

    #endregion Actions

    #region Contructor

    /// <summary>
    /// Texts are initialized before any plans exist, so at this point only the suffix and currency
    /// labels are filled.
    /// </summary>
    public GPAPlanPricingPersonalV2ViewModel(GPANavigationService navigationService,
        GPABaseViewModel parentViewModel,
        GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
    {
        _navigationService = navigationService;
        ParentViewModel = parentViewModel;
        PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

        InitializeText();
        // The language service is a singleton, so it keeps this instance's handler until the event
        // is unsubscribed.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        AppModelBase.IsSwapRoleButtonVisible = false;
    }

    #endregion Contructor

    /// <summary>
    /// Concurrent runs are allowed, so a second click can start before the first finishes and
    /// overwrite SelectedPlanInfo.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SelectPlan(GPAPlanInfoV2Model plan)
    {
        try
        {
            if (_navigationService != null && PlanBillingSharedDataV2Model != null)
            {
                //Action
                PlanActionChooseType action = GetAction(plan);
                // The action and role are computed only for the debug log; the navigation below
                // does not depend on them.
                var userRole = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.UserRole ?? default;
                Logger.Debug($"\n----------{userRole} [{action}]----------\n{plan}");
                //Save to Shared Data
                PlanBillingSharedDataV2Model.SelectedPlanInfo = plan;
                PlanBillingSharedDataV2Model.SelectedPlanInfo.InitializeText();
                //Prepare Banks
                bool isPreparePayMethodAndBank = await GPAHelper.PlanPricingPreparePayMethodAndBanks(PlanBillingSharedDataV2Model, true);
                //Save & Navi data to Subscription Plan View
                if (isPreparePayMethodAndBank)
                {
                    // The new view model gets the same shared model, so it sees the plan and banks
                    // prepared above.
                    var planPricingSelectedVM = new GPAPlanPricingPersonalSelectedV2ViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                    _navigationService!.NavigateTo(planPricingSelectedVM);
                    // The back-stack entry points to this instance, so returning restores the
                    // current mode and list without reloading.
                    BackStack.Push(new BackToViewArgs(_navigationService!, this));
                    AppModelBase.IsBackButtonVisible = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure here, including in bank preparation, is logged and shown as a generic
            // tray hint instead of propagating.
            Logger.Error(ex);
            GPAHelper.ShowHintErrorBaseSystemtray(5000);
        }
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        try
        {
            InitializeText();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Picks the price field that matches the current mode, for example YEARLY returns YearlyPrice;
    /// a null or unmatched mode gives 0.
    /// </summary>
    public decimal GetPrice(GPAPlanInfoV2Model plan)
    {
        return BMode switch
        {
            BillingMode.MONTHLY => plan.MonthlyPrice,
            BillingMode.YEARLY => plan.YearlyPrice,
            BillingMode.ON_DEMAND => plan.OnDemand,
            _ => 0,
        };
    }

    /// <summary>
    /// Mirrors GetPrice but reads the signature quota for the current mode; a null or unmatched
    /// mode gives 0.
    /// </summary>
    public decimal GetSignaturePer(GPAPlanInfoV2Model plan)
    {
        return BMode switch
        {
            BillingMode.MONTHLY => plan.SignaturesPerMonth,
            BillingMode.YEARLY => plan.SignaturesPerYear,
            BillingMode.ON_DEMAND => plan.OnDemand,
            _ => 0,
        };
    }

    /// <summary>
    /// Decides the button action by comparing the plan with UserSubscription. A NEW action type
    /// short-circuits to ACTIVE_PLAN, and an unknown current plan yields SELECT.
    /// </summary>
    public PlanActionChooseType GetAction(GPAPlanInfoV2Model plan)
    {
        if (PlanBillingSharedDataV2Model?.PlanActionShowType == PlanActionShowType.NEW)
        {
            return PlanActionChooseType.ACTIVE_PLAN;
        }

        // Trả về text hiển thị nút dựa vào UserSubscription
        if (UserSubscription == null || UserSubscription.CurrentPlanName == PlanPackage.UNKNOWN) return PlanActionChooseType.SELECT;

        var currentPlan = UserSubscription.CurrentPlanName;
        var currentMode = UserSubscription.CurrentBillingMode;
        // On-demand plans skip the name and level comparison; only the action type decides, and
        // CHANGE also marks the plan with the "Primary" tag.
        if (plan.Mode == BillingMode.ON_DEMAND)
        {
            switch (PlanBillingSharedDataV2Model?.PlanActionShowType)
            {
                case PlanActionShowType.NEW:
                    return PlanActionChooseType.ACTIVE_PLAN;
                case PlanActionShowType.CHANGE:
                    plan.Tag = "Primary";
                    return PlanActionChooseType.SWITCH;
                default:
                    return PlanActionChooseType.SELECT;
            }
        }
        else
        {
            // Example: with the current subscription set to BASIC and MONTHLY, a BASIC YEARLY plan
            // gives SWITCH_TO_YEAR.
            bool isSameName = plan.Name == currentPlan;
            bool isSameMode = plan.Mode == currentMode;

            // 1. Trường hợp đang gói hiện tại hoàn toàn giống hệt
            if (isSameName && isSameMode) return PlanActionChooseType.CURRENT;

            // 2. Trường hợp đổi chu kỳ (settled Thanh toán không đổi, chỉ switch Hàng tháng / Hàng năm)
            if (isSameName && !isSameMode)
            {
                // Nếu đang ở Monthly muốn lên Yearly
                return plan.Mode == BillingMode.YEARLY ? PlanActionChooseType.SWITCH_TO_YEAR : PlanActionChooseType.SWITCH_TO_MONTH;
            }

            // 3. Xét phân hạng gói: Basic (1) <-> Pro (2)
            int currentLevel = GetPlanLevel(currentPlan);
            int newLevel = GetPlanLevel(plan.Name);

            // Example: current BASIC (level 1) against a PRO plan (level 2) gives UPGRADE. A
            // PAY_AS_YOU_GO plan has level 0, so against BASIC it gives DOWNGRADE. Equal levels
            // with different names fall through to SELECT.
            if (newLevel > currentLevel) return PlanActionChooseType.UPGRADE;
            if (newLevel < currentLevel) return PlanActionChooseType.DOWNGRADE;

            return PlanActionChooseType.SELECT;
        }
    }

    /// <summary>
    /// Any package other than BASIC or PRO maps to 0, the lowest rank.
    /// </summary>
    private int GetPlanLevel(PlanPackage planPackage) => planPackage switch
    {
        PlanPackage.BASIC => 1,
        PlanPackage.PRO => 2,
        _ => 0,
    };

    // Cập nhật nhãn UI XAML dựa trên ValueConverter/Models
    private void InitializeText()
    {
        try
        {
            // Rebuilt on each call so a language switch updates the fee suffix.
            SuffixSigningFee = GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["PerSigningLowerCase"];
            PlanBillingSharedDataV2Model?.SelectedPlanInfo.InitializeText();

            CurrencyUnitText = BMode switch
            {
                BillingMode.MONTHLY => GPALanguagesHelper.Instance.Text["VND"] ?? "",
                BillingMode.YEARLY => GPALanguagesHelper.Instance.Text["VND"] ?? "",
                _ => GPALanguagesHelper.Instance.Text["VND"] ?? "",
            };

            // Features are reassigned as new lists rather than edited in place, so each call fully
            // replaces the prior language's entries. Only plans currently in Plans are touched.
            if (Plans != null && Plans.Count > 0)
            {
                var basicItem = Plans.FirstOrDefault(p => p.Name == PlanPackage.BASIC);
                if (basicItem != null)
                {
                    basicItem.Description = GPALanguagesHelper.Instance.Text["PlanBillingBasicMonthSubTitle"];
                    basicItem.Features=
                    [
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"] }
                    ];
                }

                var proItem = Plans.FirstOrDefault(p => p.Name == PlanPackage.PRO);
                if (proItem != null)
                {
                    proItem.Description = GPALanguagesHelper.Instance.Text["PlanBillingProMonthSubTitle"];
                    proItem.Features =
                    [
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"] }
                    ];
                }

                var goItem = Plans.FirstOrDefault(p => p.Name == PlanPackage.PAY_AS_YOU_GO);
                if (goItem != null)
                {
                    goItem.DescriptionPrice = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoSubTitlePrice"];
                    goItem.DescriptionStartingWallet = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoEnterpriseStartingWallet"];
                    goItem.Description = GPALanguagesHelper.Instance.Text["PlanBillingBasicMonthSubTitle"];
                    goItem.Features =
                    [
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"] },
                        new() { Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"] }
                    ];
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    #region CallApi

    public async Task<bool> PrepareData()
    {
        try
        {
            // The empty string is passed unchanged as the request argument.
            GPATrustedBillingsGetItemDataResp? itemDataResp = await API.GPAAPIManagement.TrustedBillings.Instance.GetItemsAsync("");
            if (itemDataResp == null || !itemDataResp.IsSuccess)
            {
                // Returns early only for a failed response that is not an expired refresh token. A
                // null response or an expired token falls through to the null-or-empty check
                // below.
                if (!itemDataResp?.IsExpiredRefreshToken == true)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error, 5000);
                    return false;
                };
            }
            if (itemDataResp == null || itemDataResp.Data.Count == 0)
            {
                Logger.Error("TRUSTED BILLING ITEMS IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error, 5000);
                return false;
            }
            // Keeps only items whose code starts with the personal on-demand prefix, compared
            // without regard to case.
            var items = itemDataResp.Data.Where(x => !string.IsNullOrEmpty(x.ItemCode) && x.ItemCode.ToUpper().StartsWith(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.PERSONAL_ON_DEMAND.GetDescription(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (items == null || items.Count == 0)
            {
                Logger.Error("TRUSTED BILLING ITEMS [PERSONAL] IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error, 5000);
                return false;
            }
            // Cleared before the loop so the options reflect only this response's enabled items.
            PlanBillingSharedDataV2Model?.AmountOpttions?.Clear();
            var action = PlanBillingSharedDataV2Model?.PlanActionShowType;
            // For a NEW action, BMode is forced to ON_DEMAND; in every other case the current
            // subscription is set to BASIC and MONTHLY, and the mode follows it. At this point
            // _allPlans may still be empty, so the list refresh triggered here can show nothing.
            if (action == PlanActionShowType.NEW)
            {
                BMode = BillingMode.ON_DEMAND;
            }
            else
            {
                UserSubscription = new()
                {
                    CurrentPlanName = PlanPackage.BASIC,
                    CurrentBillingMode = BillingMode.MONTHLY
                };
                BMode = UserSubscription.CurrentBillingMode;
            }

            foreach (var item in items)
            {
                // A null Enabled is treated as disabled.
                if (item.Enabled == null || !(bool)item.Enabled) continue;
                // Every enabled item becomes an amount option, whatever its package tier or
                // pricing model.
                PlanBillingSharedDataV2Model?.AmountOpttions?.Add(new((long)Convert.ToUInt64(item.Price), item, false, false));
                GPAPlanInfoV2Model newPlan = new()
                {
                    Name = item.PackageTierConvertedByItemCode,
                    ItemDataAPI = item
                };
                // Only PAY_AS_YOU_GO items become displayed plans. Items of any other tier
                // contribute an amount option only.
                if (newPlan.Name == PlanPackage.PAY_AS_YOU_GO)
                {
                    // Throwing here aborts the whole load: the outer catch shows the failure hint
                    // and returns false.
                    if (null == item.Price || null == item.Usage)
                    {
                        throw new NullReferenceException("null == item.Price || null == item.Usage");
                    }
                    BillingMode pricingModel = item.PricingModelConverted;
                    switch (pricingModel)
                    {
                        case BillingMode.MONTHLY:
                            newPlan.Mode = item.PricingModelConverted;
                            newPlan.MonthlyPrice = (decimal)item.Price;
                            // int.Parse throws on a non-numeric Usage, which is handled by the
                            // same outer catch.
                            newPlan.SignaturesPerMonth = int.Parse(item.Usage);
                            break;

                        case BillingMode.YEARLY:
                            newPlan.Mode = item.PricingModelConverted;
                            newPlan.YearlyPrice = (decimal)item.Price;
                            newPlan.SignaturesPerYear = int.Parse(item.Usage);
                            break;

                        case BillingMode.ON_DEMAND:
                            newPlan.Mode = item.PricingModelConverted;
                            newPlan.OnDemand = (decimal)item.Price;
                            newPlan.SigningFee = item.VneIDFeeInProp;
                            newPlan.Tag = PlanBillingSharedDataV2Model?.PlanActionShowType == PlanActionShowType.CHANGE ? "Primary" : "Primary";
                            break;

                        default:
                            // An unmatched pricing model skips the plan, but its amount option was
                            // already added above.
                            continue;
                    }

                    _allPlans.Add(newPlan);
                }
            }
            // Sorting happens before the first option is picked, so the default selection is the
            // first option in sorted order.
            PlanBillingSharedDataV2Model?.SortAmountOptions();
            if (PlanBillingSharedDataV2Model != null)
            {
                PlanBillingSharedDataV2Model.SelectedAmountOption = PlanBillingSharedDataV2Model.AmountOpttions?.FirstOrDefault();
            }
            // An empty cache is reported as a failure even when amount options were added.
            if (_allPlans.Count == 0)
            {
                Logger.Error("TRUSTED BILLING ITEMS  [PERSONAL] IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error, 5000);
                return false;
            }
            // Called explicitly because setting BMode earlier may not have triggered a refresh,
            // either because the value was unchanged or because the cache was still empty.
            UpdatePlans();
            InitializeText();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error, 5000);
            return false;
        }
    }

    #endregion CallApi

    #region Update dữ liệu chuyển Đổi chu kỳ

    // --- LOGIC: Tách biệt kết thúc phần logic và đưa về phần Function Load lên UI

    private void UpdatePlans()
    {
        try
        {
            // In pay-as-you-go mode, only ON_DEMAND plans are shown; otherwise, only plans whose
            // Mode equals the current BMode are shown.
            Plans.Clear();
            var filteredPlans = IsPayAsYouGo
                ? _allPlans.Where(p => p.Mode == BillingMode.ON_DEMAND)
                : _allPlans.Where(p => p.Mode == BMode);
            // Display order is BASIC, then PRO, then PAY_AS_YOU_GO, with any other package last.
            // OrderBy is stable, so plans with the same rank keep their cache order.
            var sortedPlans = filteredPlans.OrderBy(p =>
                p.Name == PlanPackage.BASIC ? 0 :
                p.Name == PlanPackage.PRO ? 1 :
                p.Name == PlanPackage.PAY_AS_YOU_GO ? 2 : 99);

            foreach (var plan in sortedPlans) Plans.Add(plan);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    #endregion Update dữ liệu chuyển Đổi chu kỳ
}
