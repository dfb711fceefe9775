/*
 * Handles two sides of a trusted signing flow inside the main certificate view model, plus gateway
 * navigation. A signing request comes in over a pipe: its fields are copied into the shared
 * trusted SIC data model and the sign-info command is run to show the request. A cancel, for a
 * timeout or any other reason, sends an error reply over the pipe to the same client and request
 * ID, then stops the countdown. Two separate async locks keep incoming requests from overlapping
 * each other and cancels from overlapping each other. The gateway method opens the live gateway
 * URL, either in this view model's own web view or through the shared web view service.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Fleck;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.TrustedSIC;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Windows;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using static ValleVia.Enums.GPAGUIEnum;
using ValleVia.Configurations.Api;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>, GPAITrustedSICGuardContext
    {
        /// <summary>
        /// Opens the gateway page at the Getway section's BaseUrlFullLive with the given path appended. Errors
        /// are logged and never thrown, and the returned task is always already completed.
        /// </summary>
        public Task RequestGuardedGetwayAsync(string getway, bool isAutoRedirect)
        {
            // Captured once, before any navigation, so the branch below depends on which view
            // model was current when the call began.
            bool isNotMainCertVM = GPAMainViewModel.SharedCurrentViewModel is not GPAMainCertViewModel;

            try
            {
                string fullUrlGetway = GPAAPIConfigurations.Instance.Getway.BaseUrlFullLive + getway;

                // The navigation item flags are set on both branches; only how the URL is loaded
                // depends on the current view model.
                void doUpdateContent()
                {
                    SetActiveNavigationItem(NavigationViewAction.GETWAY);
                    IsVisibilityNaviItemGetway = true;
                    IsVisibilityNaviItemTrustedSIC = false;

                    if (!isNotMainCertVM)
                    {
                        // If the gateway web view screen is already shown, it is navigated in
                        // place. Otherwise the guarded gateway command builds the screen, getting
                        // the URL and a true flag.
                        GPAGetwayWebviewViewModel isDashboardPage = CurrentScreenCert as GPAGetwayWebviewViewModel;

                        if (isDashboardPage != null)
                        {
                            GPAWebView2Service.Instance.Navigate(GPAWebView2Service.Instance.WebViewGetWay, fullUrlGetway);
                        }
                        else
                        {
                            GuardedGetwayCommand.Execute(new object[] { fullUrlGetway, true });
                        }

                        // Back navigation is cleared so that going back cannot return past the
                        // gateway page.
                        BackStack.Clear();

                        // Invoke runs synchronously on the UI thread, so the window is focused
                        // before this method returns.
                        Application.Current.Dispatcher.Invoke(() =>
                         {
                             GPAHelper.WindowFocus(true);
                         });
                    }
                    else
                    {
                        // Another view model is current, so only the stored URL and the shared
                        // gateway web view are updated.
                        GetwayUrl = fullUrlGetway;
                        GPAWebView2Service.Instance.Navigate(GPAWebView2Service.Instance.WebViewGetWay, fullUrlGetway);
                    }
                }

                doUpdateContent();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Returns true when nothing is left to cancel or the cancel went through, and false when
        /// the current state forbids cancelling or an error escapes. The lock is taken before the
        /// shared data is read, so two cancels (for example a timeout firing while the user
        /// rejects) run one after the other, and the second finds the guard state changed.
        /// </summary>
        private async Task<bool> PerformTrustedSICCancelAsync(TrustedSICCancelReason cancelReason)
        {
            await _trustedSICCancelLock.WaitAsync();

            var sharedTrustedSIC = SharedDataModel?.TrustedSICShareDataModel;

            try
            {
                // With no shared data there is no session to reply to, so this counts as done. The
                // finally block still stops the timer and releases the lock.
                if (sharedTrustedSIC == null)
                {
                    Logger.Error("CANCEL TRUSTED SIC SHARED DATA IS NULL");
                    return true;
                }

                ApplicationGuardState applicationGuardState = this.ApplicationGuardState;

                switch (applicationGuardState)
                {
                    case ApplicationGuardState.NONE:
                        Logger.Debug(
                            "CANCEL TRUSTED SIC NO ACTIVE SIGNING SESSION " +
                            $"STATE=[{sharedTrustedSIC.TrustedSICCurrentState}]");
                        return true;

                    // While the guard state says the session cannot be cancelled, nothing is
                    // changed or sent, and the caller gets false.
                    case ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE:
                        Logger.Debug(
                            "CANCEL TRUSTED SIC BLOCKED " +
                            $"STATE=[{sharedTrustedSIC.TrustedSICCurrentState}]");
                        return false;

                    case ApplicationGuardState.TRUSTED_SIC_CANCELABLE:
                        break;

                    // Any guard state not listed above is treated like a blocked cancel.
                    default:
                        return false;
                }

                // The client and request IDs are read before the state changes, so the error reply
                // goes to the pipe client that sent this request.
                Guid pipeClientId = sharedTrustedSIC.PipeClientId;
                string requestId = sharedTrustedSIC.RequestId;

                Logger.Debug(
                    $"CANCEL TRUSTED SIC SIGNING " +
                    $"STATE=[{sharedTrustedSIC.TrustedSICCurrentState}] " +
                    $"REQUEST_ID=[{requestId}]");

                // The state moves on before the reply is sent, so it has left the signing state
                // even if sending fails.
                sharedTrustedSIC.TrustedSICCurrentState =
                    TrustedSICCurrentState.WEBVIEW_MANAGEMENT;

                try
                {
                    // The constant 1 only gives the switch a value; the guards choose the result.
                    // TIMEOUT maps to SIGN_TIMEOUT and every other reason maps to SIGN_REJECTED.
                    var vcspErrorCode = 1 switch
                    {
                        _ when cancelReason == TrustedSICCancelReason.TIMEOUT
                            => PipeServer.Handle.VCSP.VcspKspErrorCode.SIGN_TIMEOUT,

                        _ => PipeServer.Handle.VCSP.VcspKspErrorCode.SIGN_REJECTED
                    };

                    // The localized message follows the same rule: expired for TIMEOUT, rejected
                    // for anything else.
                    var errorMessage = 1 switch
                    {
                        _ when cancelReason == TrustedSICCancelReason.TIMEOUT
                            => GPALanguagesHelper.Instance
                                .Text["MsgBoxSignExpired"],

                        _ => GPALanguagesHelper.Instance
                                .Text["MsgBoxSignRejected"]
                    };

                    await PipeServer.Handle.VCSP
                        .VcspKspResponseSender
                        .SendErrorAsync(
                            pipeClientId,
                            requestId,
                            vcspErrorCode,
                            errorMessage);
                }
                catch (Exception exSend)
                {
                    // A failed send is only logged. The method still returns true because the
                    // local session has already been ended.
                    Logger.Error(
                        "SEND TRUSTED SIC CANCEL RESPONSE FAILED",
                        exSend);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
            finally
            {
                // Runs on every path, early returns included, so the timeout cannot fire again and
                // the countdown shows zero after any cancel attempt.
                _trustedSICTimeoutService.Stop();

                if (sharedTrustedSIC != null)
                {
                    sharedTrustedSIC.IsTrustedSICCountdownRunning = false;
                }

                if (sharedTrustedSIC != null)
                {
                    sharedTrustedSIC.UpdateTrustedSICCountdown(0);
                }

                _trustedSICCancelLock.Release();
            }
        }

        /// <summary>
        /// The request lock lets only one pipe request at a time fill the shared data, so a second
        /// request cannot overwrite fields while the first is being shown.
        /// </summary>
        private async Task TrustedSICAppApiGetDataToBeSignByPipeAsync(
            System.Guid clientId, string request)
        {
            await _trustedSICRequestLock.WaitAsync();

            PipeServer.Payload.Request.Vcsp.VCSPKspRequest kspRequest = null;

            try
            {
                string credentialId;

                // With no payload there is no request ID to reply to, so the method returns
                // without sending anything.
                if (string.IsNullOrWhiteSpace(request))
                {
                    Logger.Warn("TRUSTED SIC PIPE REQUEST IS NULL OR EMPTY");
                    return;
                }

                // Malformed JSON makes the deserializer throw. The catch block then finds
                // kspRequest still null and sends no reply.
                kspRequest = JsonConvert.DeserializeObject<
                    PipeServer.Payload.Request.Vcsp.VCSPKspRequest>(request);

                if (kspRequest == null)
                {
                    Logger.Warn("INVALID TRUSTED SIC PIPE REQUEST");
                    return;
                }

                // From here on the request ID is known, so every failure replies to the client
                // with INTERNAL_ERROR rather than leaving it waiting.
                if (GPAMainViewModel.SharedCurrentViewModel
                    is not GPAMainCertViewModel mainViewModel)
                {
                    Logger.Error(
                        "GPAMainViewModel.SharedCurrentViewModel " +
                        "is not GPAMainCertViewModel");

                    await PipeServer.Handle.VCSP
                        .VcspKspResponseSender
                        .SendErrorAsync(
                            clientId,
                            kspRequest.RequestId,
                            PipeServer.Handle.VCSP.VcspKspErrorCode.INTERNAL_ERROR,
                            string.Empty);

                    return;
                }

                var sharedData =
                    SharedDataModel?.TrustedSICShareDataModel;

                if (sharedData == null)
                {
                    Logger.Error("TRUSTED SIC SHARED DATA IS NULL");

                    await PipeServer.Handle.VCSP
                        .VcspKspResponseSender
                        .SendErrorAsync(
                            clientId,
                            kspRequest.RequestId,
                            PipeServer.Handle.VCSP.VcspKspErrorCode.INTERNAL_ERROR,
                            string.Empty);

                    return;
                }

                await GPAHelper.ShowLoadingAsync();

                // Short pause after the loading overlay is shown, before the work that follows.
                await Task.Delay(100);

                var vcspConfig =
                    GPAVCSPHelper.Instance.LoadConfig();

                // Finds the credential whose stored container equals the request's container,
                // ignoring case, so "ABC" matches "abc". An empty container on either side, or no
                // match, leaves credentialId as an empty string.
                credentialId =
                    vcspConfig?.certStorage
                        ?.FirstOrDefault(c =>
                            !string.IsNullOrEmpty(kspRequest.Container) &&
                            !string.IsNullOrEmpty(c.container) &&
                            string.Equals(
                                kspRequest.Container,
                                c.container,
                                StringComparison.OrdinalIgnoreCase))
                        ?.credentialId
                    ?? string.Empty;

                // An empty credentialId never matches, so the local certificate is then null and
                // SelectedCertTitle below becomes empty.
                var selectedLocalCert =

                SharedDataModel?.Certificates
                     ?.FirstOrDefault(c =>
                         !string.IsNullOrEmpty(credentialId) &&
                         !string.IsNullOrEmpty(c.CredentialId) &&
                         c.CredentialId.Equals(
                             credentialId,
                             StringComparison.OrdinalIgnoreCase));

                sharedData.PipeClientId = clientId;
                sharedData.SourceAppName = kspRequest.AppName;
                sharedData.RequestId = kspRequest.RequestId;
                sharedData.CredentialId = credentialId;
                sharedData.HashDataToBeSign = kspRequest.HashValue;
                sharedData.Alorithm = kspRequest.Algorithm;
                sharedData.HashAlorithm = kspRequest.HashAlgorithm;
                // The transaction code reuses the request ID from the pipe request.
                sharedData.TransactionCode = kspRequest.RequestId;
                sharedData.SelectedCertTitle = selectedLocalCert == null
                    ? string.Empty
                    : $"{selectedLocalCert.IssuedTo} - {selectedLocalCert.IssuerBy}";

                string serverTime = await GPAHelper.GetServerTimeAndParseGMT7(
                    GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                    GPAHelperEnum.DateTimeDelimiter.Slash);

                sharedData.RequestTime = serverTime;

                // Runs only after every shared field and the server time are set, because the
                // sign-info command reads them from the shared data model.
                await this.TrustedSICSignInfoCommand.ExecuteAsync(null);

                Application.Current.Dispatcher.Invoke(() => GPAHelper.WindowFocus(true));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                // A reply needs the request ID, so the client is only told of the error once the
                // request has been parsed.
                if (kspRequest != null)
                {
                    try
                    {
                        await PipeServer.Handle.VCSP
                            .VcspKspResponseSender
                            .SendErrorAsync(
                                clientId,
                                kspRequest.RequestId,
                                PipeServer.Handle.VCSP.VcspKspErrorCode.INTERNAL_ERROR,
                                string.Empty);
                    }
                    catch (Exception exSend)
                    {
                        Logger.Error(exSend);
                    }
                }
            }
            finally
            {
                // The lock is released before the loading overlay is closed. The overlay is closed
                // even on early returns that happen before it was shown.
                _trustedSICRequestLock.Release();

                await GPAHelper.CloseLoadingAsync();
            }
        }
    }
}
