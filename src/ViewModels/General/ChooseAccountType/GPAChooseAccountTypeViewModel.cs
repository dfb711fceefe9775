/*
 * Backs the dialog where the user chooses an account type. The constructor keeps the navigation
 * service and the two shared auth models. It reads SwitchRoleType from the dialog model to decide
 * whether this is the buy-new-plan flow, then builds the matching list view model into
 * CurrentListAccountType. It passes itself to that child, so the child can close the dialog
 * through CancelCommand or CloseAction after the user picks. SubTitle comes from localized text
 * for the switch reason and is rebuilt whenever the language service raises LanguageChanged.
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

namespace ValleVia.ViewModels.General.ChooseAccountType
{
    public partial class GPAChooseAccountTypeViewModel: GPABaseDialogViewModel
    {
        #region ===== Logger =====
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAChooseAccountTypeViewModel)));
        #endregion

        #region ===== SERVICE =====
        private readonly GPANavigationService _navigationService;
        #endregion

        #region ===== OBSERVABLE PROPERTIES =====
        [ObservableProperty]
        private GPAAuthSharedDataModel? _sharedControlAuthhDataModel;

        [ObservableProperty]
        private GPADialogAuthharedDataModel? _dialogAuthSharedDataModel;

        [ObservableProperty]
        private bool? _isSwitchByNewPlan = false;

        [ObservableProperty]
        private GPABaseViewModel _currentListAccountType;

        [ObservableProperty]
        private string? _subTitle;
        #endregion

        #region ===== ACTIONS =====
        public Action? CloseAction { get; set; }
        #endregion

        #region ===== CONSTRUCTOR =====
        public GPAChooseAccountTypeViewModel(GPANavigationService navigationService, GPADialogAuthharedDataModel sharedDataModel, GPAAuthSharedDataModel sharedControlAuthhDataModel)
        {
            _navigationService = navigationService;

            DialogAuthSharedDataModel = sharedDataModel;
            SharedControlAuthhDataModel = sharedControlAuthhDataModel;

            // True for both BY_NEW_PLAN and SWITCH_ACCOUNT_CAUSE_KICKED, so a kicked-out account
            // gets the same buy-plan list. Any other value, or a null dialog model, gives false.
            IsSwitchByNewPlan = DialogAuthSharedDataModel?.SwitchRoleType == AccountSwitchRoleType.BY_NEW_PLAN || DialogAuthSharedDataModel?.SwitchRoleType == AccountSwitchRoleType.SWITCH_ACCOUNT_CAUSE_KICKED;

            // Must run after IsSwitchByNewPlan is set, because that flag decides which child view
            // model is built.
            InitializeCurrentListAccType();

            InitializeText();

            // === SUBSCRIBE LANGUAGE EXCUTE ===
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion

        #region ===== COMMANDS =====
        /// <summary>
        /// Runs the CloseAction set by the code that opened the dialog, then closes the loading
        /// indicator. The child list view models execute this command to close the dialog after
        /// acting on a selection.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }
        #endregion

        #region ===== AUXILIARY METHODS =====
        private void InitializeCurrentListAccType()
        {
            try
            {
                // If any dependency is null, CurrentListAccountType stays unset and no account
                // list is built.
                if(_navigationService is null || SharedControlAuthhDataModel is null || DialogAuthSharedDataModel is null)
                {
                    return;
                }

                // IsSwitchByNewPlan is a nullable bool, so only an explicit true picks the
                // buy-plan list; false or null gives the regular list.
                if (IsSwitchByNewPlan == true)
                {
                    CurrentListAccountType = new GPAListViewAccountTypeBuyPlanViewModel(_navigationService, DialogAuthSharedDataModel, SharedControlAuthhDataModel, this);
                }
                else
                {
                    CurrentListAccountType = new GPAListViewAccountTypeViewModel(_navigationService, DialogAuthSharedDataModel, SharedControlAuthhDataModel, this);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void InitializeText()
        {
            try
            {
                // Switch types other than the two below leave SubTitle as it was, which is null
                // unless an earlier call set it.
                switch (DialogAuthSharedDataModel?.SwitchRoleType)
                {
                    case AccountSwitchRoleType.BY_NEW_PLAN:
                        SubTitle = GPALanguagesHelper.Instance.Text["NoPlanTitle"];
                        break;
                    case AccountSwitchRoleType.SWITCH_ACCOUNT_CAUSE_KICKED:
                        SubTitle = GPALanguagesHelper.Instance.Text["ProfileNotAvailable"];
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on the singleton language service's event, so the subtitle is reloaded in the newly
        /// chosen language.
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
