/*
 * Finishes a sign-in by reloading account state and then moving the user on. The argument tells it
 * what triggered the run: a buy-plan view model, an employee add/remove message, an invitation key
 * string, a gov request, or null. Inside the shared-model null check, it loads pending
 * invitations, account data, statistics and certificates in that order, each needing the previous
 * to succeed. It then opens the main certificate view. Afterwards it clears the back stack, sends
 * any waiting gov message and pushes enterprise notifications, while a finally block re-enables
 * the window and checks for updates.
 */
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.General.ChooseAccountType;
using ValleVia.Views.Dialogs;
using System;
using System.Windows;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAMVVMEnum;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs;
using System.Threading.Tasks;
using ValleVia.Services;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.WebSocket.Payload.Request.Gov;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        private async Task HandleLoginSuccessAsync(object obj)
        {
            // The outer try has no catch, so its finally runs after every early return and after
            // the inner catch.
            try
            {
                try
                {
                    // Stays empty unless the argument is a string, and an empty key is one of the
                    // conditions for the ACCOUNT_NO_PERMISSION branch at the end.
                    string invitationKey = string.Empty;
                    bool isRefresh = false;
                    // A buy-plan view model as the argument makes every load a refresh and is
                    // reused below to send its own gov request.
                    GPAListViewAccountTypeBuyPlanViewModel buyPlanViewModel = obj as GPAListViewAccountTypeBuyPlanViewModel;
                    if (buyPlanViewModel != null)
                    {
                        isRefresh = true;
                    }

                    bool isEmployeeChanged = false;
                    // Only these two message values mark an employee change; any other MessageType
                    // leaves both flags false.
                    if (obj is MessageType messageType)
                    {
                        switch (messageType)
                        {
                            case MessageType.NOTIFY_REMOVE_EMPLOYEE:
                            case MessageType.NOTIFY_ADD_EMPLOYEE:
                                isEmployeeChanged = true;
                                isRefresh = true;
                                break;
                        }
                    }

                    // If any of these is null, all loading and navigation is skipped, but the
                    // back-stack clearing and gov messages below still run.
                    if (SharedDataModel != null && _navigationService != null && SharedAuthDataModel != null)
                    {
                        // Both lists are emptied so the reload starts from nothing; the same list
                        // objects are handed to the account chooser dialog below.
                        if (SharedAuthDataModel.PersonalAccounts.Count > 0) { SharedAuthDataModel.PersonalAccounts.Clear(); }
                        if (SharedAuthDataModel.EnterpriseAccounts.Count > 0) { SharedAuthDataModel.EnterpriseAccounts.Clear(); }

                        GPAVCSPHelper.Instance.PrepareConfig(_keycloakTokenObj, SharedKeycloakUserInfo, false);

                        string invitationValue = obj as string;
                        if (invitationValue != null)
                        {
                            invitationKey = invitationValue;
                        }

                        // Pending invitations turn this run into a refresh and put the loading
                        // overlay back up.
                        bool hasInvitations = await GetPendingInvitationList(invitationKey, false);
                        if (hasInvitations)
                        {
                            await GPAHelper.ShowLoadingAsync(0);
                            isRefresh = true;
                        }

                        bool isProfileLoaded = await GetAccountDataCombine(isEmployeeChanged, isRefresh);
                        if (!isProfileLoaded)
                        {
                            // A null CacheAccount counts as false here, so the account chooser
                            // appears only when the cached account has no available plan and the
                            // run was not started by an employee change.
                            if ((SharedAuthDataModel.CacheAccount?.PlanNotAvailable).GetValueOrDefault() && !isEmployeeChanged)
                            {
                                GPAMainDigalogViewModel mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
                                GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                                {
                                    DataContext = mainDialogViewModel,
                                    Owner = Application.Current.MainWindow
                                };
                                generalDialog.TitleBar.ShowClose = true;
                                // SwitchRoleType is SWITCH_ACCOUNT_CAUSE_KICKED when the cached
                                // account was removed from its enterprise, and BY_NEW_PLAN
                                // otherwise, including when CacheAccount is null.
                                GPADialogAuthharedDataModel dialogAuthSharedDataModel = new GPADialogAuthharedDataModel
                                {
                                    PersonalAccounts = SharedAuthDataModel.PersonalAccounts,
                                    EnterpriseAccounts = SharedAuthDataModel.EnterpriseAccounts,
                                    SwitchRoleType = ((SharedAuthDataModel.CacheAccount?.UserEntepriseKicked).GetValueOrDefault() ? AccountSwitchRoleType.SWITCH_ACCOUNT_CAUSE_KICKED : AccountSwitchRoleType.BY_NEW_PLAN)
                                };
                                GPAChooseAccountTypeViewModel chooseAccountTypeViewModel = new GPAChooseAccountTypeViewModel(_navigationService, dialogAuthSharedDataModel, SharedAuthDataModel)
                                {
                                    CloseAction = () => generalDialog.Close()
                                };
                                mainDialogViewModel.NavigateToDialog(chooseAccountTypeViewModel);
                                // ShowDialog is modal, so the loading overlay is only closed after
                                // the chooser's CloseAction or the close button ends the dialog.
                                generalDialog.ShowDialog();
                                await GPAHelper.CloseLoadingAsync();
                            }
                            else
                            {
                                await GPAHelper.CloseLoadingAsync();
                                this.Logger.Error("CAN'T GET ACC PROFILE");
                            }

                            // Returning here skips the back-stack clearing, gov messages and
                            // notification push; only the finally block still runs.
                            return;
                        }

                        // On failure the current account is cleared in both shared models and the
                        // certificate model is dropped, so no half-loaded account is left behind.
                        bool isStatisticsLoaded = await LoadAccountMoney(isRefresh);
                        if (!isStatisticsLoaded)
                        {
                            if (SharedAuthDataModel != null)
                            {
                                SharedAuthDataModel.CurrentAccount = null;
                            }
                            SharedDataModel.CurrentAccount = null;
                            CertSharedDataModel = null;
                            this.Logger.Error("CAN'T ACC STATISTICS");
                            await GPAHelper.CloseLoadingAsync();
                            return;
                        }

                        // Same clearing as after the statistics failure.
                        bool isCertificatesLoaded = await LoadCertificates(isRefresh);
                        if (!isCertificatesLoaded)
                        {
                            this.Logger.Error("CAN'T GET CERTIFICATES");
                            if (SharedAuthDataModel != null)
                            {
                                SharedAuthDataModel.CurrentAccount = null;
                            }
                            SharedDataModel.CurrentAccount = null;
                            CertSharedDataModel = null;
                            await GPAHelper.CloseLoadingAsync();
                            return;
                        }

                        // Yields to the current context once before the overlay is closed and
                        // navigation starts.
                        await Task.Yield();
                        await GPAHelper.CloseLoadingAsync();
                        if (CertSharedDataModel != null)
                        {
                            // Falls back to false when there is no current account.
                            CertSharedDataModel.IsShowConsumeHistory = (SharedAuthDataModel?.CurrentAccount?.IsHistoryBillings).GetValueOrDefault();
                        }
                        // This view model is passed along with the shared models.
                        _navigationService.NavigateTo(new GPAMainCertViewModel(_navigationService, CertSharedDataModel, SharedDataModel, this));
                    }

                    if (_navigationService != null)
                    {
                        // After a sign-in, no earlier view stays on the back stack and the back
                        // button is hidden.
                        AppModelBase.IsBackButtonVisible = false;
                        GPABaseViewModel.BackStack.Clear();
                    }

                    // A direct gov request and a buy-plan view model each send GOV_SIGN while the
                    // request still waits for sign-in, and then reset NeedToSignGov.
                    if (obj != null)
                    {
                        // The argument can match at most one of the two casts, so at most one
                        // GOV_SIGN message is sent.
                        GPAWebSocketGovBaseReq govBaseReq = obj as GPAWebSocketGovBaseReq;
                        if (govBaseReq != null && AppModelBase.NeedToSignGov)
                        {
                            this.Logger.Debug("GOV SOCKET SENT SIGN PDF [WIN HELLO]");
                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.GOV_SIGN, govBaseReq));
                            AppModelBase.NeedToSignGov = false;
                        }

                        if (buyPlanViewModel != null)
                        {
                            this.Logger.Debug("GOV SOCKET SENT SIGN PDF [LOGIN]");
                            // Uses the buy-plan view model's own stored request and flag, and does
                            // not check NeedToSignGov first.
                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.GOV_SIGN, buyPlanViewModel.AppModelBase.WebSocketGovBaseReq));
                            buyPlanViewModel.AppModelBase.NeedToSignGov = false;
                        }
                    }
                    else if (!isRefresh && !isEmployeeChanged && string.IsNullOrEmpty(invitationKey))
                    {
                        this.Logger.Debug("GOV SOCKET SENT SIGN PDF [LOGIN]");
                        // With a null argument, the three flags can only differ from their
                        // defaults if pending invitations were found, so this is sent on a plain
                        // sign-in without invitations.
                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.ACCOUNT_NO_PERMISSION, AppModelBase.WebSocketGovBaseReq));
                        AppModelBase.NeedToSignGov = false;
                    }

                    // Reached on the full success path and when a shared model is null, but not
                    // after any early return.
                    await GPAHelper.CheckAndPushEnterpriseToNotifications();
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above is logged, the overlay is closed and a tray
                    // hint is shown, so the exception does not reach the caller.
                    this.Logger.Error(ex);
                    await GPAHelper.CloseLoadingAsync();
                    GPAHelper.ShowHintErrorBaseSystemtray(5000);
                }
            }
            finally
            {
                // Runs on every path, including early returns and caught exceptions.
                GPAHelper.EnableWindow();
                // An exception from this call would leave the method, because the outer try has no
                // catch.
                await GPAUpdateAppHelper.Instance.CheckForUpdateAsyncWithoutDialog();
            }
        }
    }
}
