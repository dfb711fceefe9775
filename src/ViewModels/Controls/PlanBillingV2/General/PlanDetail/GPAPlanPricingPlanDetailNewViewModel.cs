/*
 * Backs the plan-detail section for buying a new plan. The constructor stores the shared model and
 * the parent and fills the localized signing-fee suffix. When the selected plan is pay-as-you-go,
 * it also builds a top-up calculator seeded with the plan's on-demand price. ChangePlan broadcasts
 * a purchase message whose type depends on the account's role. Changes to CanContinue are pushed
 * up to a personal or enterprise parent so that it re-checks whether submitting is allowed.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail
{
    public partial class GPAPlanPricingPlanDetailNewViewModel : GPABaseViewModel
    {
        #region Variables

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPlanDetailNewViewModel)));

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        /// <summary>
        /// Starts as true, but the field initializer does not run OnCanContinueChanged, so the
        /// parent is asked to re-check only after a later change.
        /// </summary>
        [ObservableProperty]
        private bool? _canContinue = true;

        [ObservableProperty]
        private GPAPlanPricingCalculatorTopupSignatureV2ViewModel _topupSignatureV2ViewModel;

        [ObservableProperty]
        private string _suffixSigningFee;
        #endregion Variables

        #region Constructor

        public GPAPlanPricingPlanDetailNewViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model)
        {
            _navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            InitializeText();

            // When this test fails, no calculator is built and TopupSignatureV2ViewModel stays
            // null.
            if (PlanBillingSharedDataV2Model?.SelectedPlanInfo?.Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO)
            {
                // The object initializer sets PricePerSignature before the two initialization
                // calls below run, and a missing on-demand price is formatted as 0.
                TopupSignatureV2ViewModel = new GPAPlanPricingCalculatorTopupSignatureV2ViewModel(PlanBillingSharedDataV2Model, this)
                {
                    PricePerSignature = GPAHelper.FormatCommaNumbers(PlanBillingSharedDataV2Model?.SelectedPlanInfo?.OnDemand ?? 0)
                };
                TopupSignatureV2ViewModel.InitializeAmountSignatureOptions();
                TopupSignatureV2ViewModel.InitializeAmountOptionsFromAPI(true);
            }

            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// The toolkit generates ChangePlanCommand from this method.
        /// </summary>
        [RelayCommand]
        private void ChangePlan()
        {
            try
            {
                // Without a navigation service, no purchase message is sent at all.
                if (_navigationService == null)
                {
                    return;
                }

                if (PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.IsPersonalRole == true)
                {
                    // The personal purchase handler opens the catalog for the account it is sent.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_PERSONAL, PlanBillingSharedDataV2Model.AuthSharedDataModel.CurrentAccount));
                }

                // This check runs independently of the personal branch, so an account flagged with
                // both roles sends both messages.
                if (PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole == true)
                {
                    // Builds a fresh shared model instead of reusing the current one. Only the NEW
                    // action type and the account's enterprise industry carry over, and the
                    // industry falls back to its default when any link in the chain is missing.
                    var sharedData = new GPAPlanBillingSharedDataV2Model()
                    {
                        PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.NEW,
                        EnterpriseIndustry = PlanBillingSharedDataV2Model?.AuthSharedDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model?.EnterpriseIndustry ?? default,
                    };

                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_ENTERPRISE, sharedData));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the command never throws into the view.
                Logger.Error(ex);
            }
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
                // Joins two localized texts with a slash, so the texts "VND" and "signing" give
                // "VND/signing". If a lookup throws, the error is logged and the previous suffix
                // stays.
                SuffixSigningFee = GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["PerSigningLowerCase"];
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The generated CanContinue setter calls this only when the value actually changes. A
        /// change to null is ignored, and a parent of any other type is left untouched.
        /// </summary>
        partial void OnCanContinueChanged(bool? value)
        {
            if (value != null)
            {
                if (ParentViewModel is GPAPlanPricingPersonalSelectedV2ViewModel personalSelectedViewModel)
                {
                    personalSelectedViewModel.CheckCanSubmit();
                }
                if (ParentViewModel is GPAPlanPricingEnterpriseSelectedV2ViewModel enterpriseSelectedViewModel)
                {
                    enterpriseSelectedViewModel.CheckCanSubmit();
                }
            }
        }
        #endregion
    }
}
