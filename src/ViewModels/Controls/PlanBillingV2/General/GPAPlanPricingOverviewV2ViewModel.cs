/*
 * Backs the plan pricing overview panel. Its renew, change-plan and billing-info commands hand off
 * to the parent main plan view, while the top-up command builds and shows its own modal wallet
 * dialog. Shared auth, plan billing and certificate data models come in through the constructor or
 * the parent chain and are passed on to that dialog. It also rebuilds its fee suffix text when the
 * language changes, replaces the current account when an account-switch message arrives, and
 * broadcasts a plan-quota sync request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.Main;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General
{
    public partial class GPAPlanPricingOverviewV2ViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// The logger is named after this type with its namespace stripped, so log entries show
        /// only the class name.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingOverviewV2ViewModel)));
        private readonly GPANavigationService _navigationService;

        #region Properties
        /// <summary>
        /// Most commands act only when this parent is a GPAPlanPricingMainV2ViewModel; with any
        /// other parent they do nothing.
        /// </summary>
        [ObservableProperty] GPABaseViewModel _parentViewModel;
        [ObservableProperty] GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;
        [ObservableProperty] GPAAuthSharedDataModel _authSharedDataModel;
        [ObservableProperty] GPACertSharedDataModel _certSharedDataModel;
        /// <summary>
        /// Holds text such as the "VND" entry, a slash and the "PerSigningLowerCase" entry, and is
        /// rebuilt on every language change.
        /// </summary>
        [ObservableProperty] string _suffixSigningFeeText;
        #endregion

        #region Constructors
        public GPAPlanPricingOverviewV2ViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel authSharedDataModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model, GPABaseViewModel parentViewModel)
        {
            this._navigationService = navigationService;
            this.AuthSharedDataModel = authSharedDataModel;
            this.PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;
            this.ParentViewModel = parentViewModel;

            // Certificate data is found only when the parent is the main plan view and that view's
            // own parent is the main certificate view; otherwise CertSharedDataModel stays null.
            if (ParentViewModel is GPAPlanPricingMainV2ViewModel viewModel && viewModel.ParentViewModel is GPAMainCertViewModel certParentView)
            {
                this.CertSharedDataModel = certParentView.SharedDataModel;
            }

            // Activation is set before the text is built, so that Receive can take
            // switched-account messages from here on.
            this.IsActive = true;
            this.InitializeText();

            // The subscription is made last, so InitializeText has already run once for the
            // current language before any change event can call it again.
            GPALanguageService.Instance.LanguageChanged += this.OnLanguageChanged;
        }
        #endregion

        #region Commands Actions
        [RelayCommand]
        private async Task Renew()
        {
            try
            {
                // Like editing billing info, the plan catalog is opened by the main plan view.
                if (this.ParentViewModel is GPAPlanPricingMainV2ViewModel parentViewModel)
                {
                    // RENEW tells the catalog which action to show. Any exception from the parent
                    // is logged here, so the command itself never faults.
                    await parentViewModel.OpenPlanCatalogAsync(GPAPlanBillingV2Enum.PlanActionShowType.RENEW);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        private async Task ChangePlan()
        {
            try
            {
                if (this.ParentViewModel is GPAPlanPricingMainV2ViewModel parentViewModel)
                {
                    // Same path as Renew but with CHANGE, so only the catalog mode differs between
                    // the two commands.
                    await parentViewModel.OpenPlanCatalogAsync(GPAPlanBillingV2Enum.PlanActionShowType.CHANGE);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        private void EditBillingInfo()
        {
            try
            {
                if (this.ParentViewModel is GPAPlanPricingMainV2ViewModel parentViewModel)
                {
                    // The parent's own command is reused with a null parameter, so billing editing
                    // stays in one place.
                    parentViewModel.EditBillingInfoCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        async private Task Topup()
        {
            // Declared outside the try so the CloseAction lambda built later can close the same
            // dialog instance.
            GPAGeneralDialog? generalDialog = null;
            try
            {
                GPAMainDigalogViewModel? dialogViewModel = null;
                if (this._navigationService is not null)
                {
                    dialogViewModel = null;
                    generalDialog = null;
                    // Without a navigation service or a current account the command shows nothing,
                    // and only the finally block runs.
                    if (this.AuthSharedDataModel is not null && this.AuthSharedDataModel.CurrentAccount is not null)
                    {
                        dialogViewModel = new GPAMainDigalogViewModel(this._navigationService, GPAGUIEnum.DialogAction.ADD_MONEY_WALLET);
                        /// Init dialog
                        generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                        {
                            DataContext = dialogViewModel,
                            Owner = Application.Current.MainWindow
                        };

                        // This model carries the data shared with the dialog. PricePerSignature is
                        // a fixed 2000 formatted with comma grouping, and the same auth and plan
                        // billing instances are passed on rather than new ones.
                        var planBillingShawedModel = new GPADialogPlanBillingSharedDataModel
                        {
                            PricePerSignature = GPAHelper.FormatCommaNumbers(2000),
                            AuthSharedDataModel = this.AuthSharedDataModel,
                            PlanBillingSharedDataV2Model = this.PlanBillingSharedDataV2Model,
                        };

                        if (this.ParentViewModel is GPAPlanPricingMainV2ViewModel planPricingMainV2ViewModel)
                        {
                            planBillingShawedModel.CertsharedDataModel = planPricingMainV2ViewModel.ParentViewModel?.SharedDataModel;
                        }

                        // Personal and enterprise accounts use different pricing view models, but
                        // both follow one rule: if PrepareData returns false, loading is closed
                        // and no dialog is shown.
                        if (this.AuthSharedDataModel.CurrentAccount.IsPersonalRole)
                        {
                            GPAPlanPricingPersonalV2ViewModel planPricingPersonalV2ViewModel = new GPAPlanPricingPersonalV2ViewModel(this._navigationService, this, planBillingShawedModel.PlanBillingSharedDataV2Model);
                            var isPrepareData = await planPricingPersonalV2ViewModel.PrepareData();
                            if (!isPrepareData)
                            {
                                await GPAHelper.CloseLoadingAsync();
                                return;
                            }
                        }
                        else
                        {
                            GPAPlanPricingEnterpriseV2ViewModel planPricingEnterpriseV2ViewModel = new GPAPlanPricingEnterpriseV2ViewModel(this._navigationService, this, planBillingShawedModel.PlanBillingSharedDataV2Model);
                            var isPrepareData = await planPricingEnterpriseV2ViewModel.PrepareData();
                            if (!isPrepareData)
                            {
                                await GPAHelper.CloseLoadingAsync();
                                return;
                            }
                        }

                        if (planBillingShawedModel.PlanBillingSharedDataV2Model is not null)
                        {
                            // The dialog starts from the account's current plan; if that is not
                            // available, an empty GPAPlanInfoV2Model is used so SelectedPlanInfo
                            // is never null.
                            planBillingShawedModel.PlanBillingSharedDataV2Model.SelectedPlanInfo = this.AuthSharedDataModel?.CurrentAccount?.PlanBillingSharedDataV2Model.PlanInfo ?? new Models.PlanBillingV2.GPAPlanInfoV2Model();
                        }

                        // CloseAction lets the top-up view model close the modal window without
                        // holding a reference to it.
                        GPAPlanBillingTopupV2ViewModel planBillingTopupV2ViewModel = new GPAPlanBillingTopupV2ViewModel(this._navigationService, planBillingShawedModel, this)
                        {
                            CloseAction = () => generalDialog?.Close(),
                        };

                        // The top-up page is set up before ShowDialog, because ShowDialog blocks
                        // until the window closes.
                        dialogViewModel.NavigateToDialog(planBillingTopupV2ViewModel);
                        generalDialog.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
            finally
            {
                // Runs after the dialog closes, on early returns and after errors, so loading is
                // closed on every path.
                await GPAHelper.CloseLoadingAsync();
            }
        }
        /// <summary>
        /// Nhấn để đồng bộ thay đổi ngay lập tức.
        /// </summary>
        [RelayCommand]
        private void SyncPlanQuota()
        {
            try
            {
                /// Gửi message yêu cầu sync gói.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SYNC_PLAN_QUOTA, new object()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #region Events handlers
        /// Khi ngôn ngữ đổi.
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // Failures are logged and the previous suffix text stays in place.
                this.InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// Xử lí message chuyển qua lại giữa ca tài khoản
        async public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                var messageType = messageViewModelService.MessageType;
                if (messageType == GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT)
                {
                    // Messages of other types, or with a payload that is not GPAAccountInfoModel,
                    // are ignored.
                    if (messageViewModelService.Payload is GPAAccountInfoModel accountInfoModel)
                    {
                        if (this.AuthSharedDataModel is not null)
                        {
                            // The account is replaced on the shared model instance passed in, so
                            // anything else bound to that instance sees the new account.
                            this.AuthSharedDataModel.CurrentAccount = accountInfoModel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure, any open loading indicator is closed before the system-tray error
                // hint is shown, so the hint does not appear over a loading overlay.
                await GPAHelper.CloseLoadingAsync();
                GPAHelper.ShowHintErrorBaseSystemtray(5000);
            }
        }
        #endregion

        #region Handle Data
        /// Hàm khởi tạo Text ban đầu.
        private void InitializeText()
        {
            try
            {
                /// Text suffix phí ký số
                this.SuffixSigningFeeText = GPALanguagesHelper.Instance.Text["VND"] + "/" + GPALanguagesHelper.Instance.Text["PerSigningLowerCase"];
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
