using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Dialogs.Auth.Signup;
using ValleVia.Views.Dialogs;
using ValleVia.WebSocket.Payload.Request.Gov;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        // MARK: - Properties
        private readonly ILog Logger;

        private readonly GPANavigationService _navigationService;
        [ObservablePropertyAttribute]
        private object _parentViewModel;

        // page's data model
        // MARK: - Properties: Shared Data Models
        [ObservablePropertyAttribute]
        private GPAAuthSharedDataModel _sharedDataModel;

        [ObservablePropertyAttribute]
        private GPACertSharedDataModel? _certSharedDataModel = null;

        //shared data
        public static GPATrustedBillingCurrentPlanDataResp SharedTrustedBillingCurrentPlanData { get; private set; }

        public static GPAAuthSharedDataModel SharedAuthDataModel { get; private set; }

        /// <summary>
        /// Replaced on each successful token exchange by any of the SSO flows.
        /// </summary>
        public static GPAKeycloakUserInfoObj SharedKeycloakUserInfo { get; private set; }

        public static GPAISelectionCacheService CacheServicePaymentVM { get; private set; }

        public GPAISelectionCacheService CacheService { get; private set; }

        [ObservablePropertyAttribute]
        private string usernameInput;

        [ObservablePropertyAttribute]
        private string _textCopyright;
        private GPAKeycloakTokenObj _keycloakTokenObj;

        private List<GPATrustedBillingsItemDataObj> _trustedBillingsItemDatalist;

        #region UI CALLBACKS
        [RelayCommand]
        private async Task Login(object obj)
        {
            // The SSO flows finish by executing LoginCommand, so they also stop here without any
            // message when UsernameInput is empty.
            if (string.IsNullOrEmpty(UsernameInput))
            {
                return;
            }

            // The lookup key is the runtime type name of the request. The display-login screen
            // gets the gov request only when no value is stored under that name. Any other
            // argument, including null, goes to the card-reader branch.
            if ((obj != null && obj is GPAWebSocketGovBaseReq webSocketGovBaseReq) &&
                (string.IsNullOrEmpty(SharedAuthDataModel.GetValue(obj?.GetType().Name)) == true))
            {
                await ShowDisplayLoginUIAsync(webSocketGovBaseReq);
            }
            else
            {
                if (_isIdCardReaderAvailable == false)
                {
                    await ShowDisplayLoginUIAsync(obj);
                }
                else
                {
                    await ShowReadCardLoginUIAsync(obj);
                }
            }

        }

        /// <summary>
        /// With concurrent executions allowed, a second click starts another OAuth flow while one
        /// is pending. Both write _keycloakTokenObj and SharedKeycloakUserInfo, and the last to
        /// finish wins.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task LoginWithMobileID()
        {
            try
            {
                if (!await GPAHelper.HasInternetAsync())
                {
                    return;
                }

                // A stored refresh token means an account is already signed in. It is logged out,
                // and the Windows app is told, before a new authorization starts.
                if (!string.IsNullOrEmpty(GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken))
                {

                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(broadcastMsgToWinApp: true);
                }

                GPAOAuth2ProviderConfig configMID = GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.MID_LOGIN);
                string loginUrlMID = new GPAOAuth2UrlBuilder(configMID).WithLanguageFromService().WithThemeFromService().Build();
                Logger.Debug("MID URL\n " + loginUrlMID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(loginUrlMID);

                // An empty code ends the flow with no hint shown, unlike a failed token exchange.
                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    // Both the access and the refresh token must be present. Anything less is
                    // reported as a system error.
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
                            // A user with no citizen ID number is sent to the ID-card dialog
                            // instead of being logged in.
                            if (string.IsNullOrEmpty(SharedKeycloakUserInfo.Identity?.CitizenPid))
                            {
                                this.AddIdCardNumberCommand.Execute(null);
                            }
                            else
                            {
                                // The gov request is passed so that Login can take its
                                // display-login branch.
                                this.LoginCommand.Execute(AppModelBase.WebSocketGovBaseReq);
                            }
                        }
                        else
                        {
                            // Nội dung ShowHint từ api mặc định ExpiredRefreshToken
                            if (!SharedKeycloakUserInfo.IsExpiredRefreshToken)
                            {
                                GPAHelper.ShowHintErrorBaseSystemtray();
                            }
                        }
                    }
                    else
                    {
                        GPAHelper.ShowHintErrorBaseSystemtray();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintErrorBaseSystemtray();
            }
            finally
            {
                // This runs on every exit, including the offline return above. It is dispatched
                // because the continuation may not be on the UI thread.
                Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.IsHitTestVisible = true);
            }
        }


        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task LoginWithGoogle()
        {
            try
            {
                if (!await GPAHelper.HasInternetAsync())
                {
                    return;
                }
                if (!string.IsNullOrEmpty(GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken))
                {

                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(broadcastMsgToWinApp: true);
                }

                GPAOAuth2ProviderConfig configGGMID = GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.GOOGLE_LOGIN_MID);
                string loginUrlGGMID = new GPAOAuth2UrlBuilder(configGGMID).WithLanguageFromService().WithThemeFromService().Build();
                Logger.Debug("SSO GOOGLE URL\n " + loginUrlGGMID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(loginUrlGGMID);

                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
                            // CHỈ KHĂI BÁO LỖI KHI KHÔNG CÓ THÔNG TIN CCCD
                            if (string.IsNullOrEmpty(SharedKeycloakUserInfo.Identity?.CitizenPid))
                            {
                                this.AddIdCardNumberCommand.Execute(null);
                            }
                            //ĐĂNG NHẬP KHI ĐÃ CÓ ĐỦ THÔNG TIN
                            else
                            {
                                this.LoginCommand.Execute(AppModelBase.WebSocketGovBaseReq);
                            }
                        }
                        else
                        {
                            // Nội dung ShowHint từ api mặc định ExpiredRefreshToken
                            if (!SharedKeycloakUserInfo.IsExpiredRefreshToken)
                            {
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                            }
                        }
                    }
                    else
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            }
        }

        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task LoginWithVNEID()
        {
            try
            {
                if (!await GPAHelper.HasInternetAsync())
                {
                    return;
                }
                // Has logged with another account
                if (!string.IsNullOrEmpty(GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken))
                {
                    // Sign out another user current before using new account
                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(broadcastMsgToWinApp: true, redirectToBrowser: true);
                }

                GPAOAuth2ProviderConfig configVNeID = GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.VNEID_LOGIN);
                string loginUrlVNeID = new GPAOAuth2UrlBuilder(configVNeID).WithLanguageFromService().WithThemeFromService().Build();
                Logger.Debug("SSO VNeID URL\n " + loginUrlVNeID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(loginUrlVNeID);

                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
                            // This flow logs in directly, with no check for a missing citizen ID
                            // number.
                            this.LoginCommand.Execute(AppModelBase.WebSocketGovBaseReq);
                        }
                        else
                        {
                            // Nội dung ShowHint từ api mặc định ExpiredRefreshToken
                            if (!SharedKeycloakUserInfo.IsExpiredRefreshToken)
                            {
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                            }
                        }
                    }
                    else
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures here are only logged; no tray hint is shown.
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task LoginWindowHello(object obj)
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                // Without a citizen profile this falls back to the normal Login command with the
                // same argument.
                if (!_sharedDataModel.CheckIfHaveCitizenProfile())
                {
                    this.LoginCommand.Execute(obj);
                    return;
                }

                // The Windows Hello screen is pushed only when this check returns false. When it
                // returns true the method ends with nothing shown.
                if (await GPAPassKeyManager.Instance.IsPublicKeyCredentialUserVerifyingPlatformAuthenticatorAvailable())
                {
                    return;
                }

                GPADisplayLoginViewModel updatedGPASendOTPViewModel = new GPADisplayLoginViewModel(_navigationService, GPAMVVMEnum.MessageType.LOGIN_WINDOWS_HELLO, _sharedDataModel, _certSharedDataModel);
                // The pushed view gets no close or back callbacks.
                updatedGPASendOTPViewModel.CloseAction = null;
                updatedGPASendOTPViewModel.BackAction = null;

                await _navigationService.PushViewModelAsync(updatedGPASendOTPViewModel);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task Signup()
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                GPAOAuth2ProviderConfig configSignupMID = GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.MID_SIGN_UP);
                // Sign-up builds the sign-up URL and does not log out an existing session first.
                string signUpUrlMID = new GPAOAuth2UrlBuilder(configSignupMID).WithLanguageFromService().WithThemeFromService().BuildSignUp();
                Logger.Debug("MID SIGN UP URL\n " + signUpUrlMID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(signUpUrlMID);

                // On success with a citizen ID this calls Login with null, which always takes the
                // card-reader or display branch, never the gov-request branch.
                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
                            // CHỈ KHĂI BÁO LỖI KHI KHÔNG CÓ THÔNG TIN CCCD
                            if (string.IsNullOrEmpty(SharedKeycloakUserInfo.Identity?.CitizenPid))
                            {
                                this.AddIdCardNumberCommand.Execute(null);
                            }
                            else
                            {
                                //ĐĂNG NHẬP KHI ĐÃ CÓ ĐỦ THÔNG TIN
                                this.LoginCommand.Execute(null);
                            }
                        }
                        else
                        {
                            // Nội dung ShowHint từ api mặc định ExpiredRefreshToken
                            if (!SharedKeycloakUserInfo.IsExpiredRefreshToken)
                            {
                                GPAHelper.ShowHintErrorBaseSystemtray();
                            }
                        }
                    }
                    else
                    {
                        GPAHelper.ShowHintErrorBaseSystemtray();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        private void AddIdCardNumber()
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                var mainWindow = Application.Current.MainWindow;

                var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);

                // The dialog is modal and owned by the main window. ShowDialog blocks until
                // CloseAction closes it.
                var gpaGeneralDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = mainWindow
                };

                gpaGeneralDialog.TextBlockTitle.Text = "GoPaperless Agent";

                var gpaSignupReadCardViewModel = new GPASignupReadCardViewModel(_navigationService, GPAMVVMEnum.MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER);
                // Closing from the read-card view is the path that ends the ShowDialog call below.
                gpaSignupReadCardViewModel.CloseAction = () =>
                {
                    gpaGeneralDialog.Close();
                };

                mainDialogVM.NavigateToDialog(gpaSignupReadCardViewModel);

                gpaGeneralDialog.ShowDialog();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        [RelayCommand]
        private void AddEmail()
        {
            try
            {
                if (_navigationService == null)
                {
                    return;
                }

                var mainWindow = Application.Current.MainWindow;

                var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);

                var gpaGeneralDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = mainWindow
                };

                gpaGeneralDialog.TextBlockTitle.Text = "GoPaperless Agent";

                // The OTP view works on this instance's shared data model, not the static
                // SharedAuthDataModel.
                var gPASendOTPViewModel = new GPASendOTPViewModel(_navigationService, GPAMVVMEnum.MessageType.EMAIL_OTP_LOGIN_VNEID, this.SharedDataModel);
                gPASendOTPViewModel.CloseAction = () =>
                {
                    gpaGeneralDialog.Close();
                };

                mainDialogVM.NavigateToDialog(gPASendOTPViewModel);

                gpaGeneralDialog.ShowDialog();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        #endregion

        #region METHODS

        public async Task<bool> GetInvitationsPendingAsync(string invitationId = "", bool isReload = false)
        {
            try
            {
                var identity = SharedAuthDataModel?.AccountProfile?.Identity;
                var currentAccount = SharedAuthDataModel?.CurrentAccount;

                // Personal numbers shorter than 9 characters are rejected before the request. A
                // value of 8 characters returns false.
                if (string.IsNullOrEmpty(currentAccount?.PersonalNumber) || SharedAuthDataModel.CurrentAccount.PersonalNumber.Length < 9)
                {
                    Logger.Error("GET INVITATION PENDING FAILED BECAUSE CCCD IS NULL OR EMPTY");
                    return false; // else System.ArgumentException: 'Value cannot be null or empty. (Parameter 'citizenID')'
                }

                if (string.IsNullOrEmpty(currentAccount?.PhoneNumber))
                {
                    Logger.Error("GET INVITATION PENDING FAILED BECAUSE PHONE IS NULL OR EMPTY");
                    return false; // else System.ArgumentException: 'Value cannot be null or empty. (Parameter 'phoneNumber')'
                }

                var getInvitationsPendingResp = await GPAAPI.Instance.User.Invitation.GetInvitationsPendingAsync(
                    owner_cccd: identity.CitizenPid,
                    owner_phone_number: currentAccount.PhoneNumber
                    );

                if (getInvitationsPendingResp == null)
                {
                    Logger.Error("GET INVITATION PENDING FAILED RESPÓNE IS NULL");
                    return false;
                }

                if (!getInvitationsPendingResp.IsSuccess)
                {
                    if (getInvitationsPendingResp.IsExpired)
                    {
                        Logger.Error("GET INVITATION PENDING FAILED BECAUSE TOKEN IS EXPIRED");
                        return false;
                    }
                    else if (string.IsNullOrEmpty(getInvitationsPendingResp.MessageSystem))
                    {
                        Logger.Error("GET INVITATION PENDING FAILED");
                        return false;
                    }
                    else
                    {
                        Logger.Error(getInvitationsPendingResp.MessageSystem + "\n" + getInvitationsPendingResp.Message);
                        return false;
                    }
                }

                if (getInvitationsPendingResp.Data == null
                    || getInvitationsPendingResp.Data.Count == 0)
                {
                    Logger.Error("INVITATION DATA LIST COUNT == 0");
                    return false;
                }

                // The match is by exact id equality. If ids repeat, only the first is used.
                var invitationModel = getInvitationsPendingResp.Data.FirstOrDefault(d => d.InvitationId == invitationId);
                if (invitationModel == null)
                {
                    Logger.Error("NOT FOUND INVITATION");
                    return false;
                }
                

                // The steps run in order: accept the invitation, load statistics, reset the daily
                // sync count. A failure at any step returns false and skips the rest.
                if (await ShouldAcceptInvitationAsync(invitationModel, isReload) == false)
                {
                    return false;
                }

                //gọi api GetAccountStatistics
                if (await GetAccountStatisticsAsync() == false)
                {
                    return false;
                }

                // The daily sync count is reset to 0 on every successful pass, whatever the roles
                // are.
                this.AppModel.SyncSettings.SyncNumberOfFilesEveryday = 0;
                //nếu user co role la chu thi ko phai sync
                if (identity.Roles?.Count != 0)
                {
                    GPAGUIHelper.Instance.OnPropertyChanged(nameof(GPAGUIHelper.Instance.ShowIsAccepted));
                }

                Logger.Debug("POST => SendSecondarySync => StartSyncFiles");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        protected async Task<bool> GetSettingAccountProfileAsync(bool isShowLoading = false, bool skipShowBuyNewPlan = false)
        {
            try
            {
                Logger.Debug($"GET SETTING START {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");

                var getAccountSettingsResp = await GPAAPI.Instance.User.GetAccountSettingsProfileAysnc();
                Logger.Debug($"GET SETTING END {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");

                if (getAccountSettingsResp == null)
                {
                    Logger.Error("GET SETTING PROFILE FAILED BECAUSE getAccountSettingsResp IS NULL");
                    return false;
                }

                if (!getAccountSettingsResp.IsSuccess)
                {
                    if (getAccountSettingsResp.IsExpired)
                    {
                        // On an expired token this returns the result of the silent re-login. The
                        // settings are not fetched again in this call, so true here does not mean
                        // UpdateAppSettings or SetNewAccDataModel ran.
                        return await GPAOAuth2ReceiverV2.Instance.LoginSilentOAuthAsync(isShowLoading);
                    }

                    Logger.Error("GET SETTING PROFILE FAILED RESPONE IS NULL");
                    return false;
                }

                if (getAccountSettingsResp.Data == null)
                {
                    Logger.Error("GET SETTING PROFILE FAILED Data IS NULL");
                    return false;
                }

                // update app model
                Logger.Debug("GET SETTING UPDATE APP SETTINGS => START");
                GPAGUIHelper.Instance.UpdateAppSettings(getAccountSettingsResp.Data);
                Logger.Debug("GET SETTING UPDATE APP SETTINGS => END");

                Logger.Debug("GET SETTING UPDATE ACCOUNT PROFILE MODEL => START");
                GPAGUIHelper.Instance.SetNewAccDataModel(getAccountSettingsResp.Data);  // long update
                Logger.Debug("GET SETTING UPDATE ACCOUNT PROFILE MODEL => END");

                // The default from the app model fills only a missing value. It runs after
                // SetNewAccDataModel, so a value set there is kept.
                if (_sharedDataModel.AccountProfile.SyncSetting.NumberFilesToSyncEveryDay == null)
                {
                    _sharedDataModel.AccountProfile.SyncSetting.NumberFilesToSyncEveryDay = this.AppModel.SyncSettings.NumberOfFilesCanSyncEveryday;
                }

                // Cho phép chương tình sync được
                GPAGUIHelper.Instance.ShowIsAccepted = "True";

                // Chỉ Mua Bold Sign
                if (skipShowBuyNewPlan == false && (await GPAAPITestingHelper.Instance.IsAccountNewAsync()))
                {
                    // The new-account check only logs and does not change the result.
                    Logger.Debug(" ACCOUNT IS NEW");
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        protected async Task<bool> GetCurrentPlanTB()
        {
            // The previous plan is replaced by an empty object before any check. Every early
            // failure before the fetch then leaves a non-null object with the default
            // GetPlanResultEnum, not the last account's plan.
            SharedTrustedBillingCurrentPlanData = null;
            SharedTrustedBillingCurrentPlanData = new GPATrustedBillingCurrentPlanDataResp();
            try
            {
                // Only one of these is filled. The other stays empty for the customer lookup.
                string taxIdToGetCustomer = string.Empty, citizenIdToGetCustomer = string.Empty;

                // Enterprise accounts are looked up by tax code and others by personal number. The
                // unused one is sent as an empty string.
                if (SharedAuthDataModel?.CurrentAccount?.IsEnterpriseRole == true)
                {
                    taxIdToGetCustomer = (SharedAuthDataModel?.CurrentAccount?.TaxCode) ?? string.Empty;
                    if (string.IsNullOrEmpty(taxIdToGetCustomer))
                    {
                        Logger.Error("NUMBER TO GET CUSTOMER TRUSTED BILL CAN NOT BE NULL");
                        return false;
                    }
                }
                else
                {
                    citizenIdToGetCustomer = (SharedAuthDataModel?.CurrentAccount?.PersonalNumber) ?? string.Empty;
                    if (string.IsNullOrEmpty(citizenIdToGetCustomer))
                    {
                        Logger.Error("PERSONAL NUMBER TO GET CUSTOMER TRUSTED BILL CAN NOT BE NULL");
                        return false;
                    }
                }

                //Get Cus
                var getCustomerTrustedBillingsResp = (await GPAAPIManagement.TrustedBillings.Instance.GetCustomerAysnc(taxIdToGetCustomer, citizenIdToGetCustomer));
                if (getCustomerTrustedBillingsResp == null)
                {
                    Logger.Error("CAN'T GET CUSTOMER TRUSTED BILLINGS CAUSE RESP IS NULL");
                    return false;
                }
                if (!getCustomerTrustedBillingsResp.IsSuccess)
                {
                    Logger.Error("CAN'T GET CUSTOMER TRUSTED BILLINGS");
                    return false;
                }

                string customerId = string.Empty;

                var customerTaken = getCustomerTrustedBillingsResp.Data;
                // The lookup needs CustomerId to be non-empty, but the plan request below uses Id.
                // Both must be present or the plan is marked PLAN_NOT_FOUND.
                if (customerTaken == null || string.IsNullOrEmpty(customerTaken.CustomerId))
                {
                    Logger.Error("NOT FOUND CUSTOMER " + taxIdToGetCustomer + " IN TRUSTED BILLING");
                    // PLAN_NOT_FOUND is set only for a missing customer, a missing id or no
                    // quotas. Null responses and unsuccessful calls return false with the enum
                    // left at its default.
                    SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                    return false;
                }
                else
                {
                    customerId = customerTaken?.Id ?? String.Empty;
                }

                if (string.IsNullOrEmpty(customerId))
                {
                    Logger.Error("CAN'T CREATE BILL CAUSE CUSTOMER ID IS NULL OR EMPTY");
                    SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                    return false;
                }

                // This overwrites the placeholder object. If the call returns null, the static
                // property is null from here on, so readers must handle both null and a
                // placeholder.
                SharedTrustedBillingCurrentPlanData = await GPAAPIManagement.TrustedBillings.Instance.GetCurrentPlanAysnc(customerId);
                if (SharedTrustedBillingCurrentPlanData == null)
                {
                    Logger.Error("CAN'T GET TB CURRENT PLAN CAUSE RESP IS NULL");
                    return false;
                }

                if (!SharedTrustedBillingCurrentPlanData.IsSuccess || SharedTrustedBillingCurrentPlanData.Data == null || SharedTrustedBillingCurrentPlanData.Data.Count == 0)
                {
                    Logger.Error("CAN'T GET TB CURRENT PLAN");
                    return false;
                }

                // nếu getCurrentPlanResp.Data.BillQuotas == null -> Nghĩa là free plan -> PlanFree
                List<GPATrustedBillingsQuotaObj> billQuotas = SharedTrustedBillingCurrentPlanData.Data[0].BillQuotas ?? new List<GPATrustedBillingsQuotaObj>();
                if (billQuotas == null || billQuotas.Count == 0)
                {
                    Logger.Error("NOT FOUND BILL QUOTAS");
                    SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                    return false;
                }

                var itemPropsStr = SharedTrustedBillingCurrentPlanData.Data[0].ItemProperties;

                // A null or empty ItemProperties throws ArgumentException. The catch below turns
                // it into false, and GetPlanResultEnum keeps whatever the plan response carried
                // instead of PLAN_FOUND.
                ArgumentException.ThrowIfNullOrEmpty(itemPropsStr);

                // đã lấy thành công -> set lại mặc định là PLAN_FOUND (tránh trường hợp get quota thất bại -> set _getPlanResult là PLAN_NOT_FOUND -> gói hiện tại OK nhưng mua thêm vẫn hiện thông báo  gói hiện tại PLAN_NOT_FOUND Get Free PLAN)
                SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_FOUND;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }


        }


        protected async Task<bool> GetAccountStatisticsAsync(bool isShowLoading = false)
        {
            try
            {
                Logger.Debug($"GET STATISTIC START {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");
                var getAccountStatisticsResp = await GPAAPI.Instance.User.GetAccountStatisticsAysnc();

                Logger.Debug($"GET STATISTIC END {DateTimeOffset.Now.ToUnixTimeMilliseconds()}");
                if (getAccountStatisticsResp == null)
                {
                    Logger.Error("GET ACCOUNT STAT FAILED RESPÓNE IS NULL");
                    return false;
                }
                else
                {
                    // Expiry is checked before IsSuccess, so an expired response returns the
                    // silent re-login result and the statistics are left as they were.
                    if (getAccountStatisticsResp.IsExpired)
                    {
                        return await GPAOAuth2ReceiverV2.Instance.LoginSilentOAuthAsync(isShowLoading);
                    }

                    if (!getAccountStatisticsResp.IsSuccess)
                    {
                        Logger.Error("GET ACCOUNT STAT FAILED RESPÓNE IS NULL");
                        return false;
                    }

                    if (getAccountStatisticsResp.Data == null)
                    {
                        Logger.Error("GET ACCOUNT STAT FAILED Data IS NULL");
                        return false;
                    }

                    // The shared model is updated first because SetStatistics reads its Statistics
                    // right after.
                    SharedAuthDataModel.UpdateStatisticsFromAccountStatistics(getAccountStatisticsResp.Data);
                    GPAGUIHelper.Instance.SetStatistics(SharedAuthDataModel.Statistics);
                }

                // SUCCESSFULLY
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        #endregion


    }
}
