/*
 * Supplies the plan-detail section shown when moving from pay-as-you-go to a regular plan. It
 * holds the navigation service, the parent view model and the shared plan-billing model given to
 * its constructor. It reruns InitializeText on every language-change notification and logs any
 * failure instead of propagating it.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail
{
    public partial class GPAPlanPricingPlanDetailPayAsGoToNormalViewModel : GPABaseViewModel
    {
        #region Variables

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailPayAsGoToNormalViewModel)));

        /// <summary>
        /// Readonly and set only in the three-argument constructor, so instances made with the
        /// parameterless constructor keep it null.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        /// <summary>
        /// Exposed through a generated PlanBillingSharedDataV2Model property that raises change
        /// notification when set.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Performs no setup: no model is stored and no language-change handler is attached.
        /// </summary>
        public GPAPlanPricingPlanDetailPayAsGoToNormalViewModel()
        {

        }

        public GPAPlanPricingPlanDetailPayAsGoToNormalViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            // Through this subscription, the language-service singleton keeps a reference to the
            // instance.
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
