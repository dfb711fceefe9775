using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail
{
    public partial class GPAPlanPricingPlanDetailRenewViewModel : GPABaseViewModel
    {
        #region Variables

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailRenewViewModel)));

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        /// <summary>
        /// For a pay-as-you-go plan chosen in the catalog, prices the amount chosen here onto the
        /// selected plan, as the new-plan section's calculator does; null for any other plan.
        /// </summary>
        [ObservableProperty]
        private GPAPlanPricingCalculatorTopupSignatureV2ViewModel? _topupSignatureV2ViewModel;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Parameterless constructor leaves all dependencies null and does not subscribe to
        /// language changes.
        /// </summary>
        public GPAPlanPricingPlanDetailRenewViewModel()
        {

        }

        public GPAPlanPricingPlanDetailRenewViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            // A top-up renews the account's own plan at the amount chosen in its dialog, so only a
            // plan chosen in the catalog takes its amount here.
            if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.IsPayAsYouGo == true
                && PlanBillingSharedDataV2Model.SelectedPlanInfo != PlanBillingSharedDataV2Model.AuthSharedDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo)
            {
                TopupSignatureV2ViewModel = new GPAPlanPricingCalculatorTopupSignatureV2ViewModel(PlanBillingSharedDataV2Model, this);
                TopupSignatureV2ViewModel.InitializeAmountOptionsFromAPI(true);
            }
            // The singleton language service keeps this panel alive through the handler, since no
            // unsubscribe is shown.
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
                // Exceptions raised while reapplying text are logged and swallowed so the event
                // raiser is not interrupted.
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
