/*
 * Holds the data behind the plan-detail section for a downgrade. The constructor keeps the
 * navigation service, the parent view model and the shared plan-billing model, and subscribes to
 * the application-wide language-change event so that InitializeText reruns whenever the language
 * switches. Any exception from that rerun is logged and not passed back to whoever raised the
 * event.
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
    public partial class GPAPlanPricingPlanDetailDowngradeViewModel : GPABaseViewModel
    {
        #region Variables

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailDowngradeViewModel)));

        /// <summary>
        /// Assigned only by the three-argument constructor, so it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// The toolkit generates a public ParentViewModel property that raises change notification,
        /// and the constructor sets the value through that property.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Leaves every field null and does not subscribe to language changes.
        /// </summary>
        public GPAPlanPricingPlanDetailDowngradeViewModel()
        {

        }

        public GPAPlanPricingPlanDetailDowngradeViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            // While the handler stays attached, the singleton's event keeps a reference to this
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
