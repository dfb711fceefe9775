using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Configurations.OAuth;
using ValleVia.Constants;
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
using Microsoft.Extensions.DependencyInjection;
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

        /// <summary>
        /// Null is tolerated here: Signup, AddIdCardNumber and AddEmail return at once without it.
        /// </summary>
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Holds whatever object created this screen, exposed as ParentViewModel through the
        /// generated property.
        /// </summary>
        [ObservablePropertyAttribute]
        private object _parentViewModel;

        // page's data model
        // MARK: - Properties: Shared Data Models
        [ObservablePropertyAttribute]
        private GPAAuthSharedDataModel _sharedDataModel;

        /// <summary>
        /// Starts as null, so users of the generated CertSharedDataModel property must allow for
        /// that.
        /// </summary>
        [ObservablePropertyAttribute]
        private GPACertSharedDataModel? _certSharedDataModel = null;

        //shared data
        public static GPATrustedBillingCurrentPlanDataResp SharedTrustedBillingCurrentPlanData { get; private set; }

        /// <summary>
        /// Replaced in each new login screen's constructor, so readers see the auth data of the
        /// newest screen rather than of the instance they hold.
        /// </summary>
        public static GPAAuthSharedDataModel SharedAuthDataModel { get; private set; }

        /// <summary>
        /// Set by each sign-in flow from the user-info call before its success flag is checked, so
        /// it can hold a failed result; OnLanguageChanged reads the gender code from it and copes
        /// with null.
        /// </summary>
        public static GPAKeycloakUserInfoObj SharedKeycloakUserInfo { get; private set; }

        /// <summary>
        /// Static so other screens can reach the cache keyed "PaymentPlan" without holding this
        /// view model; it is fetched again by every new login screen.
        /// </summary>
        public static GPAISelectionCacheService CacheServicePaymentVM { get; private set; }

        /// <summary>
        /// Keyed "MainLogin"; null when App.ServiceProvider is null, since the constructor uses a
        /// null-conditional call.
        /// </summary>
        public GPAISelectionCacheService CacheService { get; private set; }

        /// <summary>
        /// Generated as UsernameInput; the sign-in flows copy the profile's preferred username into
        /// it before they run LoginCommand.
        /// </summary>
        [ObservablePropertyAttribute]
        private string usernameInput;

        [ObservablePropertyAttribute]
        private string _textCopyright;
        /// <summary>
        /// Token pair from the latest code exchange; a sign-in goes on only when both its access
        /// and refresh tokens are non-empty.
        /// </summary>
        private GPAKeycloakTokenObj _keycloakTokenObj;

        private List<GPATrustedBillingsItemDataObj> _trustedBillingsItemDatalist;

        /// <summary>
        /// Static, so it outlives a screen and lets the next constructor find the previous screen
        /// and unregister it from the messenger.
        /// </summary>
        private static GPAMainLoginViewModel? _registeredLoginViewModel;

        // No card reader is probed in this program, so sign-in takes the display branch.
        private bool _isIdCardReaderAvailable = false;

        public GPAMainLoginViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel sharedDataModel, object parentViewModel)
        {
            // Logger named after the class without its namespace.
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainLoginViewModel)));
            _navigationService = navigationService;
            _sharedDataModel = sharedDataModel;
            _parentViewModel = parentViewModel;
            // Overwrites the static copy every time a login screen is built.
            SharedAuthDataModel = sharedDataModel;
            // GetRequiredKeyedService throws when nothing is registered under the key, which would
            // stop the constructor; the null-conditional only covers a missing provider.
            CacheService = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("MainLogin");
            CacheServicePaymentVM = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("PaymentPlan");
            // Filled once now and again on every LanguageChanged event.
            InitializeText();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            // A sign-out builds a new login screen, which has no account to swap or go back to.
            AppModelBase.IsBackButtonVisible = false;
            AppModelBase.IsSwapRoleButtonVisible = false;
            // Emptying the shared back stack stops navigation from returning to pages of the
            // previous session.
            GPABaseViewModel.BackStack.Clear();
            // Only the newest login screen handles the messages, so a sign-out that makes a new one
            // does not leave the old one switching accounts or signing in a second time.
            if (_registeredLoginViewModel is not null)
                WeakReferenceMessenger.Default.UnregisterAll(_registeredLoginViewModel);
            _registeredLoginViewModel = this;
            // The newest login screen is also the one the shell and the notifications find in the cache.
            App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>(GPAConstants.Cache.KEY_VM_MAIN_LOGIN_CLASS).Set(GPAConstants.Cache.KEY_VM_MAIN_LOGIN_CLASS, this);
            // Every GPAMessageViewModelService message on the default messenger is handed to
            // OnRegisterMessage with this screen as recipient; the messenger holds the recipient
            // only weakly, and the static field above keeps it reachable.
            WeakReferenceMessenger.Default.Register<GPAMessageViewModelService>(this, async (recipient, message) => await OnRegisterMessage(recipient, message));
        }

        /// <summary>
        /// The after-login loading, which ends on the certificate screen.
        /// </summary>
        private Task ShowDisplayLoginUIAsync(object obj) => HandleLoginSuccessAsync(obj);

        /// <summary>
        /// Same target as the display path, so both branches of Login reach the same loading.
        /// </summary>
        private Task ShowReadCardLoginUIAsync(object obj) => HandleLoginSuccessAsync(obj);

        #region UI CALLBACKS
        /// <summary>
        /// The generated LoginCommand does not allow concurrent runs, so its CanExecute is false
        /// while a login is still loading.
        /// </summary>
        [RelayCommand]
        private async Task Login(object obj)
        {
            // Every flow sets UsernameInput from the signed-in account before LoginCommand, so
            // this stops only a call that has no signed-in account.
            if (string.IsNullOrEmpty(UsernameInput))
            {
                return;
            }

            // Only a gov websocket request whose type name has no stored value in the auth model
            // takes this branch; null, any other object, or a request type that already has a
            // value falls through to the card-reader check. Example: the SSO flows pass
            // AppModelBase.WebSocketGovBaseReq, and if that is null the else branch runs with
            // null.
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
        /// Concurrent runs are allowed, so a second click starts a second browser round while the
        /// first still waits for its code.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task LoginWithMobileID()
        {
            try
            {
                // Without a connection the method ends quietly; the finally block still re-enables
                // the window.
                if (!await GPAHelper.HasInternetAsync())
                {
                    return;
                }

                // A refresh token left in the saved config means an account is still signed in, so
                // it is signed out before the new sign-in starts and the two sessions do not mix.
                if (!string.IsNullOrEmpty(GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken))
                {

                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isUseCfg: true);
                }

                GPAOAuth2ProviderConfig configMID = GPAOAuth2ProviderFactory.Create(GPAAuthEnum.OAuthProvider.MID_LOGIN);
                // The URL carries the current UI language and theme, so the provider's page
                // matches the app.
                string loginUrlMID = new GPAOAuth2UrlBuilder(configMID).WithLanguageFromService().WithThemeFromService().Build();
                Logger.Debug("MID URL\n " + loginUrlMID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(loginUrlMID);

                // An empty code ends the flow with no message and no change of state.
                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    // Both tokens must be present; a null or partial token object counts as a
                    // failed sign-in and shows the generic error.
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        // Set before the success check, so UsernameInput changes even when the
                        // profile call failed.
                        UsernameInput = SharedKeycloakUserInfo.PreferredUsername;
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
                            // An account with no citizen ID is sent to the dialog that reads one
                            // instead of logging in.
                            if (string.IsNullOrEmpty(SharedKeycloakUserInfo.Identity?.CitizenPid))
                            {
                                this.AddIdCardNumberCommand.Execute(null);
                            }
                            else
                            {
                                // Execute does not await the async command, so this method returns
                                // and its finally runs while the login loading may still be in
                                // progress.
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
                // Dispatcher.Invoke runs the change on the UI thread, so the main window takes
                // clicks again after every outcome, including the early return without internet.
                Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.IsHitTestVisible = true);
            }
        }


        /// <summary>
        /// Same steps as the mobile ID flow against another provider; failures show a localized
        /// system-error balloon, and this flow does not change the window's hit testing.
        /// </summary>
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

                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isUseCfg: true);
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
                        UsernameInput = SharedKeycloakUserInfo.PreferredUsername;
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

        /// <summary>
        /// A successful profile goes straight to LoginCommand here, with no citizen-ID check, and
        /// the sign-out before it passes an extra provider flag.
        /// </summary>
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
                    await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isUseCfg: true, isLogoutVneID: true);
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
                        UsernameInput = SharedKeycloakUserInfo.PreferredUsername;
                        if (SharedKeycloakUserInfo.IsSuccess)
                        {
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
                // Exceptions are only logged in this flow; no balloon is shown.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Registration opens the sign-up URL and then joins the same token, profile and citizen-ID
        /// steps as sign-in. It neither checks the connection nor signs out a stored account first,
        /// and it passes null to LoginCommand, so Login takes its card-reader branch.
        /// </summary>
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
                string signUpUrlMID = new GPAOAuth2UrlBuilder(configSignupMID).WithLanguageFromService().WithThemeFromService().BuildSignUp();
                Logger.Debug("MID SIGN UP URL\n " + signUpUrlMID);

                (string code, string state) = await GPAOAuth2ReceiverV2.Instance.GetAuthorizationCodeAsync(signUpUrlMID);

                if (!string.IsNullOrEmpty(code))
                {
                    _keycloakTokenObj = await GPAOAuth2ReceiverV2.Instance.GetTokenAsync(code);
                    if (_keycloakTokenObj != null && !string.IsNullOrEmpty(_keycloakTokenObj.AccessToken) && !string.IsNullOrEmpty(_keycloakTokenObj.RefreshToken))
                    {
                        SharedKeycloakUserInfo = await GPAOAuth2ReceiverV2.Instance.GetUserInfoAsync(true);
                        UsernameInput = SharedKeycloakUserInfo.PreferredUsername;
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

        /// <summary>
        /// Shows a modal dialog that hosts the card-reading signup page in its additional-ID mode;
        /// ShowDialog blocks until that page's CloseAction closes the dialog.
        /// </summary>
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

                // The wrapper view model gets its page before ShowDialog, because ShowDialog does
                // not return until the dialog closes and nothing after it could set the content.
                var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);

                // With the main window as Owner, the dialog stays above it and is minimized and
                // closed along with it.
                var gpaGeneralDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = mainWindow
                };

                // The title is set directly on the view's text block, not through binding.
                gpaGeneralDialog.TextBlockTitle.Text = "GoPaperless Agent";

                var gpaSignupReadCardViewModel = new GPASignupReadCardViewModel(_navigationService, GPAMVVMEnum.MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER);
                // CloseAction lets the hosted page close its own dialog without holding a
                // reference to the window.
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

        /// <summary>
        /// Same dialog setup as AddIdCardNumber, hosting the send-OTP page in its email-OTP mode
        /// and handing it this screen's shared auth data.
        /// </summary>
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

        /// <summary>
        /// Finds the signed-in account's billing customer, then that customer's current plan, and
        /// leaves the reply in SharedTrustedBillingCurrentPlanData for other screens. It returns
        /// true only when a plan with quotas and item properties was found, and it returns false on
        /// every other outcome, including exceptions.
        /// </summary>
        protected async Task<bool> GetCurrentPlanTB()
        {
            // The static result is reset to a fresh object first, so a failure before the plan
            // call never leaves the previous account's plan visible.
            SharedTrustedBillingCurrentPlanData = null;
            SharedTrustedBillingCurrentPlanData = new GPATrustedBillingCurrentPlanDataResp();
            try
            {
                string taxIdToGetCustomer = string.Empty, citizenIdToGetCustomer = string.Empty;

                // Enterprise accounts are looked up by tax code and all others by personal number;
                // the unused one stays empty. Example: an enterprise account with an empty TaxCode
                // logs an error and returns false, leaving the fresh empty result in place.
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
                // A null or unsuccessful customer reply returns false without setting
                // GetPlanResultEnum, so the flag keeps whatever default the new object has.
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
                // A reply without a CustomerId means the account has no billing customer and marks
                // the result PLAN_NOT_FOUND; otherwise the plan lookup uses the customer's Id
                // field.
                if (customerTaken == null || string.IsNullOrEmpty(customerTaken.CustomerId))
                {
                    Logger.Error("NOT FOUND CUSTOMER " + taxIdToGetCustomer + " IN TRUSTED BILLING");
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

                // This replaces the object reset above, so any flag set earlier is gone; on a null
                // reply the static property is left null and callers must allow for that.
                SharedTrustedBillingCurrentPlanData = await GPAAPIManagement.TrustedBillings.Instance.GetCurrentPlanAysnc(customerId);
                if (SharedTrustedBillingCurrentPlanData == null)
                {
                    Logger.Error("CAN'T GET TB CURRENT PLAN CAUSE RESP IS NULL");
                    return false;
                }

                // Only the first entry of Data is read below.
                if (!SharedTrustedBillingCurrentPlanData.IsSuccess || SharedTrustedBillingCurrentPlanData.Data == null || SharedTrustedBillingCurrentPlanData.Data.Count == 0)
                {
                    Logger.Error("CAN'T GET TB CURRENT PLAN");
                    return false;
                }

                // nếu getCurrentPlanResp.Data.BillQuotas == null -> Nghĩa là free plan -> PlanFree
                List<GPATrustedBillingsQuotaObj> billQuotas = SharedTrustedBillingCurrentPlanData.Data[0].BillQuotas ?? new List<GPATrustedBillingsQuotaObj>();
                // An empty quota list counts as no plan; a null list from the reply was already
                // turned into an empty one on the line above.
                if (billQuotas == null || billQuotas.Count == 0)
                {
                    Logger.Error("NOT FOUND BILL QUOTAS");
                    SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                    return false;
                }

                var itemPropsStr = SharedTrustedBillingCurrentPlanData.Data[0].ItemProperties;

                // Empty item properties throw ArgumentException, which the catch turns into false
                // without setting PLAN_FOUND.
                ArgumentException.ThrowIfNullOrEmpty(itemPropsStr);

                // đã lấy thành công -> set lại mặc định là PLAN_FOUND (tránh trường hợp get quota thất bại -> set _getPlanResult là PLAN_NOT_FOUND -> gói hiện tại OK nhưng mua thêm vẫn hiện thông báo  gói hiện tại PLAN_NOT_FOUND Get Free PLAN)
                SharedTrustedBillingCurrentPlanData.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_FOUND;
                // True is returned only here, the one path that sets PLAN_FOUND.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }


        }


        public void InitializeText()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    #region TextCopyright

                    TextCopyright = Helpers.GPALanguagesHelper.Instance.Text["Copyright"].Replace("{}", DateTime.Now.Year.ToString());
                    OnPropertyChanged(nameof(TextCopyright));

                    #endregion
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #region Events

        #region Event OnLanguageChanged
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                #region Update EnumConverter Gender
                if (SharedAuthDataModel is not null && SharedAuthDataModel.CurrentAccount is not null)
                {
                    SharedAuthDataModel.CurrentAccount.Gender = Helpers.GPAHelper.ParseGenderByCode(code: SharedKeycloakUserInfo?.GenderCode, checkGenderTranslation: true);
                }

                if (SharedAuthDataModel is not null && SharedAuthDataModel.CurrentAccount is not null)
                {
                    SharedAuthDataModel.CurrentAccount.GenderNoTranslation = Helpers.GPAHelper.ParseGenderByCode(code: SharedKeycloakUserInfo?.GenderCode, checkGenderTranslation: false);
                }
                #endregion

                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #endregion

        #endregion


    }
}
