/*
 * Loads enterprise billing items from the trusted-billings API, turns them into plan cards and
 * amount options, and lets the user pick a plan and move on to the plan-selected view. PrepareData
 * fills the shared model's amount options and the private plan list and sets the billing mode.
 * Each change of BMode rebuilds the visible Plans collection and refreshes the localized texts.
 * GetAction compares a plan with the current subscription to decide which action it offers. The
 * shared data model carries the API items, the amount options and the chosen plan to the next view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Bases;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;

public partial class GPAPlanPricingEnterpriseV2ViewModel : ValleVia.ViewModels.Bases.GPABaseViewModel
{
    /// <summary>
    /// Logger named after the type without its namespace; every catch block in this class writes
    /// here instead of rethrowing.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingEnterpriseV2ViewModel)));
    
    /// <summary>
    /// Used by SelectPlan both to navigate forward and to build the back-stack entry; SelectPlan
    /// does nothing while it is null.
    /// </summary>
    private readonly GPANavigationService _navigationService;
    
    /// <summary>
    /// Set once in the constructor; nothing else in this class reads it.
    /// </summary>
    [ObservableProperty]
    private GPABaseViewModel _parentViewModel;
    
    /// <summary>
    /// State shared with the selected-plan view model: PrepareData writes the API items and amount
    /// options into it, and SelectPlan writes the chosen plan into it before navigating.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;
    
    /// <summary>
    /// Bound list of plans for the current mode; it is rebuilt in place by UpdatePlans so the
    /// instance seen by bindings never changes.
    /// </summary>
    public ObservableCollection<GPAPlanInfoV2Model> Plans { get; } = new ObservableCollection<GPAPlanInfoV2Model>();
    /// <summary>
    /// Every plan built by PrepareData across all modes; UpdatePlans filters this list into Plans.
    /// </summary>
    private List<GPAPlanInfoV2Model> _allPlans = new List<GPAPlanInfoV2Model>();
    /// <summary>
    /// Current billing mode; null means nothing has been chosen yet, and OnBModeChanged ignores the
    /// null case.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingV2Enum.BillingMode? _bMode;
    /// <summary>
    /// Subscription that GetAction compares plans against; PrepareData sets it to SMALL / MONTHLY
    /// unless the show type is NEW.
    /// </summary>
    [ObservableProperty]
    private GPAPlanBillingV2Enum.UserSubscription _userSubscription;
    [ObservableProperty]
    private string _currencyUnitText;
    /// <summary>
    /// Text such as "VND/per signing", rebuilt by InitializeText from two language keys.
    /// </summary>
    [ObservableProperty]
    private string _suffixSigningFee;
    /// <summary>
    /// Two-way toggle over BMode: true selects ON_DEMAND, false falls back to MONTHLY; the change
    /// notification comes from OnBModeChanged.
    /// </summary>
    public bool IsPayAsYouGo
    {
        get => BMode == GPAPlanBillingV2Enum.BillingMode.ON_DEMAND;
        set
        {
            if (value)
                BMode = GPAPlanBillingV2Enum.BillingMode.ON_DEMAND;
            else
                BMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
        }
    }

    /// <summary>
    /// True for every mode other than ON_DEMAND, including YEARLY and null; setting it to true
    /// forces MONTHLY, and setting it to false leaves BMode as it is.
    /// </summary>
    public bool IsEnterprise
    {
        get => BMode != GPAPlanBillingV2Enum.BillingMode.ON_DEMAND;
        set
        {
            if (value)
                BMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
        }
    }
    
    /// <summary>
    /// Setting true selects YEARLY, false selects MONTHLY, so unchecking the yearly toggle never
    /// lands on ON_DEMAND.
    /// </summary>
    public bool IsYearly
    {
        get => BMode == GPAPlanBillingV2Enum.BillingMode.YEARLY;
        set
        {
            if (value)
                BMode = GPAPlanBillingV2Enum.BillingMode.YEARLY;
            else
                BMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
        }
    }

    /// <summary>
    /// Read-only; it is refreshed only through the notification raised in OnBModeChanged.
    /// </summary>
    public bool IsMonthly
    {
        get => BMode == GPAPlanBillingV2Enum.BillingMode.MONTHLY;
    }

    /// <summary>
    /// Stores the dependencies, then fills the mode-independent texts right away so the view has
    /// strings before PrepareData finishes loading plans.
    /// </summary>
    public GPAPlanPricingEnterpriseV2ViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
    {
        _navigationService = navigationService;
        ParentViewModel = parentViewModel;
        PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
        InitializeText();
        // Rebuilds all localized text whenever the app language changes; the singleton holds a
        // reference to this instance through the handler.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        // Hides the swap-role button as soon as this view model is created.
        AppModelBase.IsSwapRoleButtonVisible = false;
    }
    
    /// <summary>
    /// Generated-property hook: each real mode change rebuilds Plans for the new mode, raises
    /// change notifications for the four derived flags, and rebuilds the texts for the newly
    /// visible plans.
    /// </summary>
    partial void OnBModeChanged(GPAPlanBillingV2Enum.BillingMode? value)
    {
        // Clearing the mode leaves Plans and the flags untouched.
        if (!value.HasValue) return;
        UpdatePlans();
        // The derived flags have no backing fields, so bindings only update through these explicit
        // notifications.
        OnPropertyChanged(nameof(IsPayAsYouGo));
        OnPropertyChanged(nameof(IsEnterprise));
        OnPropertyChanged(nameof(IsYearly));
        OnPropertyChanged(nameof(IsMonthly));
        InitializeText();
    }
    
    /// <summary>
    /// Command form of a mode change; assigning BMode triggers OnBModeChanged, which does the
    /// actual refresh.
    /// </summary>
    [RelayCommand]
    private void ChangeMode(GPAPlanBillingV2Enum.BillingMode newMode)
    {
        BMode = newMode;
    }

    /// <summary>
    /// Stores the chosen plan in the shared model, prepares payment methods and banks, and only on
    /// success navigates to the selected-plan view and records a way back. Any exception is logged
    /// and the user stays on this view.
    /// </summary>
    [RelayCommand]
    private async Task SelectPlan(GPAPlanInfoV2Model plan)
    {
        try
        {
            // Without the navigator or the shared model there is nowhere to store the choice or to
            // navigate, so the command quietly does nothing.
            if (this._navigationService == null || this.PlanBillingSharedDataV2Model == null) return;
            // The action and the role are computed only for the debug log line below.
            GPAPlanBillingV2Enum.PlanActionChooseType action = GetAction(plan);
            // Falls back to the enum's default role when there is no current account.
            GPAAuthEnum.UserRole userRole = PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.UserRole ?? default;
            Logger.Debug($"\n----------{userRole} [{action}]----------\n{plan}");
            // The shared model now owns the choice; the next view model reads it from there.
            this.PlanBillingSharedDataV2Model.SelectedPlanInfo = plan;
            this.PlanBillingSharedDataV2Model.SelectedPlanInfo.InitializeText();
            // The second argument is passed as true; when preparation reports false, nothing below
            // runs and no navigation happens.
            bool isPreparePayMethodAndBank = await GPAHelper.PlanPricingPreparePayMethodAndBanks(this.PlanBillingSharedDataV2Model, true);
            if (isPreparePayMethodAndBank)
            {
                // The new view model receives this instance and the same shared model, so both
                // views work on one piece of state.
                var planPricingSelectedVM = new GPAPlanPricingEnterpriseSelectedV2ViewModel(_navigationService, this, this.PlanBillingSharedDataV2Model);
                _navigationService.NavigateTo(planPricingSelectedVM);
                // Pushed after navigating, so going back returns to this instance with its mode
                // and plans kept.
                BackStack.Push(new BackToViewArgs(_navigationService, this));
                AppModelBase.IsBackButtonVisible = true;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
    /// <summary>
    /// Runs on the language service's event; errors are logged so the event source never sees an
    /// exception.
    /// </summary>
    private void OnLanguageChanged(object sender, EventArgs e)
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
    /// Picks the price field that matches the current mode; for example, with YEARLY it returns
    /// plan.YearlyPrice, and with a null mode it returns 0.
    /// </summary>
    public decimal GetPrice(GPAPlanInfoV2Model plan)
    {
        return BMode switch
        {
            GPAPlanBillingV2Enum.BillingMode.MONTHLY => plan.MonthlyPrice,
            GPAPlanBillingV2Enum.BillingMode.YEARLY => plan.YearlyPrice,
            GPAPlanBillingV2Enum.BillingMode.ON_DEMAND => plan.OnDemand,
            _ => 0
        };
    }
    
    /// <summary>
    /// Selects a value by the current mode, reading the per-month or per-year signature count, or
    /// the OnDemand field for ON_DEMAND; a null mode gives 0.
    /// </summary>
    public decimal GetSignaturePer(GPAPlanInfoV2Model plan)
    {
        return BMode switch
        {
            GPAPlanBillingV2Enum.BillingMode.MONTHLY => plan.SignaturesPerMonth,
            GPAPlanBillingV2Enum.BillingMode.YEARLY => plan.SignaturesPerYear,
            GPAPlanBillingV2Enum.BillingMode.ON_DEMAND => plan.OnDemand,
            _ => 0
        };
    }
    
    /// <summary>
    /// Decides the action label for a plan. NEW show type always activates; without a known
    /// subscription a plan is just selectable; ON_DEMAND plans activate or switch; otherwise the
    /// plan's rank is compared with the current rank, where yearly adds 100 to the tier level.
    /// </summary>
    public GPAPlanBillingV2Enum.PlanActionChooseType GetAction(GPAPlanInfoV2Model plan)
    {
        // Checked first, so with NEW every plan returns ACTIVE_PLAN whatever the subscription is.
        if (PlanBillingSharedDataV2Model?.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.NEW)
        {
            return GPAPlanBillingV2Enum.PlanActionChooseType.ACTIVE_PLAN;
        }

        // An unknown current plan gives no base for comparison, so every plan is offered as a
        // plain selection.
        if (UserSubscription == null || UserSubscription.CurrentPlanName == GPAPlanBillingV2Enum.PlanPackage.UNKNOWN)
        {
            return GPAPlanBillingV2Enum.PlanActionChooseType.SELECT;
        }
        
        var current = UserSubscription.CurrentPlanName;
        var currentBilling = UserSubscription.CurrentBillingMode;
        // On-demand plans are not ranked against tiers; CHANGE also tags the plan "Primary" before
        // offering a switch, and any other show type, including null, gives ACTIVE_PLAN.
        if (plan.Mode == GPAPlanBillingV2Enum.BillingMode.ON_DEMAND)
        {
            switch (PlanBillingSharedDataV2Model?.PlanActionShowType)
            {
                case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                    return GPAPlanBillingV2Enum.PlanActionChooseType.ACTIVE_PLAN;
                case GPAPlanBillingV2Enum.PlanActionShowType.CHANGE:
                    plan.Tag = "Primary";
                    return GPAPlanBillingV2Enum.PlanActionChooseType.SWITCH;
            }
            return GPAPlanBillingV2Enum.PlanActionChooseType.ACTIVE_PLAN;
        }
        
        var contain = current == plan.Name;
        var containMode = currentBilling == plan.Mode;
        // Yearly adds 100 so that any yearly tier outranks any monthly one: current SMALL monthly
        // is 1, a LARGE yearly plan is 3 + 100 = 103, so that plan returns UPGRADE.
        var currentLevel = GetPlanLevel(current) + (currentBilling == GPAPlanBillingV2Enum.BillingMode.YEARLY ? 100 : 0);
        var priceLevel = GetPlanLevel(plan.Name) + (plan.Mode == GPAPlanBillingV2Enum.BillingMode.YEARLY ? 100 : 0);
        
        // Same package: same mode is the current plan; otherwise moving to yearly counts as an
        // upgrade and moving away from yearly as a downgrade, e.g. SMALL yearly against current
        // SMALL monthly gives UPGRADE.
        if (contain)
        {
            if (containMode) return GPAPlanBillingV2Enum.PlanActionChooseType.CURRENT;
            return plan.Mode == GPAPlanBillingV2Enum.BillingMode.YEARLY 
                ? GPAPlanBillingV2Enum.PlanActionChooseType.UPGRADE
                : GPAPlanBillingV2Enum.PlanActionChooseType.DOWNGRADE;
        }
        
        // Different package: the higher combined rank wins, e.g. MEDIUM monthly (2) against
        // current LARGE yearly (103) gives DOWNGRADE.
        if (priceLevel > currentLevel)
            return GPAPlanBillingV2Enum.PlanActionChooseType.UPGRADE;
        if (priceLevel < currentLevel)
            return GPAPlanBillingV2Enum.PlanActionChooseType.DOWNGRADE;
        
        // Equal ranks for different packages, such as two names that both map to level 0, give a
        // plain selection.
        return GPAPlanBillingV2Enum.PlanActionChooseType.SELECT;
    }
    
    /// <summary>
    /// Ranks tiers 1 to 4 for GetAction; every other package, such as PAY_AS_YOU_GO or UNKNOWN,
    /// ranks 0.
    /// </summary>
    private int GetPlanLevel(GPAPlanBillingV2Enum.PlanPackage planPackage)
    {
        return planPackage switch
        {
            GPAPlanBillingV2Enum.PlanPackage.SMALL => 1,
            GPAPlanBillingV2Enum.PlanPackage.MEDIUM => 2,
            GPAPlanBillingV2Enum.PlanPackage.LARGE => 3,
            GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE => 4,
            _ => 0
        };
    }
    
    /// <summary>
    /// Rewrites every localized string this view shows: the fee suffix, the selected plan's texts,
    /// the currency unit, and the description and feature list of each known package present in
    /// Plans. It runs at construction, on each mode change, on each language change and after
    /// loading; any failure is logged and the remaining steps are skipped.
    /// </summary>
    private void InitializeText()
    {
        try
        {
            // Built from two separate language keys joined by "/".
            SuffixSigningFee = GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["PerSigningLowerCase"];
            // Refreshes the chosen plan's own texts through its InitializeText, so a language
            // change also reaches the plan carried in the shared model.
            PlanBillingSharedDataV2Model?.SelectedPlanInfo.InitializeText();
            // Every mode, including null, reads the same "VND" key, and a missing entry becomes an
            // empty string.
            CurrencyUnitText = BMode switch
            {
                GPAPlanBillingV2Enum.BillingMode.MONTHLY => (GPALanguagesHelper.Instance.Text["VND"] ?? ""),
                GPAPlanBillingV2Enum.BillingMode.YEARLY => (GPALanguagesHelper.Instance.Text["VND"] ?? ""),
                _ => (GPALanguagesHelper.Instance.Text["VND"] ?? "")
            };

            // Only plans currently in Plans get texts, which is why OnBModeChanged calls this
            // again after UpdatePlans has refilled the list for another mode.
            if (Plans is not null && Plans.Count > 0)
            {
                var small = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.SMALL);
                if (small is not null)
                {
                    small.Description = GPALanguagesHelper.Instance.Text["PlanBillingSmallSubTitle"];
                    // Each call assigns a new feature list instead of editing the old one. Small
                    // has seven entries: the API-support entry uses the error brush and the
                    // Dismiss32 icon unlike the others, and the last one is an empty entry with
                    // its icon hidden.
                    small.Features =
                    [
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        { 
                            Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                            ColorBrush = GPAHelper.GetBrushByResouceKey("GPAStatusErrorBrush"),
                            IconName = "Dismiss32"
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = string.Empty,
                            IsVisibleIcon = false,
                        },
                    ];
                }
                
                // Medium gets seven features, adding sub-user management in place of the blank
                // filler that Small uses.
                var medium = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.MEDIUM);
                if (medium is not null)
                {
                    medium.Description = GPALanguagesHelper.Instance.Text["PlanBillingMediumSubTitle"];
                    medium.Features =
                    [
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        { 
                            Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"]
                        }
                    ];
                }
                
                // Large gets the same seven feature keys as Medium, with only its subtitle key
                // differing.
                var large = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.LARGE);
                if (large is not null)
                {
                    large.Description = GPALanguagesHelper.Instance.Text["PlanBillingLagreSubTitle"];
                    large.Features =
                    [
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        { 
                            Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"]
                        }
                    ];
                }
                
                // Extra-large uses the "SLATime2Hours" key for its last feature instead of
                // "PlanBillingSLATime".
                var ex = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE);
                if (ex is not null)
                {
                    ex.Description = GPALanguagesHelper.Instance.Text["PlanBillingExtraLagreSubTitle"];
                    ex.Features =
                    [
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        { 
                            Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime2Hours"]
                        }
                    ];
                }
                
                // Pay-as-you-go also sets the price and starting-wallet descriptions and lists
                // eight features, starting with the unlimited-user entry.
                var payAsYouGo = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO);
                if (payAsYouGo is not null)
                {
                    payAsYouGo.Description = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoEnterpriseSubTitle"];
                    payAsYouGo.DescriptionPrice = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoSubTitlePrice"];
                    payAsYouGo.DescriptionStartingWallet = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoEnterpriseStartingWallet"];
                    payAsYouGo.Features =
                    [
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["UnlimitedUser"],
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"]
                        },
                        new GPAPlanBillingFeaturesV2Model
                        { 
                            Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                        },
                        new GPAPlanBillingFeaturesV2Model
                        {
                            Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime2Hours"]
                        }
                    ];
                }
            }
            
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    
    /// <summary>
    /// Fetches billing items and returns true only when at least one plan was built. Along the way
    /// it stores the raw items, filters them by the industry's item-code prefix, sets the mode
    /// (which triggers a first refresh), fills amount options, builds plans into _allPlans, trims
    /// and sorts the options, and finally refreshes Plans and the texts. Every failure path shows a
    /// tray error hint and returns false, except an expired refresh token, which returns false
    /// without a hint.
    /// </summary>
    public async Task<bool> PrepareData()
    {
        try
        {
            // An awaited call; any exception it throws lands in the outer catch, which shows the
            // failure hint.
            var response = await GPAAPIManagement.TrustedBillings.Instance.GetItemsAsync();
            if (!response.IsSuccess)
            {
                // An expired refresh token is not reported to the user here.
                if (response.IsExpiredRefreshToken) return false; 
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }
            if (response is null || response.Data.Count == 0)
            {
                Logger.Error($"TRUSTED BILLING ITEMS IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }

            // The full, unfiltered response is shared, not only the enterprise items chosen below.
            if (this.PlanBillingSharedDataV2Model is not null)
                this.PlanBillingSharedDataV2Model.ApiBillingItemDataList = response.Data;
            
            Logger.Debug($"ENTERPRISE TYPE {this.PlanBillingSharedDataV2Model?.EnterpriseIndustry}");
            List<GPATrustedBillingsItemDataObj> items;
            // The enterprise industry chooses the item-code prefix: YT_GD uses the EDUMED
            // on-demand code, and every other value, including null, uses the BIZ one.
            switch (this.PlanBillingSharedDataV2Model?.EnterpriseIndustry)
            {
                case GPAAuthEnum.EnterpriseIndustry.YT_GD:
                    {
                        // Codes are compared case-insensitively by prefix, and items with a null
                        // or empty code are dropped.
                        items = response.Data.Where(item => !string.IsNullOrEmpty(item.ItemCode) && item.ItemCode.ToUpper().StartsWith(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.EDUMED_ON_DEMAND), StringComparison.OrdinalIgnoreCase)).ToList();
                        break;
                    }
                default:
                    {
                        items = response.Data.Where(item => !string.IsNullOrEmpty(item.ItemCode) && item.ItemCode.ToUpper().StartsWith(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ItemCode.BIZ_ON_DEMAND), StringComparison.OrdinalIgnoreCase)).ToList();
                        break;
                    }
            }

            // No items for this industry means there is nothing to show.
            if (items is null || items.Count == 0)
            {
                Logger.Error($"TRUSTED BILLING ITEMS [ENTERPRISE] IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }
            
            // Setting BMode here already runs OnBModeChanged and UpdatePlans before any plan is
            // built, which is why UpdatePlans is called again at the end.
            switch (this.PlanBillingSharedDataV2Model?.PlanActionShowType)
            {
                case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                    BMode = GPAPlanBillingV2Enum.BillingMode.ON_DEMAND;
                    break;
                default:
                    // For every show type except NEW the subscription is set to SMALL on MONTHLY,
                    // which fixes the base that GetAction compares against and makes MONTHLY the
                    // starting mode.
                    UserSubscription = new GPAPlanBillingV2Enum.UserSubscription()
                    {
                        CurrentPlanName = GPAPlanBillingV2Enum.PlanPackage.SMALL,
                        CurrentBillingMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY
                    };
                    BMode = this.UserSubscription.CurrentBillingMode;
                    break;
            }
            
            // Options are cleared before refilling, so repeated loads do not stack up old options.
            this.PlanBillingSharedDataV2Model?.AmountOpttions?.Clear();
            foreach (var item in items)
            {
                // Every filtered item becomes an amount option, even one that is not added as a
                // plan later; a negative price makes Convert.ToUInt64 throw, which ends the load
                // through the outer catch.
                this.PlanBillingSharedDataV2Model?.AmountOpttions?.Add(new GPAPlanBillingAmountSignatureOptionV2Model((long)Convert.ToUInt64(item.Price), item, false));
                
                // The package tier comes from the item code through
                // PackageTierConvertedByItemCode.
                GPAPlanInfoV2Model plan = new GPAPlanInfoV2Model
                {
                    Name = item.PackageTierConvertedByItemCode,
                    ItemDataAPI = item
                };

                // Only PAY_AS_YOU_GO items become plans; items of other tiers contribute amount
                // options only.
                if (plan.Name != GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO)
                    continue;

                // This exception ends the whole load through the outer catch, and any options
                // added before it stay in the shared model.
                if ((null == item?.Price || null == item?.Usage))
                    throw new NullReferenceException("null == item.Price || null == item.Usage");
                // The item's pricing model decides which price and usage fields get filled and
                // becomes plan.Mode, which UpdatePlans filters on.
                switch (item.PricingModelConverted)
                {
                    case GPAPlanBillingV2Enum.BillingMode.MONTHLY:
                        plan.Mode = item.PricingModelConverted;
                        plan.MonthlyPrice = item.Price.Value;
                        // int.Parse throws on non-numeric usage, which again ends the load through
                        // the outer catch.
                        plan.SignaturesPerMonth = int.Parse(item.Usage);
                        break;
                    case GPAPlanBillingV2Enum.BillingMode.YEARLY:
                        plan.Mode = item.PricingModelConverted;
                        plan.YearlyPrice = item.Price.Value;
                        plan.SignaturesPerYear = int.Parse(item.Usage);
                        break;
                    case GPAPlanBillingV2Enum.BillingMode.ON_DEMAND:
                        plan.Mode = item.PricingModelConverted;
                        plan.OnDemand = item.Price.Value;
                        plan.SigningFee = item.VneIDFeeInProp;
                        // The tag is "Primary" for every show type.
                        plan.Tag = this.PlanBillingSharedDataV2Model?.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.CHANGE ? "Primary" : "Primary";
                        break;
                    // An item with an unrecognized pricing model is skipped and never reaches
                    // _allPlans.
                    default:
                        continue;
                }
                
                // Appended without clearing the list first, so a plan is kept for each item
                // handled by each call.
                this._allPlans.Add(plan);
            }

            // Items may exist while none became a plan, for example when none is pay-as-you-go;
            // that is reported as a load failure.
            if (this._allPlans.Count == 0)
            {
                Logger.Error($"TRUSTED BILLING ITEMS [ENTERPRISE] IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }
            
            // For a new subscription only top-up amounts of at least 5,000,000 are offered.
            if (this.PlanBillingSharedDataV2Model?.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.NEW)
            {
                if (this.PlanBillingSharedDataV2Model?.AmountOpttions is not null)
                {
                    // The loop walks backwards so RemoveAt does not shift indices still to be
                    // visited: options 1,000,000, 5,000,000 and 10,000,000 become 5,000,000 and
                    // 10,000,000.
                    for (var idx = this.PlanBillingSharedDataV2Model.AmountOpttions.Count - 1; idx >= 0; idx--)
                    {
                        // The limit is strict: an amount of exactly 5,000,000 is kept.
                        if (this.PlanBillingSharedDataV2Model?.AmountOpttions[idx].Amount < 5000000)
                        {
                            this.PlanBillingSharedDataV2Model?.AmountOpttions.RemoveAt(idx);
                        }
                    }
                }
            }
            
            // Sorted before choosing, so the first option after sorting becomes the default, or
            // null when no option is left.
            this.PlanBillingSharedDataV2Model?.SortAmountOptions();
            if (this.PlanBillingSharedDataV2Model is not null)
                this.PlanBillingSharedDataV2Model.SelectedAmountOption = this.PlanBillingSharedDataV2Model.AmountOpttions?.FirstOrDefault();

            // Needed because the mode change above happened while _allPlans was still unfilled,
            // and a mode set to the same value as before raises no change at all.
            UpdatePlans();
            InitializeText();
            return true;
        }
        catch (Exception e)
        {
            // Unexpected errors, including the deliberate null check and parse failures above, all
            // end here with the same user hint.
            Logger.Error(e);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
            return false;
        }
    }
    
    /// <summary>
    /// Refills Plans from _allPlans for the current mode: pay-as-you-go mode keeps ON_DEMAND plans,
    /// any other mode keeps plans whose Mode equals BMode, and then the plans are ordered by tier.
    /// </summary>
    private void UpdatePlans()
    {
        try
        {
            // Cleared first so plans from the previous mode never stay in the bound list.
            Plans.Clear();
            // Tier order SMALL=0 through PAY_AS_YOU_GO=4, with any other name last at 99; OrderBy
            // is stable, so equal keys keep their order from _allPlans.
            var querable = (IsPayAsYouGo ? _allPlans.Where(p => p.Mode == GPAPlanBillingV2Enum.BillingMode.ON_DEMAND) : _allPlans.Where(p => p.Mode == BMode))
                .OrderBy(p =>
                    p.Name == GPAPlanBillingV2Enum.PlanPackage.SMALL ? 0 :
                    p.Name == GPAPlanBillingV2Enum.PlanPackage.MEDIUM ? 1 :
                    p.Name == GPAPlanBillingV2Enum.PlanPackage.LARGE ? 2 :
                    p.Name == GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE ? 3 :
                    p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO ? 4 : 99);
            
            // Items are added one by one, so the bound view gets one change notification per plan.
            foreach(var item in querable)
            {
                Plans.Add(item);
            }
            
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
}
