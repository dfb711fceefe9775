/*
 * A dialog view model that runs a five-minute countdown alongside an optional background job, and
 * closes the dialog when either one finishes. Each constructor starts the countdown at once, and a
 * single CancellationTokenSource is shared by the countdown loop, the background job, Cancel and
 * Dispose. For the two account-update message types, it asks the OAuth receiver to update the user
 * automatically and then checks the status every three seconds. A successful update sends a true
 * result message and then OnProcessCompleted. A failed update or a timeout shows a tray hint and
 * closes the dialog, and a failed update also sends a false result message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.Keycloak;
using ValleVia.API.Response.Normal.Keycloak;
using ValleVia.Configurations.OAuth;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs.Certificate;
using log4net;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;

namespace ValleVia.ViewModels.Dialogs.Setting.Personal
{
    public partial class GPAAuthenShareDataSettingViewModel : GPABaseDialogViewModel
    {
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Countdown length in one-second steps, so 300 gives about five minutes before the timeout
        /// branch runs.
        /// </summary>
        private readonly int _timeoutSeconds = 300;

        [ObservableProperty]
        private GPADialogActionCertSharedDataModel _dialogAddCertSharedDataModel;
        
        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        private CancellationTokenSource _cts;
        private MessageType _messageType = MessageType.NONE;
        /// <summary>
        /// The logger is named after this type's name with its namespace removed.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAuthenShareDataSettingViewModel)));

        public Action CloseAction { get; set; }

        /// <summary>
        /// Icon names are read from the enum descriptions for the view to bind to.
        /// </summary>
        public string VNeIDSVGLogoName { get; set; } = SvgIconName.VNeID.GetDescription();
        public string MIDSVGLogoName { get; set; } = SvgIconName.LOGO_MID.GetDescription();
        
        //Countdown 
        [ObservableProperty]
        private int _remainingSeconds;
        /// <summary>
        /// Formats the remaining seconds as minutes and seconds; for example 300 gives "05:00" and
        /// 65 gives "01:05".
        /// </summary>
        public string RemainingTimeFormatted => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");
        public string TimerSVGLogoName { get; set; } = SvgIconName.TIMER.GetDescription();
        
        /// <summary>
        /// This hook is generated for the RemainingSeconds property, so the computed text above is
        /// re-announced whenever the countdown value changes.
        /// </summary>
        partial void OnRemainingSecondsChanged(int value)
        {
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }

        public GPAAuthenShareDataSettingViewModel(GPANavigationService navigationService, MessageType messageType)
        {
            _navigationService = navigationService;
            _messageType = messageType;
            // Starts while the chained constructor has not yet run its body, so
            // DialogAddCertSharedDataModel is still null at this point.
            StartCountdownAsync();
        }

        /// <summary>
        /// Because of the chained constructor, AuthSharedDataModel stays null on this path, and any
        /// update request would carry a null personal number.
        /// </summary>
        public GPAAuthenShareDataSettingViewModel(GPANavigationService navigationService, GPADialogActionCertSharedDataModel sharedDataModel, MessageType messageType) : this(navigationService, messageType)
        {
            DialogAddCertSharedDataModel = sharedDataModel;
        } 
        
        /// <summary>
        /// The auth model is assigned before the countdown starts, so the background update task
        /// can read the account from it.
        /// </summary>
        public GPAAuthenShareDataSettingViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel authSharedDataModel, MessageType messageType)
        {
            _navigationService = navigationService;
            _messageType = messageType;
            AuthSharedDataModel = authSharedDataModel;
            StartCountdownAsync();
        }

        [RelayCommand]
        public void Cancel()
        {
            try
            {
                // The null-conditional comparison is true only when a source exists and has not
                // been cancelled. The denial hint and cancel are skipped after completion or
                // Dispose, but the dialog still closes.
                if (_cts?.IsCancellationRequested == false)
                {
                    Logger.Warn($"{">>> USER CANCELED AUTHENTICATION DIALOG"}");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestUserDenied"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    _cts?.Cancel();
                }
                CloseAction?.Invoke();
            }
            catch(Exception ex) { Logger.Error(ex); }
        }

        /// <summary>
        /// It is async void and not awaited by the constructors, so every exception must be caught
        /// inside; the catch blocks and finally below do this.
        /// </summary>
        private async void StartCountdownAsync()
        {
            // It replaces any previous source, and later cancellation reaches both child tasks
            // through the token taken here.
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;

            try
            {
                Logger.Debug($"{$">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS"}");

                // Task đếm ngược
                var countdownTask = Task.Run(async () =>
                {
                    for (int i = _timeoutSeconds; i > 0; i--)
                    {
                        // It checks before each tick, so Cancel or Dispose stops the countdown
                        // within one second or at once through the cancellable delay.
                        token.ThrowIfCancellationRequested();

                        // The countdown value is set from the thread-pool task, not from the
                        // caller's thread.
                        RemainingSeconds = i;

                        await Task.Delay(1000, token);
                    }
                }, token);

                Task<bool> updateUserTask = null;
                string msgErr = GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserFailed"];
                string lasetErrrorPolling = string.Empty;
                // Only these two message types start the update job; for other types only the
                // countdown runs, and the outcome is either a timeout or a cancel.
                if (_messageType == MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER || _messageType == MessageType.EDIT_PERSONAL_ACCOUNT)
                {
                    updateUserTask = Task.Run(async () =>
                    {
                        token.ThrowIfCancellationRequested();

                        // The first request starts the update for the current account's personal
                        // number. A null or unsuccessful reply ends the job with false before any
                        // polling.
                        var firstResp = await GPAOAuth2ReceiverV2.Instance.AutoUpdateUserAsync(new GPAKeycloakCheckUserObj() { CitizenPid = AuthSharedDataModel?.CurrentAccount?.PersonalNumber, Mode="POSTBACK"  });
                        if (firstResp == null || !firstResp.IsSuccess)
                        {
                            if (!string.IsNullOrEmpty(firstResp?.ErrorDescription))
                            {
                                msgErr = firstResp.ErrorDescription;
                            }
                            return false;
                        }

                        // Bắt đầu polling tiếp
                        
                        while (true)
                        {
                            token.ThrowIfCancellationRequested();

                            // Each poll waits three seconds with the token, so on the full
                            // 300-second countdown there are roughly a hundred polls at most
                            // before the timeout wins.
                            await Task.Delay(3000, token); // Đợi 3s trước khi check

                            GPAKeycloakAutoUpdateCitizenDataResp statusResp = await GPAOAuth2ReceiverV2.Instance.GetStatusAutoUpdateUserAsync();
                            if (statusResp == null || !statusResp.IsSuccess)
                            {
                                if(!string.IsNullOrEmpty(statusResp?.ErrorDescription))
                                {
                                    msgErr = statusResp.ErrorDescription;
                                }
                                return false;
                            }

                            // The status is upper-cased so the match below ignores case. An empty
                            // status is treated as a failure.
                            string status = statusResp.Status?.ToUpper();
                            if (string.IsNullOrEmpty(status))
                            {
                                if (!string.IsNullOrEmpty(statusResp?.ErrorDescription))
                                {
                                    msgErr = statusResp.ErrorDescription;
                                }
                                return false;
                            }
                            // It is captured by the outer method, so the last LastError seen is
                            // still readable after the task returns false.
                            lasetErrrorPolling = statusResp.LastError;

                            token.ThrowIfCancellationRequested();


                            // SUCCESS returns true. PENDING breaks out of the switch only, so the
                            // loop polls again. FAILED and any other status log and return false;
                            // the order of the case labels has no effect.
                            switch (status)
                            {
                                case "SUCCESS":
                                    return true;
                                case "FAILED":
                                    Logger.Error($"UPDATE USER STATUS {status} - LAST ERR {lasetErrrorPolling}");
                                    return false;
                                default:
                                    Logger.Error($"UPDATE USER STATUS {status} - LAST ERR {lasetErrrorPolling}");
                                    return false;
                                case "PENDING":

                                    break;
                            }
                        }
                    }, token);
                }
                // Đợi trước 3s (để cho CountdownTask chạy)
                await Task.Delay(3000);

                // After an uncancellable three-second pause, the first task to finish is taken. An
                // exception thrown by the update task is rethrown by the await below and handled
                // by the general catch.
                var completed = updateUserTask == null
                        ? await Task.WhenAny(countdownTask)
                        : await Task.WhenAny(countdownTask, updateUserTask);
                // If Cancel or Dispose fired while waiting, this throws, and no result branch
                // runs.
                token.ThrowIfCancellationRequested();
                
                if (completed == updateUserTask)
                {
                    bool isUpdated = await updateUserTask;
                    if (isUpdated == false)
                    {
                        // A REJECTED last error shows the share-denied hint. Any other non-empty
                        // value, or none at all, shows the generic update-failed hint. Every path
                        // sends a false result and closes.
                        if (!string.IsNullOrEmpty(lasetErrrorPolling))
                        {
                            switch (lasetErrrorPolling.ToUpper())
                            {
                                case "REJECTED":
                                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxShareInfoUserDenied"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(_messageType, false));
                                    CloseAction?.Invoke();
                                    break;
                                default:
                                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(_messageType, false));
                                    CloseAction?.Invoke();
                                    break;
                            }
                        }
                        else
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(_messageType, false));
                            CloseAction?.Invoke();
                        }
                    }
                    else
                    {
                        // The true result goes through the weak-reference messenger before
                        // OnProcessCompleted sends its own strong-reference message.
                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(_messageType, true));
                        // The source is not yet cancelled here, because the finally has not run,
                        // so the guard in OnProcessCompleted passes.
                        OnProcessCompleted();
                        await Task.Delay(100);
                        await GPAHelper.ShowLoadingAsync(0);
                    }
                }
                else if (completed == countdownTask)
                {
                    Logger.Warn($"{">>> TIMEOUT REACHED WITHOUT COMPLETION"}");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestTimeout"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);

                    CloseAction?.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
                // This also catches the TaskCanceledException raised by the cancellable delays.
                Logger.Debug($"{">>> TASK WAS CANCELLED (USER ACTION OR COMPLETED)"}");
            }
            catch (Exception ex)
            {
                Logger.Error($"COUNTDOWN FAILED {ex.Message}");
                CloseAction?.Invoke();
            }
            finally
            {
                // Cancelling here stops whichever task lost the race, such as the countdown after
                // a success. It is skipped if Dispose already set the source to null.
                if (_cts?.IsCancellationRequested == false)
                    _cts.Cancel();
            }
        }


        /// <summary>
        /// It runs its body only once per source, because it cancels the source it checks. It shows
        /// the success hint, sends a strong-reference message for the two update types, and closes
        /// the dialog.
        /// </summary>
        public void OnProcessCompleted()
        {
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug($"{">>> PROCESS COMPLETED BEFORE TIMEOUT"}");
                _cts?.Cancel();

                bool isSuccess = true;
                
                if (isSuccess)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserSuccess"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info, 5000);

                    switch (_messageType)
                    {
                        case MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER:
                            // The message carries a new empty object, while the edit case below
                            // carries the auth model when one is set.
                            StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.LOGIN_SSO_ADDITIONAL_ID_CARD_NUMBER, new object()));
                            break;
                        case MessageType.SIGN_UP_READ_CARD:
                            break;
                        case MessageType.EDIT_PERSONAL_ACCOUNT:
                            StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.EDIT_PERSONAL_ACCOUNT, AuthSharedDataModel ?? new object()));
                            break;
                    }
                }
                else
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxUpdateUserFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                }

                CloseAction?.Invoke();
            }
        }
        /// <summary>
        /// It repeats the timeout branch's steps: a warning log, a tray hint and closing the
        /// dialog.
        /// </summary>
        private void OnTimeout()
        {
            Logger.Warn($"{">>> TIMEOUT REACHED WITHOUT COMPLETION"}");
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestTimeout"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);

            CloseAction?.Invoke();
        }

        /// <summary>
        /// It cancels before disposing so the running tasks observe cancellation, then sets the
        /// field to null so that Cancel, OnProcessCompleted and the countdown's finally all skip it
        /// afterward.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (_cts != null)
                {
                    Logger.Debug($"{">>> DISPOSING CANCELING COUNTDOWN..."}");
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null; // giúp rõ ràng hơn về lifecycle
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED", ex);
            }
            finally
            {
                // This is in the finally block, so the base class still disposes even if
                // cancelling throws.
                base.Dispose();
            }
        }
    }
}
