/*
 * Loads billing items from the trusted-billings API, turns the ones that match the selected
 * subscription type and enterprise industry into plan models, and exposes the plans for the
 * current billing mode as an observable list with localized descriptions and feature rows.
 * PrepareData fills the private _allPlans store, then UpdatePlans filters and orders it into
 * Plans, then InitializeText writes localized text onto whatever is in Plans. Changing
 * SeletcedPlanSubscriptionType clears both lists and reloads from the API on the UI dispatcher.
 * Changing BMode only refilters the cached plans and rewrites text, and a language change only
 * rewrites text. InitializeText has to run after UpdatePlans because it reads Plans, not
 * _allPlans.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.Views.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Documents;
using Wpf.Ui.Controls;
using System.Windows;
using static System.Net.WebRequestMethods;
using System.Collections;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Invitation
{
    public partial class GPAPlanPricingInvitationV2ViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Computed from SeletcedPlanSubscriptionType and has no backing field, so the change
        /// handler for that property raises its notification by hand.
        /// </summary>
        public bool IsShowToggleMonthYear
        {
            get
            {
                // The month/year toggle shows for INDIVIDUAL and BUSINESS and hides for ON_DEMAND,
                // where plans are priced per use and not per period.
                return SeletcedPlanSubscriptionType != GPAPlanBillingV2Enum.PlanSubscriptionType.ON_DEMAND;
            }
        }
        /// <summary>
        /// Two-way bridge between a checkbox-style toggle and the nullable BMode enum.
        /// </summary>
        public bool IsYearly
        {
            // Reads false while BMode is null or ON_DEMAND, so the toggle shows "not yearly"
            // before any mode is chosen.
            get { return (BMode == GPAPlanBillingV2Enum.BillingMode.YEARLY); }
            // Writes go through the generated BMode property, so OnBModeChanged runs and refilters
            // Plans and rewrites the currency text.
            set
            {
                // Only two outcomes: true selects YEARLY and false selects MONTHLY, so clearing
                // the toggle while BMode is ON_DEMAND also switches it to MONTHLY.
                if (value)
                {
                    BMode = GPAPlanBillingV2Enum.BillingMode.YEARLY;
                }
                else
                {
                    BMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
                }
            }
        }
        /// <summary>
        /// Read-only and computed, so OnBModeChanged raises its change notification together with
        /// IsYearly.
        /// </summary>
        public bool IsMonthly
        {
            get { return (BMode == GPAPlanBillingV2Enum.BillingMode.MONTHLY); }
        }
        /// <summary>
        /// The logger is named after the class with its namespace stripped, so log lines carry the
        /// short type name.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingInvitationV2ViewModel)));
        private readonly GPANavigationService _navigationService;
        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;
        /// <summary>
        /// Supplies EnterpriseIndustry and PlanActionShowType to PrepareData. Every read uses ?.,
        /// so a null model falls through to the default branches of those switches.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        /// <summary>
        /// Starts as INDIVIDUAL. A field initializer does not go through the generated setter, so
        /// this first value does not trigger OnSeletcedPlanSubscriptionTypeChanged, and the first
        /// load has to call PrepareData directly.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingV2Enum.PlanSubscriptionType _seletcedPlanSubscriptionType = GPAPlanBillingV2Enum.PlanSubscriptionType.INDIVIDUAL;

        /// <summary>
        /// Null until PrepareData sets it for the NEW show type or the toggle writes it.
        /// OnBModeChanged returns early on null, so a null value never clears or refilters Plans.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingV2Enum.BillingMode? _bMode;
        /// <summary>
        /// Holds every enabled item with a recognized pricing model, for all billing modes, from
        /// the latest load. PrepareData appends to it, and only the subscription-type handler
        /// clears it before a reload.
        /// </summary>
        private List<GPAPlanInfoV2Model> _allPlans = new List<GPAPlanInfoV2Model>();
        /// <summary>
        /// The get-only instance is bound by the view and is refilled in place by UpdatePlans,
        /// never replaced.
        /// </summary>
        public ObservableCollection<GPAPlanInfoV2Model> Plans { get; } = new ObservableCollection<GPAPlanInfoV2Model>();
        /// <summary>
        /// The unit label shown next to prices. InitializeText rebuilds it from BMode on each mode
        /// or language change.
        /// </summary>
        [ObservableProperty]
        private string _currencyUnitText;
        /// <summary>
        /// Stores the injected services and shared model. Loading plans is left to an explicit
        /// PrepareData call or to a subscription-type change.
        /// </summary>
        public GPAPlanPricingInvitationV2ViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            // Sets the shared flag to false each time this view model is created.
            AppModelBase.IsSwapRoleButtonVisible = false;
            // The handler re-runs InitializeText so the unit label and plan texts follow the UI
            // language without another API call.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Only text is rebuilt here. Plan membership, ordering and the SubTextPlanName
                // suffix set during loading stay as they were.
                InitializeText();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a failed relabel cannot escape into the
                // language service's event raiser.
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Writes localized text onto the plans currently in Plans, matched by package name, and
        /// sets the currency unit for BMode. It reads plans from Plans, so a plan filtered out by
        /// mode gets its text when a later UpdatePlans shows it and this runs again.
        /// </summary>
        private void InitializeText()
        {
            try
            {
                // Example: MONTHLY gives the VND text, "/", then the MonthLowerCase text.
                // ON_DEMAND and a null BMode both fall to the last arm and use the
                // SignatureLowerCase unit.
                CurrencyUnitText = BMode switch
                {
                    GPAPlanBillingV2Enum.BillingMode.MONTHLY => GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["MonthLowerCase"],
                    GPAPlanBillingV2Enum.BillingMode.YEARLY => GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["YearLowerCase"],
                    _ => GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["SignatureLowerCase"],
                };
                // With nothing shown, only the unit label is updated and no plan text is touched.
                if (Plans != null && Plans.Count > 0)
                {

                    // FirstOrDefault updates only the first BASIC plan in Plans. Because Plans is
                    // already filtered by mode, that plan belongs to the current billing mode.
                    var basicPlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.BASIC);
                    if (basicPlan != null)
                    {
                        basicPlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingBasicMonthSubTitle"];
                        // The feature list is replaced with a new list, not changed in place. The
                        // capacity of 5 matches the five rows below.
                        basicPlan.Features = new List<GPAPlanBillingFeaturesV2Model>(5)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"],
                            },
                        };
                    }
                    // PRO gets the same five feature rows as BASIC and differs only in its
                    // description key.
                    var proPlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.PRO);
                    if (proPlan != null)
                    {
                        // Description text comes from a fixed resource key per package. A missing
                        // key behaves however the language helper's indexer handles it.
                        proPlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingProMonthSubTitle"];
                        proPlan.Features = new List<GPAPlanBillingFeaturesV2Model>(5)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"],
                            },
                        };
                    }
                    // The business packages start here. SMALL, MEDIUM, LARGE and EX_LAGRE each get
                    // seven feature rows, so their cards have the same number of rows.
                    var smallPlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.SMALL);
                    if (smallPlan != null)
                    {
                        smallPlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingSmallSubTitle"];
                        // In SMALL, the API-support row is drawn with the error brush and the
                        // Dismiss32 icon, unlike the other rows. A final blank row with its icon
                        // hidden brings the list to seven.
                        smallPlan.Features = new List<GPAPlanBillingFeaturesV2Model>(7)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                                ColorBrush = GPAHelper.GetBrushByResouceKey("GPAStatusErrorBrush"),
                                IconName = "Dismiss32",
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = string.Empty,
                                IsVisibleIcon = false,
                            },
                        };
                    }
                    // MEDIUM and LARGE get identical seven-row feature lists and differ only in
                    // their description key.
                    var mediumPlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.MEDIUM);
                    if (mediumPlan != null)
                    {
                        mediumPlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingMediumSubTitle"];
                        mediumPlan.Features = new List<GPAPlanBillingFeaturesV2Model>(7)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"],
                            },
                        };
                    }
                    // LARGE differs from MEDIUM only in its description resource key.
                    var largePlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.LARGE);
                    if (largePlan != null)
                    {
                        largePlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingLagreSubTitle"];
                        largePlan.Features = new List<GPAPlanBillingFeaturesV2Model>(7)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime"],
                            },
                        };
                    }
                    // EX_LAGRE matches LARGE except that its last row uses the
                    // PlanBillingSLATime2Hours text.
                    var extraLargePlan = Plans.FirstOrDefault(p => p.Name == GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE);
                    if (extraLargePlan != null)
                    {
                        extraLargePlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingExtraLagreSubTitle"];
                        extraLargePlan.Features = new List<GPAPlanBillingFeaturesV2Model>(7)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime2Hours"],
                            },
                        };
                    }
                    // In on-demand mode there can be two PAY_AS_YOU_GO plans, and they are told
                    // apart by ProductLineId. This match uses plain string.Equals, which is
                    // case-sensitive, while PrepareData compares product lines ignoring case.
                    // ItemDataAPI is set for every plan PrepareData creates.
                    var payAsYouGoPersonalPlan = Plans.FirstOrDefault(p => (p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO &&
                    !string.IsNullOrEmpty(p.ItemDataAPI.ProductLineId) && p.ItemDataAPI.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.PERSONAL))));
                    if (payAsYouGoPersonalPlan != null)
                    {
                        payAsYouGoPersonalPlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingBasicMonthSubTitle"];
                        // The five real rows are followed by three blank rows with hidden icons,
                        // giving eight entries, the same count as the enterprise pay-as-you-go
                        // list.
                        payAsYouGoPersonalPlan.Features = new List<GPAPlanBillingFeaturesV2Model>(8)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSupportOnlyMail"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = string.Empty,
                                IsVisibleIcon = false,
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = string.Empty,
                                IsVisibleIcon = false,
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = string.Empty,
                                IsVisibleIcon = false,
                            },
                        };
                    }
                    // Same name test as the personal plan above, but it matches the ENTERPRISE
                    // product line.
                    var payAsYouGoEnterprisePlan = Plans.FirstOrDefault(p => (p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO &&
                    !string.IsNullOrEmpty(p.ItemDataAPI.ProductLineId) && p.ItemDataAPI.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE))));
                    if (payAsYouGoEnterprisePlan != null)
                    {
                        payAsYouGoEnterprisePlan.Description = GPALanguagesHelper.Instance.Text["PlanBillingPayAsGoEnterpriseSubTitle"];
                        // Eight rows that begin with unlimited users and sub-user management and
                        // end with the two-hour SLA text.
                        payAsYouGoEnterprisePlan.Features = new List<GPAPlanBillingFeaturesV2Model>(8)
                        {
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["UnlimitedUser"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSubUserManagement"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingIdentityVivaVNeID"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSignFiles"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsSignVivaApp"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingsDashbodRemainingQuota"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBilliungsAPISupport"],
                            },
                            new GPAPlanBillingFeaturesV2Model
                            {
                                Content = GPALanguagesHelper.Instance.Text["PlanBillingSLATime2Hours"],
                            },
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception part-way through leaves earlier plans relabeled and later ones
                // unchanged. It is logged and not rethrown.
                Logger.Error(ex);
            }

        }

        /// <summary>
        /// Rebuilds Plans from _allPlans for the current subscription type and billing mode. It
        /// makes no API call, so mode switches are cheap once data is loaded.
        /// </summary>
        private void UpdatePlans()
        {
            try
            {
                // Clearing first means the bound view sees a reset followed by one add per plan,
                // and never a mix of old and new plans.
                Plans.Clear();
                // The LINQ query is deferred and is only run when the foreach below enumerates
                // sortedPlans.
                IEnumerable<GPAPlanInfoV2Model> filteredPlans = _allPlans.Where(p => p.Mode == BMode);
                // This value stays empty only if no switch branch assigns one. Every branch below
                // does assign it.
                IEnumerable<GPAPlanInfoV2Model> sortedPlans = Array.Empty<GPAPlanInfoV2Model>();
                switch (SeletcedPlanSubscriptionType)
                {
                    case GPAPlanBillingV2Enum.PlanSubscriptionType.INDIVIDUAL:
                        // OrderBy is stable and sorts by rank. Example: [PRO, PAY_AS_YOU_GO,
                        // BASIC] gets ranks 1, 2, 0 and shows as BASIC, PRO, PAY_AS_YOU_GO. Any
                        // other name gets 99 and goes last, keeping its load order.
                        sortedPlans = filteredPlans.OrderBy(p =>
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.BASIC ? 0 :
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.PRO ? 1 :
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO ? 2 : 99);
                        break;
                    case GPAPlanBillingV2Enum.PlanSubscriptionType.BUSINESS:
                        // MEDIUM is not in this ranking, so it gets 99 and shows after the
                        // pay-as-you-go plan.
                        sortedPlans = filteredPlans.OrderBy(p =>
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.SMALL ? 0 :
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.LARGE ? 1 :
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE ? 2 :
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO ? 3 : 99);
                        break;
                    default:
                        // For ON_DEMAND the BMode filter is discarded and replaced by an ON_DEMAND
                        // filter, so the on-demand list does not depend on the month/year toggle.
                        filteredPlans = _allPlans.Where(p => p.Mode == GPAPlanBillingV2Enum.BillingMode.ON_DEMAND);
                        // The personal pay-as-you-go plan gets key 0 and every other plan gets 1.
                        // Example: [enterprise PAYG, personal PAYG] shows as personal, then
                        // enterprise.
                        sortedPlans = filteredPlans.OrderBy(p =>
                            p.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO &&
                            !string.IsNullOrEmpty(p.ItemDataAPI.ProductLineId) && p.ItemDataAPI.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.PERSONAL)) ? 0 : 1);
                        break;
                }
                foreach (GPAPlanInfoV2Model plan in sortedPlans)
                {
                    // Plans are added one at a time because ObservableCollection has no bulk add.
                    Plans.Add(plan);
                }
            }
            catch (Exception ex)
            {
                // On failure Plans may be left partly filled. The error is logged and not
                // rethrown.
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Fetches the item catalogue, filters it for SeletcedPlanSubscriptionType and the shared
        /// model's industry, converts enabled items into plan models in _allPlans, then shows and
        /// labels them. Returns true only when at least one plan was built. Every false return
        /// shows the same system-tray error hint.
        /// </summary>
        public async Task<bool> PrepareData()
        {
            // The outer try/finally closes the loading indicator on every exit: success, each
            // early false return, and exceptions caught by the inner catch.
            try
            {
                try
                {
                    // Get trusted billing items from API
                    GPATrustedBillingsGetItemDataResp itemDataResp = await GPAAPIManagement.TrustedBillings.Instance.GetItemsAsync("");
                    // A failed response is treated as a load failure unless its refresh token
                    // expired.
                    if (!itemDataResp.IsSuccess)
                    {
                        // With an expired refresh token no hint is shown here, and the method goes
                        // on to the data check below.
                        if (!itemDataResp.IsExpiredRefreshToken)
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                            return false;
                        }
                    }
                    // An empty item list counts as a failure, the same as a failed call.
                    if (itemDataResp == null || itemDataResp.Data.Count == 0)
                    {
                        Logger.Error("TRUSTED BILLING ITEMS IS NULL OR EMPTY");
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                        return false;
                    }

                    // Every branch of the switch below assigns this list before it is used.
                    List<GPATrustedBillingsItemDataObj> planDataList;
                    switch (SeletcedPlanSubscriptionType)
                    {
                        // Individual plans need both the PERSONAL product line and the EVERYONE
                        // industry. Both comparisons ignore case, and an item with either field
                        // empty is excluded.
                        case GPAPlanBillingV2Enum.PlanSubscriptionType.INDIVIDUAL:
                            // Filter individual plans from API response
                            planDataList = itemDataResp.Data.Where(x =>
                            !string.IsNullOrEmpty(x.ProductLineId) && x.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.PERSONAL), StringComparison.OrdinalIgnoreCase) &&
                            !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.EVERYONE), StringComparison.OrdinalIgnoreCase)).ToList();
                            if (planDataList == null || planDataList.Count == 0)
                            {
                                Logger.Error("TRUSTED BILLING ITEMS [PERSONAL] IS NULL OR EMPTY");
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                                return false;
                            }
                            break;
                        case GPAPlanBillingV2Enum.PlanSubscriptionType.BUSINESS:
                            // Filter business plans from API response
                            switch (PlanBillingSharedDataV2Model?.EnterpriseIndustry)
                            {
                                case GPAAuthEnum.EnterpriseIndustry.TC_BH:
                                    planDataList = itemDataResp.Data.Where(x =>
                                    !string.IsNullOrEmpty(x.ProductLineId) && x.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE), StringComparison.OrdinalIgnoreCase) &&
                                    !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.TC_BH), StringComparison.OrdinalIgnoreCase)).ToList();
                                    break;
                                case GPAAuthEnum.EnterpriseIndustry.YT_GD:
                                    planDataList = itemDataResp.Data.Where(x =>
                                    !string.IsNullOrEmpty(x.ProductLineId) && x.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE), StringComparison.OrdinalIgnoreCase) &&
                                    !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.YT_GD), StringComparison.OrdinalIgnoreCase)).ToList();
                                    break;
                                default:
                                    planDataList = itemDataResp.Data.Where(x =>
                                    !string.IsNullOrEmpty(x.ProductLineId) && x.ProductLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE), StringComparison.OrdinalIgnoreCase) &&
                                    !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.TC_BH), StringComparison.OrdinalIgnoreCase)).ToList();
                                    break;
                            }
                            // The check is on the filtered list, so a catalogue with no items for
                            // the chosen industry also fails the load.
                            if (planDataList == null || planDataList.Count == 0)
                            {
                                Logger.Error("TRUSTED BILLING ITEMS [BUSINESS] IS NULL OR EMPTY");
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                                return false;
                            }
                            break;
                        // The on-demand filter uses only the PAYG pricing model, so both personal
                        // and enterprise items pass and are narrowed by industry below.
                        default:
                            // Filter on-demand plans from API response
                            planDataList = itemDataResp.Data.Where(x =>
                             !string.IsNullOrEmpty(x.PricingModel) && x.PricingModel.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.PricingMode.PAYG), StringComparison.OrdinalIgnoreCase)).ToList();
                            if (planDataList == null || planDataList.Count == 0)
                            {
                                Logger.Error("TRUSTED BILLING ITEMS [ON-DEMAND IS NULL OR EMPTY");
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                                return false;
                            }
                            // Removes the other industry's items. Items with an empty IndustryId
                            // are kept, and for any other or null industry nothing is removed.
                            switch (PlanBillingSharedDataV2Model?.EnterpriseIndustry)
                            {
                                case GPAAuthEnum.EnterpriseIndustry.TC_BH:
                                    planDataList.RemoveAll(x => !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.YT_GD), StringComparison.OrdinalIgnoreCase));
                                    break;
                                case GPAAuthEnum.EnterpriseIndustry.YT_GD:
                                    planDataList.RemoveAll(x => !string.IsNullOrEmpty(x.IndustryId) && x.IndustryId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.IndustryId.TC_BH), StringComparison.OrdinalIgnoreCase));
                                    break;
                            }
                            break;
                    }
                    // Only the NEW show type picks a starting billing mode. For other show types
                    // BMode keeps its current value, which may still be null.
                    switch (PlanBillingSharedDataV2Model?.PlanActionShowType)
                    {
                        case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                            // Setting BMode here runs OnBModeChanged when the value differs, while
                            // _allPlans is still being built. The UpdatePlans call near the end
                            // then fills Plans with the finished list.
                            switch (SeletcedPlanSubscriptionType)
                            {
                                case GPAPlanBillingV2Enum.PlanSubscriptionType.ON_DEMAND:
                                    BMode = GPAPlanBillingV2Enum.BillingMode.ON_DEMAND;
                                    break;
                                default:
                                    BMode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
                                    break;
                            }
                            break;
                    }
                    foreach (GPATrustedBillingsItemDataObj item in planDataList)
                    {
                        // Trace: Enabled true gives !true = false, so the item is kept. Enabled
                        // false gives true and the item is skipped. A null Enabled lifts ! to
                        // null, ?? turns that into true, and the item is skipped.
                        if (!item.Enabled ?? true)
                        {
                            continue;
                        }
                        // The package name comes from the item's converted tier. It is what
                        // UpdatePlans ranks by and InitializeText matches on.
                        GPAPlanInfoV2Model planInfoV2Model = new()
                        {
                            Name = item.PackageTierConverted,
                            ItemDataAPI = item,
                        };
                        // This throw goes to the inner catch, so the load returns false with a
                        // hint. Plans already added to _allPlans in this pass stay there.
                        if (null == item.Price || null == item.Usage)
                        {
                            throw new NullReferenceException("null == item.Price || null == item.Usage");
                        }
                        // Each billing mode fills only its own price and quota fields, so a model
                        // carries either monthly, yearly or on-demand values.
                        switch (item.PricingModelConverted)
                        {
                            case GPAPlanBillingV2Enum.BillingMode.MONTHLY:
                                planInfoV2Model.Mode = item.PricingModelConverted;
                                planInfoV2Model.MonthlyPrice = item.Price.Value;
                                // int.Parse throws on a non-numeric Usage string, and that is
                                // handled by the same catch as a null price.
                                planInfoV2Model.SignaturesPerMonth = int.Parse(item.Usage);
                                break;
                            case GPAPlanBillingV2Enum.BillingMode.YEARLY:
                                planInfoV2Model.Mode = item.PricingModelConverted;
                                planInfoV2Model.YearlyPrice = item.Price.Value;
                                planInfoV2Model.SignaturesPerYear = int.Parse(item.Usage);
                                break;
                            case GPAPlanBillingV2Enum.BillingMode.ON_DEMAND:
                                // The suffix is localized once here at load time. InitializeText
                                // does not refresh SubTextPlanName on a language change.
                                switch (item.ProductLineId)
                                {
                                    case var productLineId when !string.IsNullOrEmpty(productLineId) && productLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE), StringComparison.OrdinalIgnoreCase):
                                        planInfoV2Model.SubTextPlanName = " - " + GPALanguagesHelper.Instance.Text["PlanBillingForBusinesses"];
                                        break;
                                    case var productLineId when !string.IsNullOrEmpty(productLineId) && productLineId.Equals(GPAEnumExtension.GetDescription(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.PERSONAL), StringComparison.OrdinalIgnoreCase):
                                        planInfoV2Model.SubTextPlanName = " - " + GPALanguagesHelper.Instance.Text["PlanBillingForIndividual"];
                                        break;
                                }
                                planInfoV2Model.Mode = item.PricingModelConverted;
                                planInfoV2Model.OnDemand = item.Price.Value;
                                planInfoV2Model.Tag = PlanBillingSharedDataV2Model?.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.CHANGE ? "Primary" : "Primary";
                                break;
                            // An item whose pricing model maps to none of the three modes is
                            // skipped and never reaches _allPlans.
                            default:
                                continue;
                        }
                        _allPlans.Add(planInfoV2Model);
                    }
                    // The count covers everything in _allPlans, including any plans left from an
                    // earlier call that was not followed by a clear.
                    if (_allPlans.Count == 0)
                    {
                        Logger.Error("TRUSTED BILLING ITEMS IS NULL OR EMPTY");
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                        return false;
                    }
                    // UpdatePlans must run before InitializeText because InitializeText labels
                    // only what is already in Plans.
                    UpdatePlans();
                    InitializeText();
                    return true;
                }
                catch (Exception ex)
                {
                    // Covers the null price or usage throw, parse failures and API exceptions.
                    // Each one logs, shows the hint and returns false.
                    Logger.Error(ex);
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PlanBillingsLoadPlanDataFail"], BalloonIcon.Error);
                    return false;
                }
            }
            finally
            {
                // Runs after the return value has been chosen, so callers get control back only
                // after the loading indicator has closed.
                await GPAHelper.CloseLoadingAsync();
            }
        }
        /// <summary>
        /// Generated-property hook that runs after SeletcedPlanSubscriptionType changes. It drops
        /// the cached plans and reloads from the API, because each subscription type filters the
        /// catalogue differently.
        /// </summary>
        partial void OnSeletcedPlanSubscriptionTypeChanged(GPAPlanBillingV2Enum.PlanSubscriptionType value)
        {
            // Invoke takes the async lambda as a void-returning delegate, so it returns once the
            // lambda reaches its first incomplete await. The rest of PrepareData then continues on
            // the dispatcher thread after this method has returned.
            System.Windows.Application.Current.Dispatcher.Invoke(async () =>
            {
                // Both lists are cleared because PrepareData appends to _allPlans and would
                // otherwise mix plans from the previous subscription type.
                _allPlans?.Clear();
                Plans?.Clear();
                await PrepareData();
            });
            // Runs right after the reload starts, not after it finishes, so the toggle's
            // visibility updates before the new plans arrive.
            OnPropertyChanged(nameof(IsShowToggleMonthYear));
        }
        /// <summary>
        /// Generated-property hook that runs after BMode changes. It reuses the cached _allPlans
        /// and does not call the API.
        /// </summary>
        partial void OnBModeChanged(GPAPlanBillingV2Enum.BillingMode? value)
        {
            if (null == value)
            {
                // A null mode keeps the current Plans and text, so resetting BMode to null does
                // not blank the view.
                return;
            }
            // Refilters _allPlans for the new mode. For ON_DEMAND subscriptions the filter ignores
            // this value.
            UpdatePlans();
            // Both computed toggle properties depend on BMode and have no setter of their own that
            // raises notifications.
            OnPropertyChanged(nameof(IsYearly));
            OnPropertyChanged(nameof(IsMonthly));
            // Runs after UpdatePlans so the plans just shown for the new mode get their
            // descriptions and feature rows, and the unit label switches between month, year and
            // signature.
            InitializeText();
        }
    }
}
