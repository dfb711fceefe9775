/*
 * Backs the plan-detail upgrade section. The constructor stores the navigation service, the parent
 * view model and the shared plan-billing data. When the shared data's selected plan is
 * pay-as-you-go, it also builds a top-up calculator over that same shared model and loads the
 * calculator's amount options. It then subscribes to the language service so text setup reruns on
 * each language switch.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail
{
    public partial class GPAPlanPricingPlanDetailUpgradeViewModel : GPABaseViewModel
    {
        [ObservableProperty]
        private GPABaseViewModel _parentViewModel = null;
        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model = null;

        /// <summary>
        /// For a pay-as-you-go plan, prices the amount chosen here onto the selected plan, as the
        /// new-plan section's calculator does; null for any other plan.
        /// </summary>
        [ObservableProperty]
        private GPAPlanPricingCalculatorTopupSignatureV2ViewModel? _topupSignatureV2ViewModel;

        private readonly ILog Logger = LogManager
            .GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailUpgradeViewModel)));

        private readonly GPANavigationService _navigationService = null;

        /// <summary>
        /// This constructor leaves every field at its default, so no calculator is created and no
        /// language handler is subscribed.
        /// </summary>
        public GPAPlanPricingPlanDetailUpgradeViewModel() { }

        public GPAPlanPricingPlanDetailUpgradeViewModel(
            GPANavigationService navigationService,

            GPABaseViewModel parentViewModel,
            GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model
        )
        {
            _navigationService = navigationService;

            ParentViewModel = parentViewModel;

            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            // Through the null-conditional chain, a missing shared model or selected plan counts
            // as not pay-as-you-go, which leaves the calculator null.
            if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.IsPayAsYouGo == true)
            {
                TopupSignatureV2ViewModel = new GPAPlanPricingCalculatorTopupSignatureV2ViewModel(PlanBillingSharedDataV2Model, this);
                // Amount options are requested right away, so the calculator has them as soon as
                // the section is built.
                TopupSignatureV2ViewModel.InitializeAmountOptionsFromAPI(true);
            }
            // The singleton's event keeps a reference to this instance for as long as the
            // subscription stays.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Any exception from text setup is logged here and never escapes the event
                // handler.
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void InitializeText()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
