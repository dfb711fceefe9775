/*
 * Signs the user out by resetting a shared auth model, calling the OAuth logout, sending
 * navigation back to a new login view model, unregistering a certificate from the store, hiding
 * the tray's logout option and broadcasting logout messages. Logout and LogoutWithoutFormBak run
 * these steps inline, while LogoutBak, LogoutWithoutForm and ExecuteLogoutWithoutFormAsync go
 * through LogoutCoreAsync, which reports success as a bool. The dialog host learns the outcome
 * through OnCloseResult and CloseAction, which it sets on this object.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Windows;
using log4net;

namespace ValleVia.ViewModels.Controls.Auth.Logout
{
    public partial class GPAMainLogoutViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Logger name is the type name with its namespace removed; only the try/catch paths write
        /// to it.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainLogoutViewModel)));
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// The constructor's instance is handed to each new GPAMainLoginViewModel, so the reset
        /// done here is what the login screen sees.
        /// </summary>
        [ObservableProperty] private GPAAuthSharedDataModel _sharedDataModel;
        [ObservableProperty] private string usernameInput;
        /// <summary>
        /// Only true sends the extra tray message; false and null behave the same.
        /// </summary>
        [ObservableProperty] private bool? _isLogoutBySystemTray = false;
        /// <summary>
        /// Both callbacks are null-checked before each call, so leaving them unset turns closing
        /// and result reporting into no-ops.
        /// </summary>
        public Action CloseAction { get; set; }
        public Action<GPAGUIEnum.DialogResultType> OnCloseResult { get; set; }

        public GPAMainLogoutViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel sharedDataModel)
        {
            _navigationService = navigationService;
            SharedDataModel = sharedDataModel;
        }
        [RelayCommand]
        private async Task Logout()
        {
            // With no connection the command returns without touching any state or reporting a
            // result.
            if(!await GPAHelper.HasInternetAsync())
            {
                return;
            }

            if (SharedDataModel != null)
            {
                // The synchronous start of Cancel runs here, so the host gets CANCEL and
                // CloseAction first, then CONFIRM further down.
                CancelCommand.Execute(null);

                SharedDataModel.PersonalAccounts.Clear();
                SharedDataModel.EnterpriseAccounts.Clear();
                // CacheAccount must be set before CurrentAccount is nulled; swapping the two lines
                // would cache null.
                SharedDataModel.CacheAccount = SharedDataModel.CurrentAccount;
                SharedDataModel.CurrentAccount = null;
                SharedDataModel.IsLoginWithWindowHello = false;

                // Awaited before navigating, so the login view appears only after it finishes;
                // this method has no try, so its exceptions leave the command.
                await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isLogoutVneID: true);
                _navigationService?.NavigateTo(new GPAMainLoginViewModel(_navigationService, SharedDataModel, this));
                OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);

                GPAVCSPHelper.Instance.UnregisterCertFromStore();

                var systemtray = GPAMainViewModel.SharedSystemtray;
                if (systemtray != null)
                {
                    systemtray.IsShowLogout = false;
                }
                // The payload is an empty object, so receivers can act only on the message type.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT, new object()));

                if (IsLogoutBySystemTray == true)
                {
                    // Unlike the plain LOGOUT message, this one carries the shared model as
                    // payload.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT_BY_SYSTEM_TRAY, SharedDataModel));
                }
            }
        }

        [RelayCommand]
        private async Task LogoutBak()
        {
            // The dialog closes and reports CONFIRM only on a true result; false from no
            // connection, a null model or a caught error leaves it open.
            try
            {
                bool isLogoutSuccess = await LogoutCoreAsync();
                if (isLogoutSuccess)
                {
                    CloseAction?.Invoke();
                    OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        private async Task LogoutWithoutFormBak()
        {
            if (!await GPAHelper.HasInternetAsync())
            {
                return;
            }

            if (SharedDataModel != null)
            {
                // Same steps as Logout up to the certificate, but the tray flag and logout
                // messages are left untouched.
                CancelCommand.Execute(null);

                SharedDataModel.PersonalAccounts.Clear();
                SharedDataModel.EnterpriseAccounts.Clear();
                SharedDataModel.CacheAccount = SharedDataModel.CurrentAccount;
                SharedDataModel.CurrentAccount = null;
                SharedDataModel.IsLoginWithWindowHello = false;

                await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isLogoutVneID: true);
                _navigationService?.NavigateTo(new GPAMainLoginViewModel(_navigationService, SharedDataModel, this));
                OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);

                GPAVCSPHelper.Instance.UnregisterCertFromStore();
            }
        }

        [RelayCommand]
        private async Task LogoutWithoutForm()
        {
            try
            {
                // Reports CONFIRM without calling CloseAction, so closing is left to whoever holds
                // the callback.
                bool isLogoutSuccess = await LogoutCoreAsync();
                if (isLogoutSuccess)
                {
                    OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CONFIRM);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            } 
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // The result is raised before closing, and the loading indicator is closed last.
            OnCloseResult?.Invoke(GPAGUIEnum.DialogResultType.CANCEL);
            CloseAction?.Invoke();

            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Task interface for logout without form
        /// </summary>
        public async Task<bool> ExecuteLogoutWithoutFormAsync()
        {
            // Returns the core outcome without raising OnCloseResult or CloseAction, leaving the
            // dialog handling to the caller.
            return await LogoutCoreAsync();
        }

        /// <summary>
        /// Core logout logic shared by all logout commands
        /// </summary>
        private async Task<bool> LogoutCoreAsync()
        {
            // Every failure maps to false: no connection, a null model, or any exception, which is
            // logged; unlike Logout it neither calls Cancel nor raises OnCloseResult.
            try
            {
                // Check internet connection
                if (!await GPAHelper.HasInternetAsync())
                {
                    return false;
                }

                if (SharedDataModel == null)
                {
                    return false;
                }

                // Clear account data
                SharedDataModel.PersonalAccounts.Clear();
                SharedDataModel.EnterpriseAccounts.Clear();
                SharedDataModel.CacheAccount = SharedDataModel.CurrentAccount;
                SharedDataModel.CurrentAccount = null;
                SharedDataModel.IsLoginWithWindowHello = false;

                // Execute logout
                await GPAOAuth2ReceiverV2.Instance.LogoutAsync(isLogoutVneID: true);
                // Navigation happens before the certificate is unregistered, the same order as
                // Logout.
                _navigationService?.NavigateTo(new GPAMainLoginViewModel(_navigationService, SharedDataModel, this));

                // Unregister VCSP certificate
                GPAVCSPHelper.Instance.UnregisterCertFromStore();

                // Update UI state
                var systemtray = GPAMainViewModel.SharedSystemtray;
                if (systemtray != null)
                {
                    systemtray.IsShowLogout = false;
                }
                // The tray update is skipped when no tray exists, as in Logout.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT, new object()));

                if (IsLogoutBySystemTray == true)
                {
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT_BY_SYSTEM_TRAY, SharedDataModel));
                }

                // Reached only after all steps ran without throwing.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
    }
}
