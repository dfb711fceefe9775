/*
 * Drives a dialog that lists personal and enterprise accounts, lets the user make one of them
 * current, and lets the user start creating a company. The constructor preselects the first
 * logged-in account from the dialog's shared data. Switching clears the logged-in flag on the
 * control's shared account lists, caches the account that was logged in, sets the new current
 * account and broadcasts the switch. CloseAction is set from outside and closes this dialog. When
 * the parent is a GPAChooseAccountTypeViewModel, it is closed after every switch attempt and after
 * a confirmed company creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.Views.Dialogs;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.General.ChooseAccountType
{
    public partial class GPAListViewAccountTypeViewModel : GPABaseViewModel
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAListViewAccountTypeViewModel)));

        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Resolved from the service provider with the key "PaymentPlan". If App.ServiceProvider is
        /// null this stays null, and the null-conditional calls below then skip the cache writes.
        /// </summary>
        public GPAISelectionCacheService CacheService = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("PaymentPlan");

        [ObservableProperty]
        private GPAAuthSharedDataModel _sharedControlAuthhDataModel;

        [ObservableProperty]
        private GPADialogAuthharedDataModel _dialogAuthSharedDataModel;

        [ObservableProperty]
        private object _parentViewModel;

        public Action CloseAction { get; set; }

        #region CONSTRUCTOR

        public GPAListViewAccountTypeViewModel(

            GPANavigationService navigationService,
            GPADialogAuthharedDataModel sharedDataModel,
            GPAAuthSharedDataModel sharedControlAuthhDataModel,
            object parentViewModel)
        {
            _navigationService = navigationService;

            DialogAuthSharedDataModel = sharedDataModel;
            SharedControlAuthhDataModel = sharedControlAuthhDataModel;
            ParentViewModel = parentViewModel;

            // Personal accounts take priority, and enterprise accounts are searched only when no
            // personal account is logged in. A null IsLogged counts as not logged in, and if
            // neither list has a match the selection is left unchanged.
            var account = DialogAuthSharedDataModel?.PersonalAccounts?.FirstOrDefault(p => p.IsLogged.GetValueOrDefault());
            if (account is null)
            {
                account = DialogAuthSharedDataModel?.EnterpriseAccounts?.FirstOrDefault(p => p.IsLogged.GetValueOrDefault());
            }
            if (account is not null)
            {
                if (DialogAuthSharedDataModel is null)
                {
                    return;
                }
                DialogAuthSharedDataModel.SelectedAccount = account;
            }
        }
        #endregion

        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task SwitchAccountConfirm(object selectedItem = null)
        {
            try
            {
                if(SharedControlAuthhDataModel is null || DialogAuthSharedDataModel is null)
                {
                    return;
                }

                // These loops read the control's shared lists, while the constructor read the
                // dialog's lists. Every account ends with IsLogged false, and none is set back to
                // true here. If several accounts were logged in, each one overwrites "MainLogin",
                // so the last one visited wins, and the enterprise list is visited after the
                // personal one.
                foreach (var acc in SharedControlAuthhDataModel.PersonalAccounts)
                {
                    if (acc.IsLogged.GetValueOrDefault())
                    {
                        CacheService?.Set<GPAAccountInfoModel>("MainLogin", acc);
                    }
                    acc.IsLogged = false;
                }
                foreach (var acc in SharedControlAuthhDataModel.EnterpriseAccounts)
                {
                    if (acc.IsLogged.GetValueOrDefault())
                    {
                        CacheService?.Set<GPAAccountInfoModel>("MainLogin", acc);
                    }
                    acc.IsLogged = false;
                }

                // A null argument keeps the constructor's preselection. An argument that is not a
                // GPAAccountInfoModel becomes null through the as cast, which then leads to the
                // exception below.
                if (selectedItem is not null)
                    DialogAuthSharedDataModel.SelectedAccount = selectedItem as GPAAccountInfoModel;

                if (DialogAuthSharedDataModel.SelectedAccount is not null)
                {
                    SharedControlAuthhDataModel.CurrentAccount = DialogAuthSharedDataModel.SelectedAccount;

                    // The message is sent on both the weak and the strong messenger, so recipients
                    // registered on either one receive it.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT, DialogAuthSharedDataModel.SelectedAccount));
                    StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT, DialogAuthSharedDataModel.SelectedAccount));
                }
                else
                {
                    // This exception is caught below, where it is logged and a 5000 ms error
                    // balloon is shown. By then the logged-in flags are already cleared, and
                    // CloseAction is not called.
                    throw new Exception("SELECTED ROLE IS NULL");
                }

                await GPAHelper.ShowLoadingAsync(0);

                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSwapRoleFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            }
            finally
            {
                // This runs on success, on failure and on the early return above, so the parent
                // chooser closes in all three cases.
                if (ParentViewModel is GPAChooseAccountTypeViewModel chooseAccountTypeVM)
                {
                    chooseAccountTypeVM.CloseAction?.Invoke();
                }
            }
        }

        [RelayCommand]
        public void CreateCompany()
        {
            try
            {
                if (_navigationService is null || DialogAuthSharedDataModel is null)
                    return;

                // This dialog is closed before the modal create-company dialog opens.
                CloseAction?.Invoke();

                var viewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.CREATE_COMPANY);
                var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = viewModel,
                    Owner = Application.Current.MainWindow
                };

                // The result stays NONE unless the create-company view model reports one through
                // OnCloseResult. In that case it falls to the default branch.
                GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;

                var createCompanyViewModel = new GPACreateCompanyViewModel(_navigationService, GPAMVVMEnum.MessageType.CREATE_COMPANY)
                {
                    CloseAction = () => generalDialog.Close(),
                    OnCloseResult = r =>
                    {
                        dialogResultType = r;
                    }
                };

                if (createCompanyViewModel is null)
                {
                    return;
                }

                viewModel.NavigateToDialog(createCompanyViewModel);

                // This call blocks until generalDialog closes, so the switch below reads the final
                // reported result.
                generalDialog.ShowDialog();

                switch (dialogResultType)
                {
                    case GPAGUIEnum.DialogResultType.CONFIRM:

                        Logger.Debug("GO TO CREATE COMPANY...");
                        // Only a confirmed creation closes the parent chooser, and a cancel leaves
                        // it open.
                        if (ParentViewModel is GPAChooseAccountTypeViewModel chooseAccountTypeVM)
                        {
                            chooseAccountTypeVM.CloseAction?.Invoke();
                        }
                        break;

                    case GPAGUIEnum.DialogResultType.CANCEL:
                        Logger.Debug("CANCELLED CREATE COMPANY...");
                        break;

                    default: break;
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged. Unlike a failed switch, no tray message is shown.
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // This closes the dialog and then the loading overlay, and it does not touch any
            // account state.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }
    }
}
