/*
 * Backs the screen shown once an enterprise invitation payment has gone through. It takes the
 * plan-billing and auth shared models from its parent payment view model, then derives a total
 * amount and a localized plan description from them, and sets the window title and header layout.
 * If the view model three levels up reports a company-only creation flow, it broadcasts both
 * shared models as CREATE_COMPANY messages. The description is rebuilt whenever the language
 * service raises its change event. The dashboard command returns to a GPAMainCertViewModel found
 * in BackStack and then empties that stack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation
{
    public partial class GPAPlanBillingEnterpriseInvitationPaidViewModel : GPABaseViewModel
    {
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// The logger is named after this type with its namespace removed by the helper.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterpriseInvitationPaidViewModel)));

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;
        
        [ObservableProperty]
        private GPABaseViewModel _rootViewModel;

        [ObservableProperty]
        private GPAPlanBillingEnterpriseInvitationPaymentViewModel _parentViewModel;

        [ObservableProperty]
        private string _totalAmount;

        [ObservableProperty]
        private string _textDescribe;

        /// <summary>
        /// Copied from the parent; it chooses where the amount and the description text come from.
        /// </summary>
        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        /// <summary>
        /// Set by the host and called by Cancel before the loading overlay is closed.
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// With this constructor every reference stays null, so GoToDashboard skips its work and
        /// InitText leaves the text unset.
        /// </summary>
        public GPAPlanBillingEnterpriseInvitationPaidViewModel()
        {

        }
        public GPAPlanBillingEnterpriseInvitationPaidViewModel(
            GPANavigationService navigationService,
            GPABaseViewModel rootViewModel,
            GPABaseViewModel parentViewModel)
        {
            this._navigationService = navigationService;
            RootViewModel = rootViewModel;
            // A parent of any other type casts to null, so the shared models, amount and
            // description all stay unset.
            ParentViewModel = parentViewModel as GPAPlanBillingEnterpriseInvitationPaymentViewModel;
            if (ParentViewModel != null)
            {
                PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
                AuthSharedDataModel = ParentViewModel.AuthSharedDataModel;

                IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;
                // A pay-as-you-sign plan shows the calculated plan amount; other plans show the
                // total of the selected plan in the paid invoice info.
                if (IsPayAsYouSignPlan)
                {
                    TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
                }
                else
                {

                    TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                }
            }
            AppModelBase.IsBackButtonVisible = false;
            AppModelBase.TitleTextMargin = new System.Windows.Thickness(10, 0, 0, 0);
            AppModelBase.WindowTitle = "Plans And Billing";

            // Each null-conditional step means a missing link at any level skips the message
            // sends.
            var invitationParentViewModel = ParentViewModel?.ParentViewModel?.ParentViewModel;
            if (invitationParentViewModel != null)
            {
                if (invitationParentViewModel.IsOnlyBusinessCreateCompany)
                {
                    // Two messages of the same type go out, one for each shared model, and a null
                    // model is replaced by a plain object so neither message has a null payload.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CREATE_COMPANY, AuthSharedDataModel ?? new object()));
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CREATE_COMPANY, PlanBillingSharedDataModel ?? new object()));
                }

            }

            InitText();

            // The handler reruns InitText so the text follows the current language.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        [RelayCommand]
        public void GoToDashboard()
        {
            try
            {
                if (_navigationService != null && RootViewModel != null)
                {
                    Logger.Debug("[GO TO DASHBOARD] " + RootViewModel.GetType().FullName);

                    // When several entries match, only the first one is used.
                    var backToCertArgs = BackStack.FirstOrDefault(x => x.ViewModelToBack is GPAMainCertViewModel);
                    if (backToCertArgs != null)
                    {
                        Logger.Debug("Found GPAMainCertViewModel in stack: " + backToCertArgs.ViewModelToBack.GetType().Name);
                        var certViewModel = (GPAMainCertViewModel)backToCertArgs.ViewModelToBack;
                        // The certificate view model's details command runs before navigating to
                        // it, and BackStack is cleared only after that navigation.
                        certViewModel.DetailsCertificateCommand.Execute(null);

                        _navigationService.NavigateTo(certViewModel);
                        BackStack.Clear();

                        // Make sure the SwapRole button is shown again
                        AppModelBase.IsSwapRoleButtonVisible = true;
                    }
                    else
                    {
                        // In this case nothing navigates and the current screen remains.
                        Logger.Debug("No GPAMainCertViewModel in stack");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the command does not fail to its
                // caller.
                Logger.Error(ex);
            }
        }

        public async Task Cancel()
        {
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        public override void Dispose()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED", ex);
            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Both branches read from the shared model on every call. Pay-as-you-sign gives
        /// "&lt;confirm type&gt;: &lt;individual plan text&gt; - &lt;signatures&gt; &lt;Signatures
        /// text&gt; (&lt;start date&gt;)". Other plans give "&lt;confirm type&gt;: &lt;individual
        /// plan text&gt; - &lt;package&gt; (&lt;start date&gt; - &lt;expiration date&gt;)". Null
        /// links in a ?. chain produce empty segments in the interpolated text.
        /// </summary>
        private void InitText()
        {
            try
            {
                if (ParentViewModel != null)
                {
                    IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;
                    if (IsPayAsYouSignPlan)
                    {
                        TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
                        TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {PlanBillingSharedDataModel?.PlanInfo.SignaturesCalculated} {GPALanguageService.Instance.GetValue("Signatures")} " +
                       $"({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate})";
                    }
                    else
                    {
                        TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                        TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} " +
                            $"({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.ExpirationDate})";
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure leaves whatever amount and description were set earlier.
                Logger.Error(ex);
            }

        }
        private void OnLanguageChanged(object? sender, EventArgs e)
        { 
            try
            {
                // InitText already catches its own errors, so this outer catch covers only
                // anything thrown outside that call.
                InitText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
