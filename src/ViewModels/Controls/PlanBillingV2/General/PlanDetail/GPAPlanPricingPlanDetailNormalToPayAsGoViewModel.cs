using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail
{
    public partial class GPAPlanPricingPlanDetailNormalToPayAsGoViewModel : GPABaseViewModel
    {
        #region Variables

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailNormalToPayAsGoViewModel)));

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        /// <summary>
        /// For a pay-as-you-go plan, prices the amount chosen here onto the selected plan, as the
        /// new-plan section's calculator does; null for any other plan.
        /// </summary>
        [ObservableProperty]
        private GPAPlanPricingCalculatorTopupSignatureV2ViewModel? _topupSignatureV2ViewModel;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Parameterless constructor leaves the navigation service, parent and shared data null and
        /// skips the language subscription.
        /// </summary>
        public GPAPlanPricingPlanDetailNormalToPayAsGoViewModel()
        {

        }

        public GPAPlanPricingPlanDetailNormalToPayAsGoViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.IsPayAsYouGo == true)
            {
                TopupSignatureV2ViewModel = new GPAPlanPricingCalculatorTopupSignatureV2ViewModel(PlanBillingSharedDataV2Model, this);
                TopupSignatureV2ViewModel.InitializeAmountOptionsFromAPI(true);
            }
            // The language service holds this instance through the handler; no unsubscribe is
            // shown, so the instance lives as long as the service.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Sự kiện event Language changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from refreshing text are logged here so they do not propagate to the
                // event raiser.
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion Constructor

        #region Method
        /// <summary>
        /// Hàm khởi tạo dữ liệu hiển thị ngôn ngữ cho các control hiển thị trên giao diện window
        /// </summary>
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
        #endregion
    }
}
