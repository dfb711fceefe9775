/*
 * Reacts to messenger messages for the login view model, choosing its work by MessageType and,
 * within a type, by the payload's runtime type. An account switch asks the server to change
 * profile, then loads the profile data and the account statistics. If a step fails, the profile
 * cached under "MainLogin" is put back locally; after the statistics step it is also switched back
 * on the server, and then login runs again or the user is logged out. Session messages either
 * store tokens in _keycloakTokenObj or close dialogs and run a logout without the form, while
 * identity-provider results refresh the static SharedKeycloakUserInfo and then run login or
 * rebuild and broadcast the current personal account. Dashboard and quota messages rerun login or
 * reload the account balance, and the state shared across cases is
 * SharedAuthDataModel.CurrentAccount, SharedKeycloakUserInfo and _keycloakTokenObj.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Connection.Normal;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Keycloak;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.Configurations;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Logout;
using ValleVia.ViewModels.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ValleVia.API;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Handles one message: pRecipient is not read, and a MessageType with no case below falls
        /// through the switch with no effect. Each case awaits its calls one after another, so for
        /// an account switch the server call, the data load and any rollback finish in that order
        /// before this task completes.
        /// </summary>
        private async Task OnRegisterMessage(object? pRecipient, GPAMessageViewModelService pMessageViewModelService)
        {
            switch (pMessageViewModelService.MessageType)
            {
                // A role chosen in the account list is switched on the server here.
                case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                // UPDATE_ACCOUNT_HEADER shares this body with SWITCHED_ACCOUNT, so either one runs
                // the full server switch when its payload is an account model.
                case GPAMVVMEnum.MessageType.UPDATE_ACCOUNT_HEADER:
                    // An exception anywhere in the switch sequence is logged and the loading
                    // indicator closed here, so it does not escape this handler.
                    try
                    {
                        {
                            // A payload of any other type skips the whole switch and goes straight
                            // to closing the loading indicator.
                            if (pMessageViewModelService.Payload is GPAAccountInfoModel pGPAAccountInfoModelUpdate)
                            {
                                // The account cached as "MainLogin" is the profile that was active
                                // before the switch, and both failure paths below restore it. If
                                // the cache service is null this is null, and the server rollback
                                // then sends ProfileId -1.
                                var pCurrentProfileAccount = CacheServicePaymentVM?.Get<GPAAccountInfoModel>("MainLogin");
                                // The chosen account's id goes to the server; an account without
                                // an id is sent as -1.
                                var pResult = await GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new GPAWorkflowAccountSwitchDataReq()
                                {
                                    ProfileId = pGPAAccountInfoModelUpdate.AccountId ?? -1,

                                });
                                if (!pResult.IsSuccess)
                                {
                                    // An expired refresh token gets no tray hint here; every other
                                    // failure shows the swap-role error.
                                    if (!pResult.IsExpiredRefreshToken)
                                    {
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSwapRoleFailed"], BalloonIcon.Error);
                                    }
                                    // The previous profile becomes current again, because the
                                    // server did not accept the switch.
                                    if (SharedAuthDataModel != null)
                                    {
                                        SharedAuthDataModel.CurrentAccount = pCurrentProfileAccount!;
                                    }
                                    return;
                                }
                                // A false result means the new profile's data could not be loaded;
                                // the plan check below separates a profile without a plan from a
                                // plain failure.
                                var pIsLoaded = await this.GetAccountDataCombine(false, false);
                                if (!pIsLoaded)
                                {
                                    // The null-conditional chain counts a missing shared model or
                                    // cache account as false, so those cases fall through to the
                                    // error log and return.
                                    if (SharedAuthDataModel?.CacheAccount?.PlanNotAvailable ?? false)
                                    {
                                        //FIRST TIME ENTERPRISE PLAN
                                        var pPlanActionParams = new GPAPlanBillingSharedDataV2Model()
                                        {
                                            PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.NEW,
                                            EnterpriseIndustry = (GPAAuthEnum.EnterpriseIndustry)(SharedAuthDataModel != null ? (int)SharedAuthDataModel.CacheAccount.EnterpriseIndustry : 2),
                                            NeedShowSwitchRole = true,
                                        };

                                        // For a personal role, LOGOUT is sent with the cached
                                        // account, or with the chosen account when the cache is
                                        // null. Any other role gets BUY_NEW_PLAN_ENTERPRISE with
                                        // the parameters built above, which ask for a new plan and
                                        // keep the role switcher shown.
                                        if (pGPAAccountInfoModelUpdate.IsPersonalRole)
                                        {
                                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT, SharedAuthDataModel?.CacheAccount ?? pGPAAccountInfoModelUpdate));
                                        }
                                        else
                                        {
                                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_ENTERPRISE, pPlanActionParams));
                                        }
                                        return;
                                    }
                                    // No plan problem was flagged, so the failure is only logged
                                    // and the current account is left as it is.
                                    this.Logger.Error("CAN'T GET ACC PROFILE");
                                    return;
                                }

                                // Statistics are the second gate: the switch counts as complete
                                // only once both the profile data and this load succeed.
                                var pIsStatisticsLoaded = await this.LoadAccountMoney(false);
                                if (!pIsStatisticsLoaded)
                                {
                                    this.Logger.Error($"CAN'T ACC STATISTICS");
                                    // The rollback restores the local current account first and
                                    // then switches the server back to the cached profile, this
                                    // time with IsShowLoading set.
                                    if (SharedAuthDataModel != null)
                                    {
                                        SharedAuthDataModel.CurrentAccount = pCurrentProfileAccount!;
                                    }
                                    var pResultRollback = await GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new GPAWorkflowAccountSwitchDataReq()
                                    {
                                        ProfileId = pCurrentProfileAccount?.AccountId ?? -1,
                                        IsShowLoading = true,

                                    });
                                    //ROLLBACK OLD PROFILE
                                    if (pResultRollback?.IsSuccess == true)
                                    {
                                        // The server is back on the old profile, so login runs
                                        // again to reload it. If the rollback call failed or
                                        // returned null, the shared tray view model's logout
                                        // command signs the user out instead.
                                        this.LoginCommand.Execute(null);
                                    }
                                    else
                                    {
                                        ValleVia.ViewModels.Windows.GPAMainViewModel.SharedSystemtray?.LogoutCommand.Execute(null);
                                    }
                                    return;
                                }
                                // Clearing the locals drops the references to the old profile and
                                // the switch result once both loads have succeeded.
                                pCurrentProfileAccount = null;
                                pResult = null;
                            }
                            // Reached after a complete switch or when the payload was not an
                            // account; each return above leaves the block before this line.
                            await GPAHelper.CloseLoadingAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Logger.Error(ex);
                        await GPAHelper.CloseLoadingAsync();
                    }
                    break;
                // Closing the enterprise invitation list only writes a debug log line.
                case GPAMVVMEnum.MessageType.CLOSED_ENTERPRISE_INVITAION_LIST:
                    {
                        this.Logger.Debug($"INVITATION LIST CLOSED");
                    }
                    break;
                case GPAMVVMEnum.MessageType.SESSION_LOADED:
                    {
                        // A non-bool payload does nothing. False copies the loaded session's
                        // tokens into _keycloakTokenObj, and true shows a session-expired warning
                        // when Windows Hello is allowed.
                        if (pMessageViewModelService.Payload is bool pSessionLoaded)
                        {
                            // The WINDOW_HELLO value in the APP section of the INI file is read on
                            // every such message, though only the true branch uses it.
                            var pWindowHelloAllowed = GPAHelper.StringToBool(GPAIniService.Instance.GetValue("APP", "WINDOW_HELLO"));
                            if (!pSessionLoaded)
                            {
                                // With no loaded session nothing is copied, and _keycloakTokenObj
                                // keeps whatever it held before.
                                if (GPASessionService.Instance.SessionLoaded != null)
                                {
                                    // Each missing token part becomes an empty string, so this
                                    // path never puts a null field into the token object.
                                    var pRefreshToken = GPASessionService.Instance.SessionLoaded.Token?.RefreshToken ?? string.Empty;
                                    var pAccessToken = GPASessionService.Instance.SessionLoaded?.Token?.AccessToken ?? string.Empty;
                                    var pTokenType = GPASessionService.Instance.SessionLoaded?.Token?.TokenType ?? string.Empty;
                                    this._keycloakTokenObj = new GPAKeycloakTokenObj()
                                    {
                                        AccessToken = pAccessToken,
                                        RefreshToken = pRefreshToken,
                                        TokenType = pTokenType
                                    };
                                    pRefreshToken = null;
                                    pAccessToken = null;
                                    pTokenType = null;
                                }
                            }
                            else
                            {
                                if (pWindowHelloAllowed)
                                {
                                    // The Windows Hello login flag is turned off before the
                                    // localized LoginSessionExpired text is shown as a tray
                                    // warning.
                                    if (SharedAuthDataModel != null)
                                        SharedAuthDataModel.IsLoginWithWindowHello = false;
                                    var pLanguage = GPALanguageService.Instance.GetValue("LoginSessionExpired");
                                    GPAHelper.ShowHintSystemtray(pLanguage!, BalloonIcon.Warning);
                                    pLanguage = null;
                                }
                            }
                        }
                    }
                    break;
                // A renewed session, a failed renewal and a deep link asking for sign-in.
                case GPAMVVMEnum.MessageType.RenewalSessionAccessToken:
                case GPAMVVMEnum.MessageType.RenewalSessionAccessTokenFailed:
                case GPAMVVMEnum.MessageType.ACCESS_TOKEN_RENEWAL:
                case GPAMVVMEnum.MessageType.SHOW_SESSION_EXPIRED:
                    {
                        // A new UI service is made for each message. The branches below test the
                        // payload type one by one, and a payload that matches none of them changes
                        // nothing.
                        var pPopupUIService = new GPAGlobalUIService();
                        // A session payload only replaces the stored token; no dialog or logout
                        // follows.
                        if (pMessageViewModelService.Payload is GPAKeycloakSessionObj pObj)
                            this._keycloakTokenObj = pObj.Token;
                        // A connection-response payload forces a sign-out: dialogs close, the app
                        // UI is disabled and the expiry message shows. Then a new logout view
                        // model, built with this view model's navigation service and shared data,
                        // runs its command that logs out without the form.
                        if (pMessageViewModelService.Payload is GPAConnectionNormalResp)
                        {
                            pPopupUIService.CloseAllDialogs();
                            pPopupUIService.DisableAppUI();
                            pPopupUIService.ShowSessionExpiredMessage();
                            var pLogoutVM = new GPAMainLogoutViewModel(this._navigationService, this.SharedDataModel);
                            pLogoutVM.LogoutWithoutFormCommand.Execute(null);
                            pLogoutVM = null;
                        }
                        if (pMessageViewModelService.Payload is GPAServiceEnum.DeeplinkCodeAction pDeeplinkAction)
                        {
                            if (pDeeplinkAction == GPAServiceEnum.DeeplinkCodeAction.LOGIN_REQUIRED)
                            {
                                // When the login screen is already the current view, break leaves
                                // the switch at once, so no expiry message or logout happens.
                                if (ValleVia.ViewModels.Windows.GPAMainViewModel.SharedCurrentViewModel is GPAMainLoginViewModel)
                                {
                                    break;
                                }
                                pPopupUIService.CloseAllDialogs();
                                pPopupUIService.DisableAppUI();
                                pPopupUIService.ShowSessionExpiredMessage();
                                var pLogoutVM = new GPAMainLogoutViewModel(this._navigationService, this.SharedDataModel);
                                pLogoutVM.LogoutWithoutFormCommand.Execute(null);
                                // Unlike the connection-response path, this path also calls
                                // WindowFocus(true) after starting the logout.
                                GPAHelper.WindowFocus(true);
                                pLogoutVM = null;
                            }
                        }
                    }
                    break;
                case GPAMVVMEnum.MessageType.KEYCLOAK_AUTH_INFO_TRIGGED:
                // The ID-card dialog opened by AddIdCardNumber reports its result the same way.
                case GPAMVVMEnum.MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER:
                    {
                        // Only a true payload acts; false or a non-bool payload leaves everything
                        // unchanged.
                        if (pMessageViewModelService.Payload is bool pIsSuccess)
                        {
                            if (pIsSuccess)
                            {
                                // The fetched user info goes into the static
                                // SharedKeycloakUserInfo, which every instance shares. The
                                // preferred username is copied into the input before IsSuccess is
                                // checked, so the field is set even when the fetch failed.
                                GPAMainLoginViewModel.SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                                UsernameInput = GPAMainLoginViewModel.SharedKeycloakUserInfo.PreferredUsername;
                                if (GPAMainLoginViewModel.SharedKeycloakUserInfo.IsSuccess)
                                {
                                    // The loader is shown first, and then login runs with the
                                    // refreshed username.
                                    await GPAHelper.ShowLoadingAsync();
                                    this.LoginCommand.Execute(null);
                                }
                                else
                                {
                                    // As with the swap-role failure, an expired refresh token gets
                                    // no error hint.
                                    if (!GPAMainLoginViewModel.SharedKeycloakUserInfo.IsExpiredRefreshToken)
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                                }
                            }
                        }
                    }
                    break;
                // The sharing dialog opened from the personal profile reports its update the same way.
                case GPAMVVMEnum.MessageType.EDIT_PERSONAL_ACCOUNT:
                case GPAMVVMEnum.MessageType.KEYCLOAK_AUTH_INFO_USER_CREATED:
                    {
                        // Again, only a true payload acts. The loader is closed after this block
                        // whatever the outcome.
                        if (pMessageViewModelService.Payload is bool pIsSuccess)
                        {
                            if (pIsSuccess)
                            {
                                GPAMainLoginViewModel.SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                                if (GPAMainLoginViewModel.SharedKeycloakUserInfo.IsSuccess)
                                {
                                    // Takes the first non-empty candidate in this order: Name,
                                    // FullName, "GivenName FamilyName", PreferredUsername. For
                                    // example, with Name null, FullName empty, GivenName "An" and
                                    // FamilyName "Le", the result is "An Le".
                                    var pKeycloakUserName = new[]
                                    {
                                        GPAMainLoginViewModel.SharedKeycloakUserInfo.Name
                                        ,GPAMainLoginViewModel.SharedKeycloakUserInfo.FullName
                                        ,$"{GPAMainLoginViewModel.SharedKeycloakUserInfo.GivenName} {GPAMainLoginViewModel.SharedKeycloakUserInfo.FamilyName}"
                                        ,GPAMainLoginViewModel.SharedKeycloakUserInfo.PreferredUsername
                                    }?.FirstOrDefault(pName => !string.IsNullOrEmpty(pName));
                                    // A new personal account is built from the identity provider
                                    // data. Only UserRoleLevel is carried over from the current
                                    // account; an update from VNeID takes its identity fields
                                    // onto the signed-in account below.
                                    var pSettingShared = new GPASettingSharedDataModel()
                                    {
                                        AuthSharedData = new GPAAuthSharedDataModel()
                                        {
                                            CurrentAccount = new GPAAccountInfoModel()
                                            {
                                                IsSharedWithVNeID = GPAMainLoginViewModel.SharedKeycloakUserInfo.IsSharedVNeID,
                                                IsLogged = true,
                                                UserRole = GPAAuthEnum.UserRole.PERSONAL,
                                                UserRoleLevel = SharedAuthDataModel?.CurrentAccount?.UserRoleLevel,
                                                PersonalName = pKeycloakUserName,
                                                PersonalNumber = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid,
                                                DateOfBirth = GPAMainLoginViewModel.SharedKeycloakUserInfo?.BirthDateFormated,
                                                EIDLevel = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.AccountLevel,
                                                Gender = GPAHelper.ParseGenderByCode(GPAMainLoginViewModel.SharedKeycloakUserInfo?.Gender, true),
                                                PermanentAddress = GPAMainLoginViewModel.SharedKeycloakUserInfo?.GPAddress?.Permanent?.Formatted,
                                                CurrentAddress = GPAMainLoginViewModel.SharedKeycloakUserInfo?.GPAddress?.Living?.Formatted,
                                                IssueDate = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.IssueDateFormated,
                                                ExpiryDate = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.ExpiryDateFormated,
                                                ContactEmail = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Email

                                            },

                                        }
                                    };
                                    // Only EDIT_PERSONAL_ACCOUNT with an existing current account
                                    // copies the identity fields onto that account object. That
                                    // same instance then replaces the new model, so it stays
                                    // current and keeps its own role, login state and
                                    // ContactEmail. For KEYCLOAK_AUTH_INFO_USER_CREATED, or when
                                    // there is no current account, the newly built account is
                                    // used.
                                    if (pMessageViewModelService.MessageType == GPAMVVMEnum.MessageType.EDIT_PERSONAL_ACCOUNT && SharedAuthDataModel?.CurrentAccount is GPAAccountInfoModel pCurrentAccount)
                                    {
                                        var pUpdatedAccount = pSettingShared.AuthSharedData.CurrentAccount;
                                        pCurrentAccount.IsSharedWithVNeID = pUpdatedAccount.IsSharedWithVNeID;
                                        pCurrentAccount.PersonalName = pUpdatedAccount.PersonalName;
                                        pCurrentAccount.PersonalNumber = pUpdatedAccount.PersonalNumber;
                                        pCurrentAccount.DateOfBirth = pUpdatedAccount.DateOfBirth;
                                        pCurrentAccount.EIDLevel = pUpdatedAccount.EIDLevel;
                                        pCurrentAccount.Gender = pUpdatedAccount.Gender;
                                        pCurrentAccount.PermanentAddress = pUpdatedAccount.PermanentAddress;
                                        pCurrentAccount.CurrentAddress = pUpdatedAccount.CurrentAddress;
                                        pCurrentAccount.IssueDate = pUpdatedAccount.IssueDate;
                                        pCurrentAccount.ExpiryDate = pUpdatedAccount.ExpiryDate;
                                        pSettingShared.AuthSharedData.CurrentAccount = pCurrentAccount;
                                    }
                                    // The current account is set before the broadcast, so
                                    // listeners reading SharedAuthDataModel see the same account
                                    // that the message carries.
                                    if (SharedAuthDataModel != null)
                                        SharedAuthDataModel.CurrentAccount = pSettingShared.AuthSharedData.CurrentAccount;
                                    // UPDATE_ACCOUNT_KEYCLOAK carries the settings wrapper whose
                                    // AuthSharedData.CurrentAccount is the account just made
                                    // current.
                                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.UPDATE_ACCOUNT_KEYCLOAK, pSettingShared ?? new object()));
                                    pKeycloakUserName = null;
                                    pSettingShared = null;
                                }
                                else
                                {
                                    if (!GPAMainLoginViewModel.SharedKeycloakUserInfo.IsExpiredRefreshToken)
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                                }
                            }
                        }
                        // Closes the loader for every outcome of these two message types,
                        // including false or non-bool payloads.
                        await GPAHelper.CloseLoadingAsync();
                    }
                    break;
                case GPAMVVMEnum.MessageType.GO_TO_DASHBOARD:
                    {
                        // After payment the flow matches a successful identity refresh: the loader
                        // is shown and login runs again.
                        this.Logger.Debug($"PAID => GO TO DASHBOARD");
                        await GPAHelper.ShowLoadingAsync();
                        this.LoginCommand.Execute(null);
                    }
                    break;
                case GPAMVVMEnum.MessageType.ISPOP_LOGIN_NEUID_OVER:
                // All three message types share the same quota refresh.
                case GPAMVVMEnum.MessageType.SYNC_PLAN_QUOTA:
                // A file signed on the portal has used up quota.
                case GPAMVVMEnum.MessageType.SIGNED_FILE_SUCCESS:
                    {
                        try
                        {
                            this.Logger.Debug("SYNC QUOTA STARTING...");
                            await GPAHelper.ShowLoadingAsync();
                            // There is a one-second pause before the quota refresh. Passing false
                            // to LoadAccountMoney hides the loading indicator, and its result
                            // is ignored here.
                            await Task.Delay(1000);
                            await this.LoadAccountMoney(false);
                            // The pane's signatures left and plan tooltip follow the synced balance.
                            (GPAMainViewModel.SharedCurrentViewModel as Certificate.GPAMainCertViewModel)?.RefreshPlanQuota();
                        }
                        catch (Exception pEx)
                        {
                            // A failure in the delay, the balance load or the pane refresh is
                            // logged with the exception and shown as an info hint; the finally
                            // block closes the loader on both paths.
                            this.Logger.Error($"SYNC QUOTA AFTER SIGNED EXCEPTION\n{pEx}");
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"], BalloonIcon.Info);
                        }
                        finally
                        {
                            await GPAHelper.CloseLoadingAsync();
                        }
                    }
                    break;
            }
        }
    }
}
