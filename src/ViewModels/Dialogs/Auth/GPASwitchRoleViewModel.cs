/*
 * Drives an account-switch dialog that either switches the signed-in account through the workflow
 * API or, in buy-new-plan mode, hands the selected account on by message. It also opens the
 * create-company dialog. The mode comes from SwitchRoleType on the injected dialog shared model,
 * and both commands branch on it. The current account and the personal and enterprise account
 * lists live in the other injected model, which other parts of the program share. The host must
 * set CloseAction; if it is null, the commands never close the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Dialogs.Auth
{
    public partial class GPASwitchRoleViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so CreateCompany returns at its guard.
        /// </summary>
        private readonly GPANavigationService _navigationService;
        public Action? CloseAction { get; set; }
        [ObservableProperty]
        private GPAAuthSharedDataModel _sharedControlAuthhDataModel;
        [ObservableProperty]
        private GPADialogAuthharedDataModel _dialogAuthSharedDataModel;
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASwitchRoleViewModel)));

        [ObservableProperty]
        private bool? _isSwitchByNewPlan = false;

        /// <summary>
        /// Leaves the navigation service and both shared models null, so SwitchAccountConfirm and
        /// CreateCompany return without doing anything and only Cancel still works.
        /// </summary>
        public GPASwitchRoleViewModel()
        {
        }

        public GPASwitchRoleViewModel(GPANavigationService navigationService,
                                      GPADialogAuthharedDataModel sharedDataModel,
                                      GPAAuthSharedDataModel sharedControlAuthhDataModel)
        {
            _navigationService = navigationService;
            DialogAuthSharedDataModel = sharedDataModel;
            SharedControlAuthhDataModel = sharedControlAuthhDataModel;
            // If the dialog model is null, the lifted comparison yields false, so this sets false
            // rather than leaving the nullable unset.
            IsSwitchByNewPlan = DialogAuthSharedDataModel?.SwitchRoleType == GPAAuthEnum.AccountSwitchRoleType.BY_NEW_PLAN;
        }

        #region Commands bindings
        [RelayCommand]
        private async Task SwitchAccountConfirm(object? selectedItem = null)
        {
            try
            {
                // Both shared models are needed: one holds the account lists, the other holds the
                // mode and the selection.
                if (SharedControlAuthhDataModel is null
                    || DialogAuthSharedDataModel is null) return;

                // Clear all flags
                foreach (GPAAccountInfoModel acc in SharedControlAuthhDataModel.PersonalAccounts)
                {
                    // The flags are cleared in every mode, before any API result is known, and
                    // this method never sets any flag back to true.
                    acc.IsLogged = false;
                }

                foreach (GPAAccountInfoModel acc in SharedControlAuthhDataModel.EnterpriseAccounts)
                {
                    acc.IsLogged = false;
                }

                switch (DialogAuthSharedDataModel.SwitchRoleType)
                {
                    case GPAAuthEnum.AccountSwitchRoleType.BY_NEW_PLAN:
                        {
                            Logger.Debug("[BY NEW PLAN]");
                            // No API call is made in this mode, and the sent account may be null.
                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_PERSONAL, DialogAuthSharedDataModel.SelectedAccount));
                            break;
                        }
                    case GPAAuthEnum.AccountSwitchRoleType.SWITCH_ACCOUNT:
                        {
                            // The `as` cast turns a non-null item of another type into null, so
                            // the API call below is then skipped.
                            if (selectedItem is not null) DialogAuthSharedDataModel.SelectedAccount = selectedItem as GPAAccountInfoModel;

                            // A selected account with a null AccountId is sent as ProfileId -1.
                            if (DialogAuthSharedDataModel.SelectedAccount is not null)
                            {
                                // Call API switching account
                                var switchedAccountResp = await API.GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new API.Request.Normal.Workflow.GPAWorkflowAccountSwitchDataReq()
                                {
                                    ProfileId = DialogAuthSharedDataModel.SelectedAccount.AccountId ?? -1,
                                });
                                if (!switchedAccountResp.IsSuccess)
                                {
                                    // An expired refresh token gets no tray hint. Any other
                                    // failure shows a 5000 ms error balloon.
                                    if (!switchedAccountResp.IsExpiredRefreshToken)
                                    {
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error, (5 * 1000));
                                    }
                                    // Returning here skips CloseAction, so the dialog stays open
                                    // after a failed switch.
                                    return;
                                }

                                // Construct and Load new user profile --> UI
                                SharedControlAuthhDataModel.CurrentAccount = DialogAuthSharedDataModel.SelectedAccount;
                                // The same message goes out on both the weak and the strong
                                // messenger, so recipients registered on either one receive it.
                                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT, DialogAuthSharedDataModel.SelectedAccount));
                                StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT, DialogAuthSharedDataModel.SelectedAccount));
                            }
                            // This also runs when no account was selected, because it sits outside
                            // the null check.
                            await GPAHelper.ShowLoadingAsync();
                        }
                        break;


                }

                // This is reached after either mode and after any other SwitchRoleType value,
                // which matches no case.
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                // An exception is only logged and the dialog stays open.
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public void CreateCompany()
        {
            try
            {
                if (_navigationService is null || DialogAuthSharedDataModel is null) return;
                // This dialog closes before the child is built, so it is already gone even if no
                // child dialog appears later.
                CloseAction?.Invoke();

                GPAMainDigalogViewModel mainDialogVM = new(_navigationService, GPAGUIEnum.DialogAction.CREATE_COMPANY);
                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = System.Windows.Application.Current.MainWindow,
                };

                GPACreateCompanyViewModel? childDialog = null;

                switch (DialogAuthSharedDataModel.SwitchRoleType)
                {
                    case GPAAuthEnum.AccountSwitchRoleType.BY_NEW_PLAN:
                        {
                            // The buy-new-plan mode gives the child the payment variant of the
                            // create-company message type. The child's CloseAction closes the
                            // hosting window.
                            childDialog = new(_navigationService, GPAMVVMEnum.MessageType.PAYMENT_CREATE_COMPANY)
                            {
                                CloseAction = new Action(() => generalDialog.Close())
                            };
                            break;
                        }


                    case GPAAuthEnum.AccountSwitchRoleType.SWITCH_ACCOUNT:
                        {
                            childDialog = new(_navigationService, GPAMVVMEnum.MessageType.CREATE_COMPANY)
                            {
                                CloseAction = new Action(() => generalDialog.Close())
                            };
                            break;
                        }
                }

                // A SwitchRoleType other than the two handled values leaves no child, so nothing
                // is shown.
                if (childDialog is null)
                {
                    return;
                }

                mainDialogVM.NavigateToDialog(childDialog);
                // ShowDialog is modal and blocks until the window closes, so the debug line below
                // is logged only after the create-company dialog ends.
                generalDialog.ShowDialog();

                Logger.Debug($"GO TO CREATE COMPANY...({DialogAuthSharedDataModel.SwitchRoleType})");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // The dialog closes first, and then the loading indicator is hidden.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }
        #endregion
    }
}
