/*
 * Backs the screen shown after a personal plan is paid. The constructor copies the shared
 * plan-billing and auth data from the root view model and reads the pay-as-you-sign flag from the
 * parent payment view model. From these it chooses the total amount and builds a localized summary
 * line, and it rebuilds that line whenever the language service raises LanguageChanged.
 * GoToDashboard hands navigation to the root view model and clears the back stack, while Cancel
 * runs whatever close action the host supplied.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth;
using ValleVia.ViewModels.General;
using log4net;

namespace ValleVia.ViewModels.Controls.PlanBilling.Personal
{
    public partial class GPAPlanBillingPersonalPaidViewModel: GPABaseViewModel
    {
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// The logger is named after the class without its namespace, and the constructor assigns
        /// the same name again.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPaidViewModel)));

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

        [ObservableProperty]
        private GPAAuthSharedDataModel? _authSharedDataModel;

        [ObservableProperty]
        private GPABaseViewModel? _rootViewModel;

        [ObservableProperty]
        private GPAPlanBillingPersonalPaymentViewModel? _parentViewModel;

        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        [ObservableProperty]
        private string? _totalAmount;

        [ObservableProperty]
        private string? _textDescribe;

        /// <summary>
        /// Set by the host of this view; Cancel does nothing while it is null.
        /// </summary>
        public Action? CloseAction { get; set; }


        /// <summary>
        /// An instance built this way has no navigation service or shared data, so GoToDashboard
        /// does nothing and no summary text is built.
        /// </summary>
        public GPAPlanBillingPersonalPaidViewModel()
        {
        }

        public GPAPlanBillingPersonalPaidViewModel(GPANavigationService navigationService, GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
        {
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPaidViewModel)));

            IsPayAsYouSignPlan = false;

            _navigationService = navigationService;

            this.RootViewModel = rootViewModel;
            // The "as" cast yields null for any other parent type, and the amount and text setup
            // below is then skipped.
            this.ParentViewModel = parentViewModel as GPAPlanBillingPersonalPaymentViewModel;

            // The shared models are taken only from a main plan-billing root; otherwise they stay
            // null and every ?. chain below yields a null amount.
            if (this.RootViewModel is GPAMainPlanBillingViewModel)
            {
                var viewModel = RootViewModel as GPAMainPlanBillingViewModel;
                this.PlanBillingSharedDataModel = viewModel.PlanBillingSharedDataModel;
                this.AuthSharedDataModel = viewModel.AuthSharedDataModel;
            }

            if (this.ParentViewModel != null)
            {
                this.IsPayAsYouSignPlan = this.ParentViewModel.IsPayAsYouSignPlan;
                // Pay-as-you-sign plans show the calculated amount, while other plans show the
                // selected plan's total.
                if (this.IsPayAsYouSignPlan)
                {
                    this.TotalAmount = this.PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
                    // long.Parse throws on null or non-numeric text, and the constructor does not
                    // catch it here.
                    this.PlanBillingSharedDataModel.InvoicePaidInfoModel!.PlanInfo!.SignaturesCalculated = long.Parse(this.ParentViewModel?.ParentViewModel?.SelectedPlanInfo?.ConvertedSignatures);
                }
                else
                {
                    this.TotalAmount = this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                }
            }

            // Repeats the amount choice made above and also fills TextDescribe.
            this.IinitText();

            AppModelBase.IsBackButtonVisible = false;
            AppModelBase.TitleTextMargin = new System.Windows.Thickness(10, 0, 0, 0);
            AppModelBase.WindowTitle = "Plans And Billing";

            // The singleton language service keeps this handler, so the summary follows later
            // language switches.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

            // Closes the shared loading overlay, if one is open, once this view model is set up.
            GPALoadingViewModel.SharedLoading?.SafeClose();
        }

        [RelayCommand]
        public void GoToDashboard()
        {
            try
            {
                // Both conditions must hold, so an instance built with the parameterless
                // constructor never navigates.
                if (this.RootViewModel is GPAMainPlanBillingViewModel viewModel && this._navigationService != null)
                {
                    viewModel.GoToDashboardCommand.Execute(null);
                    // Back history is cleared after the root view model has navigated to the
                    // dashboard.
                    BackStack.Clear();
                }

            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        public void Cancel()
        {
            CloseAction?.Invoke();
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
                // The finally block makes base.Dispose run even if cleanup placed in the try block
                // throws.
                base.Dispose();
            }
        }

        private void IinitText()
        {
            try
            {
                if (this.ParentViewModel != null)
                {
                    this.IsPayAsYouSignPlan = this.ParentViewModel.IsPayAsYouSignPlan;
                    if (this.IsPayAsYouSignPlan)
                    {
                        this.TotalAmount = this.PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
                        // The result reads "<confirm type>: <individual plan label> - <signature
                        // count> <signatures label> (<start date>)". Null parts format as empty
                        // text.
                        this.TextDescribe = $"{this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {this.PlanBillingSharedDataModel?.PlanInfo.SignaturesCalculated} {GPALanguageService.Instance.GetValue("Signatures")} ({this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate})";
                    }
                    else
                    {
                        this.TotalAmount = this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                        // The result reads "<confirm type>: <individual plan label> - <package>
                        // (<start date> - <expiration date>)".
                        this.TextDescribe = $"{this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} ({this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate} - {this.PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.ExpirationDate})";
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the amount and summary text in the new language and logs any failure.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                this.IinitText();
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }
    }
}
