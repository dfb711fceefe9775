/*
 * Drives a certificate-registration dialog: it runs the register and finish-register workflow
 * calls in the background, races them against a one-second countdown, then shows a tray balloon
 * and closes the dialog. The constructor picks the bank and CA image from the shared data model,
 * sets the localized titles, subscribes to language changes and starts the countdown. Cancel,
 * Dispose, OnProcessCompleted and the countdown's own finally block all use the shared _cts. Once
 * _cts is cancelled, the countdown stops and later callers skip their user-facing messages.
 */
using Wpf.Ui.Markup;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Services;
using ValleVia.Helpers;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.ViewModels.Bases;
using ValleVia.Models.Dialogs.Certificate;
using static ValleVia.Enums.GPAGUIEnum;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.Models.Payment;

namespace ValleVia.ViewModels.Dialogs.Certificate
{
    public partial class GPAAuthenCertViewModel : GPABaseDialogViewModel
    {
        private readonly log4net.ILog Logger;
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Supplies the selected provider, package, bank list and action name that the other
        /// members read.
        /// </summary>
        [ObservableProperty]
        private GPADialogActionCertSharedDataModel _dialogAddCertSharedDataModel;
        [ObservableProperty]
        private GPAPaymentInformations _selectedBank;
        [ObservableProperty]
        private string _imgCAPath;
        [ObservableProperty]
        public string _authTitle;
        [ObservableProperty]
        public string _authSubTitle;

        /// <summary>
        /// Invoked by every path that ends the dialog, and may run more than once for one dialog.
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// Only Cancel invokes this, always with DialogResultType.CANCEL.
        /// </summary>
        public Action<DialogResultType>? OnCloseResult { get; set; }
        /// <summary>
        /// Set from the register response before the finish call, so it can hold a session id even
        /// when the finish call then fails; otherwise it stays empty.
        /// </summary>
        public string SessionIdAddCert { get; private set; } = string.Empty;

        /// <summary>
        /// Created by StartCountdownAsync; a cancelled token doubles as the flag that the dialog
        /// has already finished.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly int _timeoutSeconds;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RemainingTimeFormatted))]
        private int _remainingSeconds;


        public string RemainingTimeFormatted
        {
            // Renders as minutes and seconds, e.g. 330 becomes "05:30"; before the first tick
            // RemainingSeconds is 0, so it shows "00:00".
            get => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");
        }


        public GPAAuthenCertViewModel(GPANavigationService navigationService, GPADialogActionCertSharedDataModel sharedDataModel)
        {
            Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAuthenCertViewModel)));
            // The registration waits as long as its finish call may take (330 s).
            _timeoutSeconds = 330;
            _navigationService = navigationService;
            DialogAddCertSharedDataModel = sharedDataModel;
            // A null model or null BankInfo yields null, but an empty BankInfo makes First()
            // throw.
            SelectedBank = DialogAddCertSharedDataModel?.BankInfo?.First();
            if (DialogAddCertSharedDataModel?.SelectedCertificateProvider != null)
            {
                string certName = string.Empty;
                certName = DialogAddCertSharedDataModel?.SelectedCertificateProvider.Name;
                if (!string.IsNullOrEmpty(certName))
                {
                    certName = certName.ToUpper();
                    // Matching is case-insensitive because both sides are upper-cased, and it
                    // tests whether a key is contained in the name. The loop never breaks, so the
                    // last matching entry wins; with no match, ImgCAPath stays null.
                    foreach (var item in GPAConstants.Assets.CAImages)
                    {
                        string key = item.Key.ToUpper();

                        if (certName.Contains(key))
                        {
                            ImgCAPath = item.Value;
                        }
                    }
                }
            }
            // Titles are set before subscribing, and the countdown is started last; being async
            // void, it keeps running after the constructor returns.
            InitilizeText();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            StartCountdownAsync();

        }

        [RelayCommand]
        public async Task Cancel()
        {
            try
            {
                // True only when _cts exists and is not yet cancelled, so the denial hint appears
                // at most once and not after the countdown has ended. With a null _cts the dialog
                // still closes.
                if (_cts?.IsCancellationRequested == false)
                {
                    Logger.Warn($">>> USER CANCELED AUTHENTICATION DIALOG");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestUserDenied"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    _cts?.Cancel();

                }
                OnCloseResult?.Invoke(DialogResultType.CANCEL);
                CloseAction?.Invoke();
                await GPAHelper.CloseLoadingAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Exceptions cannot reach a caller, so every outcome is handled here: success, failure,
        /// timeout and cancellation each end in a balloon, a close, or both.
        /// </summary>
        private async void StartCountdownAsync()
        {
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                // Counts 330 down to 1, so the last value shown is 1, never 0. Cancelling the
                // token makes Task.Delay throw and ends this task.
                Task countdownTask = Task.Run(async () =>
                {
                    for (int i = _timeoutSeconds; i > 0; i--)
                    {
                        token.ThrowIfCancellationRequested();

                        RemainingSeconds = i;

                        await Task.Delay(1000, token);
                    }
                }, token);

                // Default failure text, used when the register call fails or the finish call fails
                // without a more specific message.
                string msgErr = GPALanguagesHelper.Instance.Text["MsgBoxAddCertFailed"];

                Task<bool> updateUserTask = Task.Run(async () => {
                    token.ThrowIfCancellationRequested();
                    // A null or unsuccessful register response returns false before the finish
                    // call is made.
                    GPAWorkflowRegisterCertDataResp registerCertResp = await API.GPAAPIManagement.Workflow.Instance.RegisterCertificateAsync();
                    if (registerCertResp == null || !registerCertResp.IsSuccess)
                        return false;
                    SessionIdAddCert = registerCertResp.SessionId;
                    // Missing provider or profile names are sent as empty strings.
                    GPAWorkflowRegisterCertDataResp finishRegisterCertResp = await API.GPAAPIManagement.Workflow.Instance.FinishRegisterCertificateAsync(
                            new GPAWorkflowFinishRegisterCertDataReq()
                            {
                                SessionId = registerCertResp.SessionId,
                                OperationMode = "S",
                                IssuingProvider = DialogAddCertSharedDataModel?.SelectedCertificateProvider?.Name ?? string.Empty,
                                CertProfile = DialogAddCertSharedDataModel?.SelectedCertificatePackage?.CertificateProfile?.Name ?? string.Empty
                            });
                    if (!finishRegisterCertResp.IsSuccess)
                    {
                        // With an expired refresh token or a lost connection, the default message
                        // is kept. Otherwise the denied error code selects the user-denied text,
                        // and any other code uses the server message when it is non-empty.
                        if (!finishRegisterCertResp.IsExpiredRefreshToken && !finishRegisterCertResp.IsDisconnectedInternet)
                        {
                            if (GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_ADD_CERT_DENIED.Equals(finishRegisterCertResp.ErrorCode))
                            {
                                msgErr = GPALanguagesHelper.Instance.Text["MsgBoxAddCertUserDenied"];
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(finishRegisterCertResp.Message))
                                {
                                    msgErr = finishRegisterCertResp.Message;
                                }
                            }
                        }
                        return false;
                    }
                    return true;
                }, token);

                // This delay ignores the token, so the dialog always stays open at least 3 s
                // before either result is acted on.
                await Task.Delay(3000);
                Task completed;
                if (updateUserTask == null)
                    completed = await Task.WhenAny(countdownTask);
                else 
                    completed = await Task.WhenAny(countdownTask, updateUserTask);
                // If Cancel or Dispose cancelled the token meanwhile, this throws, and neither
                // result nor timeout is shown.
                token.ThrowIfCancellationRequested();

                // WhenAny returns whichever task finished first. If the workflow task faulted,
                // awaiting it rethrows into the general handler below, which closes the dialog.
                if (completed == updateUserTask)
                {
                    bool isRegisterCert = await updateUserTask;
                    if (!isRegisterCert)
                    {
                        GPAHelper.ShowHintSystemtray(msgErr,
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error,
                        5000);
                        CloseAction?.Invoke();
                        return;
                    }
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAddCertSuccess"],
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info,
                        5000);
                    CloseAction?.Invoke();
                    // The dialog is closed first and the ADDED_CERTIFICATE message is sent one
                    // second later, to any recipients registered with the default messenger.
                    await Task.Delay(1000);
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ADDED_CERTIFICATE, new object()));
                    return;
                }

                if (completed == countdownTask)
                {
                    Logger.Warn($">>> TIMEOUT REACHED WITHOUT COMPLETION");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestTimeout"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    CloseAction?.Invoke();
                    return;
                }
            }
            catch (TaskCanceledException ex)
            {
                // Unlike the general handler, this path does not call CloseAction.
                Logger.Error($">>> TASK WAS CANCELLED (USER ACTION OR COMPLETED)");
            }
            catch (Exception ex)
            {
                Logger.Error("COUNTDOWN FAILED " + ex.Message);
                // Closes the dialog so a failed countdown does not leave it open.
                CloseAction?.Invoke();
            }
            finally { if (!_cts.IsCancellationRequested) _cts.Cancel(); }
        }
        public void OnProcessCompleted()
        {
            // Only the first caller to find _cts uncancelled shows a result; after the countdown
            // ends or Cancel runs, this does nothing.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug($">>> PROCESS COMPLETED BEFORE TIMEOUT");

                _cts?.Cancel();

                Random rnd = new ();
                bool isSuccess = rnd.Next(0, 3) <= 1;  
                if (isSuccess)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAddCertSuccess"],
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info,
                        5000);
                }
                else
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAddCertFailed"],
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error,
                        5000);
                }
                CloseAction?.Invoke();
            }
        }

        private void OnTimeout()
        {
            Logger.Warn($">>> TIMEOUT REACHED WITHOUT COMPLETION");
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestTimeout"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Unsubscribing matters because the language service is a shared instance whose event
        /// would otherwise keep this view model reachable. Setting _cts to null makes later Cancel
        /// calls skip the denial hint.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
                if (_cts != null)
                {
                    Logger.Debug($">>> DISPOSING CANCELING COUNTDOWN...");
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED", ex);
            }
            finally { base.Dispose(); }
        }
        /// <summary>
        /// Re-applies the localized titles when the language changes; errors are only logged, so
        /// the dialog keeps its old text.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitilizeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void InitilizeText()
        {
            try
            {
                // With no shared data model the titles stay unset.
                if (DialogAddCertSharedDataModel != null)
                {
                    // An ActionName that cannot be parsed, case-insensitively, falls back to enum
                    // value 0. Only ADD sets the titles, so any other action leaves them
                    // as they were.
                    CertificateAction actionType = Enum.TryParse<CertificateAction>(DialogAddCertSharedDataModel.ActionName, true, out var result) ? result : 0;
                    switch (actionType)
                    {
                        case CertificateAction.ADD:
                            AuthTitle = GPALanguagesHelper.Instance.Text["AuthenticationAddCertContent"];
                            AuthSubTitle = GPALanguagesHelper.Instance.Text["AuthenticationAddCertTitleContent"];
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
