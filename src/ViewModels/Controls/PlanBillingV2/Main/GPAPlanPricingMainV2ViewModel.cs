/*
 * Hosts the plans-and-billing area: it swaps an embedded screen between a plan overview and a
 * paged invoice history, and it starts the plan catalog, billing-info dialog and top-up payment
 * flows. Both constructors store the navigation service and the shared auth and plan-billing
 * models, set the window title, and then run the overview command, so the overview appears as soon
 * as the instance is built. Flows that leave this screen navigate through the navigation service
 * and rebuild the back stack from the parent certificate view and this view. Receive handles
 * messenger messages for account switches and top-ups, and Dispose unregisters this instance from
 * WeakReferenceMessenger.Default.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Helpers;
using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.Views.Dialogs;
using log4net;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using ValleVia.Interfaces;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.Main
{
    public partial class GPAPlanPricingMainV2ViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        // logger
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingMainV2ViewModel)));

        // member
        public readonly GPANavigationService _navigationService;
        /// <summary>
        /// Guards Dispose so that unregistering and finalizer suppression run only once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The generated property raises change notifications; the same model instance is handed to
        /// every child screen, so they all share one auth state.
        /// </summary>
        [ObservableProperty]
        private GPAAuthSharedDataModel? _authSharedDataModel;
        /// <summary>
        /// Shared plan state that child screens read and write, such as PlanActionShowType set
        /// before the catalog opens.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model? _planBillingSharedDataV2Model;

        /// <summary>
        /// Set only by the second constructor, and only when the parent is a GPAMainCertViewModel;
        /// otherwise it stays null and GoToDashboard returns without doing anything.
        /// </summary>
        [ObservableProperty]
        private GPAMainCertViewModel? _parentViewModel;

        /// <summary>
        /// The embedded screen. Overview and Invoices build a new instance on every call, so only
        /// the invoice cache carries over between switches.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel? _currentScreenPlanPricing;

        /// <summary>
        /// Tab selection flags; each tab command sets one to true and the other to false.
        /// </summary>
        [ObservableProperty]
        private bool? _isNavigatoOverview = true;
        [ObservableProperty]
        private bool? _isNavigatoInvoices = false;

        /// <summary>
        /// Supplied by the host. Cancel invokes it only when it has been set.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// Keyed lookup of the invoice selection cache; it is null if App.ServiceProvider is null.
        /// It is passed by ref, so the invoices screen can replace the reference, and the new one
        /// stays here for later Invoices calls.
        /// </summary>
        private GPAISelectionCacheService? _cacheServiceInvoices = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("HistoryInvoices");

        /// <summary>
        /// Constructor without a parent, so ParentViewModel stays null and the dashboard command
        /// cannot navigate.
        /// </summary>
        public GPAPlanPricingMainV2ViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel authSharedDataModel, GPAPlanBillingSharedDataV2Model sharedDataV2Model)
        {
            // Any exception is logged and swallowed, which can leave the instance only partly set
            // up.
            try
            {
                IsActive = true;

                _navigationService = navigationService;
                AppModelBase.WindowTitle = "Plans And Billing";
                AuthSharedDataModel = authSharedDataModel;
                PlanBillingSharedDataV2Model = sharedDataV2Model;

                // TD-764 แสดง button Swap Role เสมอ (assume ว่าใน account นี้ หรือ account อื่นๆ จะมี role ที่สามารถ switch ได้)
                AppModelBase.IsSwapRoleButtonVisible = true;

                // auto go to overview
                OverviewCommand.Execute(null);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Takes its arguments in a different order from the first constructor and also accepts a
        /// parent view model.
        /// </summary>
        public GPAPlanPricingMainV2ViewModel(GPANavigationService navigationService, GPAPlanBillingSharedDataV2Model sharedDataV2Model, GPAAuthSharedDataModel authSharedDataModel, GPABaseViewModel parentViewModel)
        {
            try
            {
                IsActive = true;

                _navigationService = navigationService;
                PlanBillingSharedDataV2Model = sharedDataV2Model;
                AuthSharedDataModel = authSharedDataModel;

                if (parentViewModel is GPAMainCertViewModel certViewModel)
                {
                    ParentViewModel = certViewModel;
                }

                AppModelBase.WindowTitle = "Plans And Billing";
                AuthSharedDataModel = authSharedDataModel;

                // TD-764 แสดง button Swap Role เสมอ (assume ว่าใน account นี้ หรือ account อื่นๆ จะมี role ที่สามารถ switch ได้)
                AppModelBase.IsSwapRoleButtonVisible = true;

                // auto go to overview
                OverviewCommand.Execute(null);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void Overview()
        {
            try
            {
                // Without these dependencies the overview cannot be built, so the current screen
                // stays as it is.
                if (_navigationService == null || AuthSharedDataModel == null || PlanBillingSharedDataV2Model == null) return;

                IsNavigatoOverview = true;
                IsNavigatoInvoices = false;

                // Passes this instance in as the host of the overview screen.
                CurrentScreenPlanPricing = new GPAPlanPricingOverviewV2ViewModel(_navigationService, AuthSharedDataModel, PlanBillingSharedDataV2Model, this);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Invoices()
        {
            try
            {
                if (_navigationService == null || AuthSharedDataModel == null || PlanBillingSharedDataV2Model == null) return;

                IsNavigatoOverview = false;
                IsNavigatoInvoices = true;

                // The cache field goes by ref, so any replacement the invoices screen makes is
                // written back into _cacheServiceInvoices.
                CurrentScreenPlanPricing = new GPAPlanPricingHistoryInvoicesV2ViewModel(_navigationService, AuthSharedDataModel, PlanBillingSharedDataV2Model, ref this._cacheServiceInvoices);

                // ให้โหลด Invoices ใหม่เสมอ (ไม่ต้องสนใจว่าเคยโหลดไว้หรือเปล่า)
                if (CurrentScreenPlanPricing is GPAPlanPricingHistoryInvoicesV2ViewModel invoicesV2VM)
                {
                    // Loads page 1 with no filter each time the tab is opened.
                    await invoicesV2VM.LoadPageAsync(1, null);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void BillingsFilter()
        {
            try
            {
                if (_navigationService == null) return;
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task UpgradePlan()
        {
            try
            {
                if (_navigationService == null || PlanBillingSharedDataV2Model == null || AuthSharedDataModel == null) return;

                // Reuses the catalog flow with the UPGRADE action, inside this command's try/catch
                // so failures are logged.
                await OpenPlanCatalogAsync(GPAPlanBillingV2Enum.PlanActionShowType.UPGRADE);
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Sets the action on the shared plan model and opens the plan catalog of the account's
        /// role, as the BUY_NEW_PLAN_* handler of GPAMainViewModel does for a new plan; the chosen
        /// plan's screen then shows the plan-detail section of that action.
        /// </summary>
        public async Task OpenPlanCatalogAsync(GPAPlanBillingV2Enum.PlanActionShowType planActionShowType)
        {
            // This method has no try/catch, so exceptions reach the caller.
            if (_navigationService == null || PlanBillingSharedDataV2Model == null || AuthSharedDataModel == null) return;

            await GPAHelper.ShowLoadingAsync();

            PlanBillingSharedDataV2Model.PlanActionShowType = planActionShowType;
            // Attaches the auth model to the plan model so that the catalog screens can read the
            // current account from it.
            PlanBillingSharedDataV2Model.AuthSharedDataModel = AuthSharedDataModel;

            GPABaseViewModel catalogVM;
            bool isPrepareData;
            // When CurrentAccount is null, the check falls to false and the enterprise catalog is
            // used.
            if (AuthSharedDataModel.CurrentAccount?.IsPersonalRole ?? false)
            {
                var personalV2VM = new GPAPlanPricingPersonalV2ViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                isPrepareData = await personalV2VM.PrepareData();
                catalogVM = personalV2VM;
            }
            else
            {
                var enterpriseV2VM = new GPAPlanPricingEnterpriseV2ViewModel(_navigationService, this, PlanBillingSharedDataV2Model);
                isPrepareData = await enterpriseV2VM.PrepareData();
                catalogVM = enterpriseV2VM;
            }

            // If the catalog could not prepare its data, the overlay is closed and the user stays
            // on the current screen.
            if (!isPrepareData)
            {
                await GPAHelper.CloseLoadingAsync();
                return;
            }

            // The catalog view closes the loading overlay once it is shown.
            _navigationService.NavigateTo(catalogVM);
            // Rebuilds the back stack so that the top entry is this view and the parent sits below
            // it; going back returns here first, then to the parent.
            BackStack.Clear();
            BackStack.Push(new BackToViewArgs(_navigationService, ParentViewModel));
            BackStack.Push(new BackToViewArgs(_navigationService, this));
        }

        [RelayCommand]
        public void GoToDashboard()
        {
            try
            {
                if (_navigationService == null || ParentViewModel == null) return;

                // Refreshes the certificate details before the parent view is shown.
                ParentViewModel.DetailsCertificateCommand.Execute(null);
                _navigationService.NavigateTo(ParentViewModel);

                // TD-764 แสดง button Swap Role เสมอ (assume ว่าใน account นี้ หรือ account อื่นๆ จะมี role ที่สามารถ switch ได้)
                AppModelBase.IsSwapRoleButtonVisible = true;

                // Pushed without clearing, so existing back entries stay beneath it.
                BackStack.Push(new BackToViewArgs(_navigationService, ParentViewModel));
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void EditBillingInfo()
        {
            try
            {
                if (null == _navigationService) return;

                GPAMainDigalogViewModel? mainDialogVM = null;
                GPAGeneralDialog? generalDialog = null;

                // The dialog opens only while an account is selected; otherwise the command does
                // nothing.
                if (AuthSharedDataModel != null && AuthSharedDataModel.CurrentAccount != null)
                {
                    mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.EIDT_BILLING_INFORMATION);
                    generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow
                    };

                    // The edit screen closes the dialog through this callback; generalDialog has
                    // already been assigned when the lambda is created.
                    GPAPlanBillinglEditV2ViewModel billingInfoVM = new(_navigationService, this) { CloseAction = () => generalDialog.Close() };

                    mainDialogVM.NavigateToDialog(billingInfoVM);
                    // ShowDialog blocks until the dialog closes, so the debug line is written
                    // after it has closed.
                    generalDialog.ShowDialog();

                    Logger.Debug("GO TO EDIT BILLING INFORAMTION DIALOG...");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // Invokes the host's close callback before the loading overlay is closed.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Declared async void as a messenger callback, so every exception has to be caught here;
        /// the catch shows an error hint for 5000 and closes the overlay.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                switch (messageViewModelService.MessageType)
                {
                    // An account payload updates the shared account. The invoice refresh below
                    // runs only when the invoice screen is the current one, whatever the payload
                    // is.
                    case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:

                        if (messageViewModelService.Payload is GPAAccountInfoModel accountInfoModel)
                        {
                            // update current selected account
                            if (AuthSharedDataModel != null) AuthSharedDataModel.CurrentAccount = accountInfoModel;
                            AppModelBase.IsSwapRoleButtonVisible = true;
                        }

                        // กลับไป refresh invoices เสมอ
                        if (CurrentScreenPlanPricing is not GPAPlanPricingHistoryInvoicesV2ViewModel invoicesV2VM) return;

                        // loading
                        await GPAHelper.ShowLoadingAsync();
                        // Waits three seconds, then reloads page 1 while keeping the filter the
                        // user already chose.
                        await Task.Delay(3000);
                        await invoicesV2VM.LoadPageAsync(1, invoicesV2VM.CurrentFilter);
                        break;

                    case GPAMVVMEnum.MessageType.PLAN_PRICING_TOPUP:

                        if (messageViewModelService.Payload is GPAPlanPricingCalculatorTopupSignatureV2ViewModel calculatorTopupSignatureV2VM)
                        {
                            await GPAHelper.ShowLoadingAsync();

                            // A failed null check jumps to the catch, which shows the error hint
                            // and closes the overlay.
                            ArgumentNullException.ThrowIfNull(_navigationService, nameof(_navigationService));
                            ArgumentNullException.ThrowIfNull(calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model, $"{nameof(calculatorTopupSignatureV2VM)}.{nameof(calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model)}");

                            // Sets RENEW on the model carried by the message, which need not be
                            // the same object as this view's PlanBillingSharedDataV2Model.
                            calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.RENEW;

                            // When no payment method is prepared, this empty base view model is
                            // the one navigated to.
                            GPABaseViewModel navigationVM = new();

                            if (AuthSharedDataModel?.CurrentAccount?.IsPersonalRole ?? false)
                            {
                                this.Logger.Debug("Navigate to PAYMENT VIEW | PERSONAL PLAN (biz_type:PCS)...");
                                bool hasPayMethod = await GPAHelper.PlanPricingPreparePayMethodAndBanks(calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model);
                                if (hasPayMethod)
                                {
                                    navigationVM = new GPAPlanPricingPersonalSelectedV2ViewModel(_navigationService, this, calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model);
                                }
                            }
                            else
                            {
                                this.Logger.Debug("Navigate to PAYMENT VIEW | ENTERPRISE PLAN (biz_type:PCS)...");
                                bool hasPayMethod = await GPAHelper.PlanPricingPreparePayMethodAndBanks(calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model);
                                if (hasPayMethod) 
                                {
                                    navigationVM = new GPAPlanPricingEnterpriseSelectedV2ViewModel(_navigationService, this, calculatorTopupSignatureV2VM.PlanBillingSharedDataV2Model);
                                }
                            }

                            // Navigates first, then resets the back stack to the parent with this
                            // view on top, matching the catalog flow.
                            _navigationService.NavigateTo(navigationVM);

                            BackStack.Clear();
                            BackStack.Push(new BackToViewArgs(_navigationService, ParentViewModel));
                            BackStack.Push(new BackToViewArgs(_navigationService, this));

                            // Keeps the overlay up for two seconds after navigation before closing
                            // it.
                            await Task.Delay(2000);
                            await GPAHelper.CloseLoadingAsync();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                GPAHelper.ShowHintErrorBaseSystemtray(5000);
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Unregisters every message this instance receives from WeakReferenceMessenger.Default, so
        /// Receive is no longer called after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed) return;

            WeakReferenceMessenger.Default.UnregisterAll(this);

            _isDisposed = true;

            GC.SuppressFinalize(this);
        }
    }
}
