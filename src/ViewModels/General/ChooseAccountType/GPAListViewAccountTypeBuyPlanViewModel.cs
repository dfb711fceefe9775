/*
 * Lists the accounts a user can pick from when a new plan is needed, and acts on the pick. The
 * constructor hides the personal or enterprise section when that account list in the dialog model
 * is null or empty, and picks the create-company caption from the result. ViewPlans sends a
 * buy-plan message through WeakReferenceMessenger: a personal account sends the account itself,
 * and an enterprise account sends a new plan-billing model. Login switches the profile through the
 * workflow API and reruns the main login. CreateCompany opens a modal create-company dialog. Each
 * of these closes the parent choose-account-type dialog when ParentViewModel is a
 * GPAChooseAccountTypeViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using Wpf.Ui.Controls;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;
using static ValleVia.Enums.GPAPlanBillingV2Enum;

namespace ValleVia.ViewModels.General.ChooseAccountType
{
    public partial class GPAListViewAccountTypeBuyPlanViewModel : GPABaseViewModel
    {
        #region ===== Logger =====
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAListViewAccountTypeBuyPlanViewModel)));
        #endregion

        #region ===== SERVICE =====
        private readonly GPANavigationService _navigationService;
        #endregion

        #region ===== OBSERVABLE PROPERTIES =====
        [ObservableProperty]
        private GPAAuthSharedDataModel? _sharedControlAuthhDataModel;

        [ObservableProperty]
        private GPADialogAuthharedDataModel? _dialogAuthSharedDataModel;

        /// <summary>
        /// Held as object; the commands act on it only when it is a GPAChooseAccountTypeViewModel,
        /// and then only to close it.
        /// </summary>
        [ObservableProperty]
        private object _parentViewModel;

        [ObservableProperty]
        private bool? _isShowPersonal = true;

        [ObservableProperty]
        private bool? _isShowEnterprise = true;

        [ObservableProperty]
        private string? _createCompanyText;
        #endregion

        #region ===== ACTIONS =====
        public Action? CloseAction { get; set; }
        #endregion

        #region ===== CONSTRUCTOR =====
        public GPAListViewAccountTypeBuyPlanViewModel(GPANavigationService navigationService, GPADialogAuthharedDataModel sharedDataModel, GPAAuthSharedDataModel sharedControlAuthhDataModel, object parentViewModel)
        {
            _navigationService = navigationService;

            DialogAuthSharedDataModel = sharedDataModel;
            SharedControlAuthhDataModel = sharedControlAuthhDataModel;

            ParentViewModel = parentViewModel;

            // A null list and an empty list both hide the section. With a null dialog model this
            // test is true, as is the enterprise test below, so both sections are hidden.
            if(DialogAuthSharedDataModel?.PersonalAccounts is null || DialogAuthSharedDataModel?.PersonalAccounts.Count == 0)
            {
                IsShowPersonal = false;
            }

            if(DialogAuthSharedDataModel?.EnterpriseAccounts is null || DialogAuthSharedDataModel?.EnterpriseAccounts.Count == 0)
            {
                IsShowEnterprise = false;
            }

            // Must follow the visibility checks, because the caption depends on IsShowEnterprise.
            InitializeText();

            // === SUBSCRIBE LANGUAGE EXCUTE ===
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region ===== COMMANDS =====
        /// <summary>
        /// Does nothing unless both the dialog model and a selected item are present. A selected
        /// item that is not a GPAAccountInfoModel sends no message but still closes the parent
        /// dialog.
        /// </summary>
        [RelayCommand]
        private async Task ViewPlans( object? selectedItem = null)
        {
            try
            {

                if (DialogAuthSharedDataModel is not null && selectedItem is not null)
                {
                    Logger.Debug($"[BUY NEW PLAN]");

                    if (selectedItem is GPAAccountInfoModel selectedAccountInfo)
                    {
                        if (selectedAccountInfo.IsPersonalRole)
                        {
                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.BUY_NEW_PLAN_PERSONAL, selectedAccountInfo));
                        }
                        else
                        {

                            // The enterprise message carries a fresh plan-billing model in NEW
                            // mode. Its auth model holds only the chosen account as
                            // CurrentAccount, and it also copies the account's industry.
                            GPAPlanBillingSharedDataV2Model sharedDataModel = new GPAPlanBillingSharedDataV2Model()
                            {
                                PlanActionShowType = PlanActionShowType.NEW,
                                AuthSharedDataModel = new GPAAuthSharedDataModel() { CurrentAccount = selectedAccountInfo },
                                EnterpriseIndustry = selectedAccountInfo.EnterpriseIndustry
                            };

                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.BUY_NEW_PLAN_ENTERPRISE, sharedDataModel));
                        }
                    }

                    if (ParentViewModel is GPAChooseAccountTypeViewModel chooseAccountTypeVM)
                    {
                        // Closes through the parent's Cancel, which also closes the loading
                        // indicator.
                        chooseAccountTypeVM.CancelCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure the loading indicator is closed but the parent dialog stays open.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        [RelayCommand]
        private async Task Login(object? selectedItem = null)
        {
            try
            {
                // Same preconditions as ViewPlans: both the dialog model and a selected item must
                // be present.
                if (DialogAuthSharedDataModel is not null && selectedItem is not null)
                {
                   if(selectedItem is GPAAccountInfoModel selectedAccountInfo)
                    {
                        // The profile switch and login run only while the main window's current
                        // view model is the login view model. Otherwise a pick just closes the
                        // dialog.
                        if(GPAMainViewModel.SharedCurrentViewModel is GPAMainLoginViewModel mainLoginVM)
                        {
                            // A null AccountId is sent as ProfileId -1. The switch is awaited, so
                            // LoginCommand runs only after it returns without throwing.
                            await ValleVia.API.GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new GPAWorkflowAccountSwitchDataReq() { ProfileId = selectedAccountInfo.AccountId ?? -1 });

                            // Passes this list view model as the login command's parameter.
                            mainLoginVM.LoginCommand.Execute(this);
                        }

                    }

                    if (ParentViewModel is GPAChooseAccountTypeViewModel chooseAccountTypeVM)
                    {
                        chooseAccountTypeVM.CancelCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // An exception from the switch or login skips closing the dialog and shows a
                // system-tray error hint instead.
                GPAHelper.ShowHintErrorBaseSystemtray();
            }
        }

        [RelayCommand]
        private void CreateCompany(object? selectedItem = null)
        {
            try
            {
                // Runs only when the navigation service and both shared models are set.
                if (_navigationService is not null && DialogAuthSharedDataModel is not null && SharedControlAuthhDataModel is not null)
                {
                    Logger.Debug("GO TO CREATE COMPANY...BUY NEW PLAN");

                    if (ParentViewModel is GPAChooseAccountTypeViewModel chooseAccountTypeVM)
                    {
                        // Closes the choose-account-type dialog through its CloseAction before the
                        // modal opens. This path skips CancelCommand, so the loading indicator is
                        // not closed here.
                        chooseAccountTypeVM.CloseAction?.Invoke();
                    }

                    // Hosts the create-company page in a general dialog owned by the main window
                    // and driven by a dialog view model in CREATE_COMPANY mode.
                    GPAMainDigalogViewModel mainDigalogVM = new GPAMainDigalogViewModel(_navigationService, DialogAction.CREATE_COMPANY);
                    GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDigalogVM,
                        Owner = Application.Current.MainWindow,
                    };

                    // Handed to the create-company view model so it can close the hosting window
                    // itself.
                    Action closeDialogAction = () =>
                    {
                        generalDialog.Close();
                    };

                    // Gives the create-company view model the PAYMENT_CREATE_COMPANY message type
                    // and this list view model.
                    GPACreateCompanyViewModel createCompanyVM = new GPACreateCompanyViewModel(_navigationService, MessageType.PAYMENT_CREATE_COMPANY, this)
                    {
                        CloseAction = closeDialogAction,
                    };

                    mainDigalogVM.NavigateToDialog(createCompanyVM);
                    // ShowDialog is modal and returns only after the create-company window closes.
                    generalDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs CloseAction only if one was assigned. The commands above close the parent dialog
        /// instead of calling this.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }
        #endregion

        #region ===== AUXILIARY METHODS =====
        private void InitializeText()
        {
            try
            {
                // Only an explicit true chooses the caption for users who already have enterprise
                // accounts; false or null chooses the other caption.
                if (IsShowEnterprise == true)
                {
                    CreateCompanyText = GPALanguagesHelper.Instance.Text["TitleCreateCompanyAndViewPlan"];
                }
                else
                {
                    CreateCompanyText = GPALanguagesHelper.Instance.Text["TitleCreateCompanyToViewPlan"];
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Reloads the caption in the new language each time the singleton language service raises
        /// LanguageChanged.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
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
        #endregion
    }
}
