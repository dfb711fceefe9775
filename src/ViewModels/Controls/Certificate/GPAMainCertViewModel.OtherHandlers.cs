/*
 * Reacts to messenger messages by switching on their type and changing the certificate screen's
 * state: the full-screen area, the gateway navigation item, the billing filters, the trial pages,
 * the shared account data and the environment. Activation overrides held by the activation service
 * are copied into the shared activation info when the trial page closes, and cleared when the
 * trial-expired overlay is triggered. A pipe handler takes a sign request from a pipe client while
 * holding the presence service's mutex. A dialog flow asks for the password before a TrustedSIC
 * signing is cancelled.
 */
using ValleVia.Models.Display;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Services;
using ValleVia.Views.Controls.General;
using ValleVia.ViewModels.General;
using ValleVia.Helpers;
using ValleVia.Extensions;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate.Dialogs;
using ValleVia.ViewModels.Controls.PlanBilling;
using ValleVia.Views.Controls.PlanBilling.Main;
using ValleVia.ViewModels.Controls.Setting;
using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Views.Controls.Certificate;
using System.Windows;
using ValleVia.Views.Controls.Signing;
using ValleVia.ViewModels.Controls.PlanBillingV2.Main;
using ValleVia.ViewModels.Controls.PlanBillingV2.Partner;
using ValleVia.Models.Controls.TrustedSIC;
using ValleVia.ViewModels.Controls.TrustedSIC.Main;
using ValleVia.Views.Controls.TrustedSIC.Main;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Models.Controls.Signing;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPAMainCertViewModel
{
    // Kept out of the build: the first commit's second message handler, its backup pipe handler and
    // its password-dialog cancel of a TrustedSIC signing, written against another program's
    // router, activation, IPC and dialog classes, which exist nowhere here. The certificate screen
    // handles its messages in .Messages.cs, the pipe in PipeServer_MessageReceived and the cancel in
    // PerformTrustedSICCancelAsync (.TrustedSICSigning.cs).

    public async void Receive(GPAMessageViewModelService messageViewModelService)
    {
        // Message types not listed here match no case and are ignored.
        switch (messageViewModelService.MessageToken)
        {
            case GPAMVVMEnum.MessageType.RESET_PAYMENT_METHOD:
            {
                // Marks the gateway navigation item inactive and shows the full-screen area again.
                IsActiveNaviItemGetway = false;
                IsShowingFullScreen = true;
                break;
            }

            case GPAMVVMEnum.MessageType.RESET_FILTERS_BILLING_V2:
            {
                ResetFilterBillingV2();
                break;
            }

            case GPAMVVMEnum.MessageType.OPEN_TRIAL_ACTIVATION:
            {
                // Closes the current view first. The trial activation page then gets the shared
                // app model through the AppModelBase property of an anonymous object.
                CloseAction?.Invoke();

                var parameters = new
                {
                    AppModelBase = AppModelBase
                };
                _ = _router.Navigate(GPAGUIEnum.ExecutePageView.OPEN_TRIAL_ACTIVATION.GetValueAs<Type>(),
                    parameters);

                break;
            }

            case GPAMVVMEnum.MessageType.CLOSE_TRIAL_ACTIVATION:
            {
                // Update activation info model
                try
                {
                    var appActivationInfo = AuthSharedDataModel.AppActivationInfo;
                    if (appActivationInfo is not null)
                    {
                        // Each override is nullable, and only the ones that are set replace a
                        // value. For example, ActivatedDaysRemaining 5 with ActivatedStatus null
                        // sets DaysRemaining to 5 and leaves Status as it was.
                        var overrideActivationDays = ActivationService.Instance.ActivatedDaysRemaining;
                        if (overrideActivationDays.HasValue)
                        {
                            appActivationInfo.DaysRemaining = overrideActivationDays.Value;
                        }

                        var overrideActivationStatus = ActivationService.Instance.ActivatedStatus;
                        if (overrideActivationStatus.HasValue)
                        {
                            // True maps to Activated and false to Inactive.
                            appActivationInfo.Status = overrideActivationStatus.Value
                                ? GPASAppActivationInfoModel.ActivationStatus.Activated
                                : GPASAppActivationInfoModel.ActivationStatus.Inactive;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while copying the overrides is only logged, so the plan selection
                    // page below still opens.
                    Logger.Error(e);
                }

                _ = _router.Navigate(GPAGUIEnum.ExecutePageView.OPEN_PLAN_SELECTION.GetValueAs<Type>());
                break;
            }

            case GPAMVVMEnum.MessageType.TRIGGER_TRIAL_EXPIRED_OVERLAY:
            {
                // Clears both overrides before the expired overlay opens, so a later
                // CLOSE_TRIAL_ACTIVATION copies nothing unless they are set again.
                ActivationService.Instance.ActivatedDaysRemaining = null;
                ActivationService.Instance.ActivatedStatus = null;

                var parameterTrialExpired = new
                {
                    AppModelBase = AppModelBase
                };

                _ = _router.Navigate(GPAGUIEnum.ExecutePageView.OPEN_TRIAL_EXPIRED.GetValueAs<Type>(),
                    parameterTrialExpired);

                break;
            }

            case GPAMVVMEnum.MessageType.PERSONALIZE_NAME:
            {
                // A payload that is not a string initializes the shared data with an empty name.
                var fullName = messageViewModelService.Payload as string ?? string.Empty;
                AuthSharedDataModel.Initialize(fullName);
                break;
            }

            case GPAMVVMEnum.MessageType.USER_INFO:
            {
                // A payload of any other type sets CurrentAccount to null.
                var account = messageViewModelService.Payload as GPAAccountInfoModel;
                AuthSharedDataModel.CurrentAccount = account;
                break;
            }

            case GPAMVVMEnum.MessageType.ENVIRONMENT:
            {
                // A payload that is not an environment falls back to PROD. The environment is
                // stored on the app service before the library restarts with it, and that restart
                // is not awaited.
                var environment = messageViewModelService.Payload as GPAEEnvironmentEnum.Env? ??
                                  GPAEEnvironmentEnum.Env.PROD;
                GPAAppService.Instance.Env = environment;
                _ = GPALibraryService.ResetLibraryStart(environment);
                break;
            }

            case GPAMVVMEnum.MessageType.OPEN_FORM_CHECKOUT_BEFORE_FREE_WITH_TRIAL:
            {
                // Drops the full-screen view model and hides its area, leaving the current
                // certificate screen in view.
                FullScreenViewModel = null;
                IsShowingFullScreen = false;
                break;
            }

            case GPAMVVMEnum.MessageType.RESET_AFTER_REGISTERED_INFO:
            {
                // Receive is async void, so this catch keeps an error from the close or the
                // navigation from escaping the handler.
                try
                {
                    await CloseFullScreenImmediately();

                    // The documents item is selected only when the parent is the authentication
                    // view model with its side menu hidden. CanExecute is checked before Execute.
                    if (_parentViewModel is GPAAuthenticationViewModel { IsSideMenuVisible: false } authenticationViewModel)
                    {
                        if (authenticationViewModel.SetNavigationViewItemActionCommand.CanExecute(null))
                        {
                            authenticationViewModel.SetNavigationViewItemActionCommand.Execute(GPAGUIEnum.NavigationViewAction
                                .DOCUMENTS);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Pipe server message received Bak
    /// </summary>
    /// <param name="clientId"></param>
    /// <param name="request"></param>
    private async Task PipeServer_MessageReceivedBak(Guid clientId, string request)
    {
        // Each request is logged with its client id and type before the presence service's mutex
        // is taken. The finally block releases the mutex again after a failed sign.
        try
        {
            Logger.Info($"[PipeServer] Request from {clientId}");

            var messageType = IpcService.GetMessageTypeAsString(request);

            Logger.Info($"[PipeServer] Msg Type: {messageType}");

            // Direct mutex access
            await _presenceConnectedService.Mutex.WaitAsync();

            switch (messageType)
            {
                // Only this type is handled: the file path is read from the request and passed to
                // SignFileV2. Any other type is only logged.
                case "LocalFileToTldSignV3":
                {
                    var filePath = IpcService.LocalFileToTldSignV3FileName(request);

                    Logger.Info($"{filePath}");
                    GPADesktopRMAgentPipeMessagesControl.Instance.SignFileV2(filePath);
                    break;
                }

                default:
                    Logger.Info("[PipeServer] Unknown command type");
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
            // On an error the loading overlay switches to error mode with the localized
            // ErrorOpeningNewDocument text. The overlay task is not awaited.
            _ = GPADesktopRMAgentPipeMessagesControl.Instance.ShowLoadingOverlayAsync(
                GPAGUIEnum.LoadingMode.ERROR,
                errorMessage: GPALanguageService.Instance.GetValue("ErrorOpeningNewDocument"));
        }
        finally
        {
            // Direct mutex release
            _presenceConnectedService.Mutex.Release();
        }
    }

    /// <summary>
    /// Cancel trusted SIC signing
    /// </summary>
    /// <param name="cancelReason"></param>
    /// <returns></returns>
    public async Task<bool> CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason cancelReason)
    {
        // The dialog's view model is reached through its DataContext. If that is not a
        // GPAPasswordCartCertDialogViewModel, no dialog is shown and the method returns false.
        var confirmPasswordDialog = new GPADisplayPaswordCardDialog(true);

        if (confirmPasswordDialog.DataContext is GPAPasswordCartCertDialogViewModel vm)
        {
            // Set Labels Dialog
            vm.SetTitle(GPALanguageService.Instance.GetValue("ConfirmPassword"));
            // Every label and validation text comes from the language service, so each shows the
            // current culture's wording or the key itself.
            vm.SetMessage(GPALanguageService.Instance.GetValue("EnterPasswordToCancel"));
            vm.SetCancelButtonText(GPALanguageService.Instance.GetValue("Cancel"));
            vm.SetOkButtonText(GPALanguageService.Instance.GetValue("Okay"));
            vm.LabelConfirmPassword = GPALanguageService.Instance.GetValue("ConfirmPassword");

            // Set Labels validation errors
            vm.InvalidEnterPasswordWarning = GPALanguageService.Instance.GetValue("InvalidEnterPassword");
            vm.EnterPasswordWarning = GPALanguageService.Instance.GetValue("YourPasswordRequired");

            // The dialog is shown with this view model as its owner, and its result picks the
            // branch below.
            var isCancelTrustedSICResult = await confirmPasswordDialog.ShowAsync(this);
            
            // A confirmed dialog with a valid password returns true at once. Otherwise the user
            // retries through the authentication dialog service, under a page id for either a user
            // cancel or a timeout cancel. A result other than true, or any other reason, gives
            // false.
            return isCancelTrustedSICResult switch
            {
                true when cancelReason == GPAGUIEnum.TrustedSICCancelReason.USER =>
                    vm.IsPasswordValid ||
                    await _userAuthenticationDialogService.RetryPasswordAsync(
                        GPAGUIEnum.UserAuthenAndEnterpriseActiveAccountActionPageId.CONFIRM_PASSWORD_USER_CANCEL_TRUSTED_SIC,
                        this),
                true when cancelReason == GPAGUIEnum.TrustedSICCancelReason.TIMEOUT =>
                    vm.IsPasswordValid ||
                    await _userAuthenticationDialogService.RetryPasswordAsync(
                        GPAGUIEnum.UserAuthenAndEnterpriseActiveAccountActionPageId.CONFIRM_PASSWORD_TIMEOUT_CANCEL_TRUSTED_SIC,
                        this),
                _ => false
            };
        }

        return false;
    }
}
