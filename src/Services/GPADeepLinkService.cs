using ValleVia.Configurations.Api;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using GPAEnum = ValleVia.Enums.GPAServiceEnum;
using GPAHelper = ValleVia.Helpers.GPAHelper;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Tasks;

namespace ValleVia.Services
{
    /// <summary>
    /// Provides functionality for deep link communication between GPA processes using named pipes.
    /// 
    /// This static service acts as a bridge between processes, allowing one GPA instance
    /// to send deeplink callback from SIC to another instance of GPA.
    /// 
    /// Implementation:
    /// - Uses named pipe "GPA_PIPE" for communication
    /// - Pipe server runs in background and listens for callbacks  
    /// - Client can send callback to existing server
    /// - Handles UI thread marshaling for callback execution
    /// </summary>
    public static class GPADeepLinkService
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADeepLinkService)));

        /// <summary>
        /// Both sides must use this same name; the server in StartPipeServer and the client in
        /// SendCallbackToMainInstance meet only through it.
        /// </summary>
        private const string PIPE_NAME = "GPA_PIPE";
        private const string PREFIX_LOG = "[CALLBACK RECEIVED]";
        /// <summary>
        /// Non-null exactly while an exit callback is expected; every read and write of it goes
        /// through _trustedSICExitLock because the pipe loop and the login flow run on different
        /// threads.
        /// </summary>
        private static TaskCompletionSource<bool>? _trustedSICExitTcs;
        private static readonly object _trustedSICExitLock = new();
        /// <summary>
        /// Single-slot waiter: registering again replaces the previous one, which is then never
        /// completed.
        /// </summary>
        private static TaskCompletionSource<(string? code, string? state)>? _tcs;

        private static Action<string, string>? _onCallback;

        public static void RegisterWaiter(TaskCompletionSource<(string? code, string? state)> tcs)
        {
            _tcs = tcs;
        }
        public static void RegisterHandler(Action<string, string> handler)
        {
            _onCallback = handler;
        }

        /// <summary>
        /// Both the waiter and the handler are one-shot: each is cleared after the first callback,
        /// so a later callback reaches neither unless it is registered again.
        /// </summary>
        public static void RaiseCallback(string? code, string? state)
        {
            _tcs?.TrySetResult((code, state));
            _tcs = null;

            _onCallback?.Invoke(code, state);
            _onCallback = null;
        }

        /// <summary>
        /// Starts named pipe server to listen for deeplink callbacks from other processes.
        /// Must be called once at instance startup.
        /// 
        /// This method starts background task that:
        /// - Waits for deeplink callback from SIC processes
        /// - Receives protocol URL for processing
        /// - Continues listening for further callbacks
        /// </summary>
        public static void StartPipeServer()
        {
            // Runs for the life of the process on a pool thread; the loop never exits, so this
            // must be started only once or a second server will fail to open the single-instance
            // pipe.
            Task.Run(async () =>
            {
                // Suppresses repeated logging while the same failure keeps recurring in the tight
                // loop; it resets after any successful read so a new failure is logged again.
                bool hasLoggedError = false;

                while (true)
                {
                    try
                    {
                        // maxNumberOfServerInstances is 1 and the stream is disposed each pass, so
                        // only one client is served at a time and later clients retry against the
                        // next instance.
                        using var server =
                            new NamedPipeServerStream(PIPE_NAME, PipeDirection.In, 1,
                                PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly);

                        // Blocking wait inside Task.Run; it ties up one pool thread rather than
                        // the UI thread.
                        server.WaitForConnection();

                        using var reader = new StreamReader(server);

                        // Only the first line is read; the sender writes the URL followed by a
                        // newline, so anything after it is ignored.
                        var url = reader.ReadLine();
                        if (!string.IsNullOrEmpty(url))
                        {
                            // HandleProtocolUrl touches view models, messengers and the tray icon,
                            // so it is run synchronously on the UI thread; the pipe loop stays
                            // blocked until it returns.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                HandleProtocolUrl(url);
                            });
                        }
                        hasLoggedError = false;
                    }
                    catch (Exception ex)
                    {
                        if (!hasLoggedError)
                        {
                            Logger.Error(ex);
                            hasLoggedError = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Sends callback URL to already running GPA instance via named pipe.
        /// 
        /// This method is used by SIC processes to pass deeplink callbacks
        /// to the main GPA application instance.
        /// 
        /// Connection timeout is set to 500ms to avoid blocking.
        /// Connection errors (server may not be running) are logged as warnings.
        /// </summary>
        public static void SendCallbackToMainInstance(string url)
        {
            try
            {
                using var client =
                    new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out,
                        PipeOptions.CurrentUserOnly);

                // Connect(500) throws TimeoutException after 500 ms when no server is listening;
                // that is caught below and only logged.
                client.Connect(500);

                using var writer = new StreamWriter(client);
                // The trailing newline is required because the server reads with ReadLine.
                writer.WriteLine(url);
                writer.Flush();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
        }

        /// <summary>
        /// Processes protocol URL and executes appropriate actions.
        /// 
        /// This method handles deeplink callbacks that start with the configured
        /// callback deep link, in the following format:
        /// CALLBACK_DEEP_LINK?code=ACTION_CODE&state=STATE&message=MESSAGE
        /// 
        /// Supported actions:
        /// 1. LOGIN_REQUIRED - request access token renewal
        /// 2. NOTIFICATION - display notification with state and message
        /// 3. Other codes - just focus window
        /// 
        /// URL parameters:
        /// - code: action code (LOGIN_REQUIRED|NOTIFICATION)
        /// - state: value state (INFO|WARN|ERROR|PREPARE_WEB_LOGIN|DEFAULT) for NOTIFICATION
        /// - message: Base64 encoded message text for NOTIFICATION
        /// </summary>
        /// <param name="url">Protocol URL to process</param>
        public static void HandleProtocolUrl(string url)
        {
            try
            {
                try
                {
                    // Links not starting with the configured callback prefix are dropped without
                    // raising callbacks or focusing the window.
                    if (!url.StartsWith(GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"])) return;
                
                    Uri uri = new Uri(url);
                    var query = HttpUtility.ParseQueryString(uri.Query);
                    var code = query["code"];
                    var state = query["state"];
                    var message = query["message"];
                
                    // Raised before the exit-callback check, so a registered login waiter or
                    // handler still receives the code and state even when the link is then
                    // consumed.
                    RaiseCallback(code, state);

                    Logger.Debug(
                     $"{PREFIX_LOG} code={code}, state={state}, message={message}");

                    //* Trusted SIC exit callback must be consumed even if UI is frozen
                    if (IsWaitingTrustedSICExitCallback)
                    {
                        Logger.Warn($"CONSUME DEEPLINK FOR TRUSTED SIC EXIT " +
                                    $"code=[{code}] state=[{state}]");

                        NotifyTrustedSICExitCallbackReceived();
                        return;
                    }

                    if (!string.IsNullOrEmpty(code))
                    {
                        // Normalised to upper case because the enum parse matches these names;
                        // unknown values fall back to DEFAULT.
                        code = code.ToUpper().Trim();
                    
                        if(!string.IsNullOrEmpty(state))
                        {
                            state = state.ToUpper().Trim();
                            // This first state parse only logs the current view model; the
                            // notification branch parses state again for its own use.
                            var deeplinkState = GPAHelper.ToEnum<GPAEnum.DeeplinkState>(state, GPAEnum.DeeplinkState.DEFAULT, true);

                            switch (deeplinkState)
                            {
                                case GPAEnum.DeeplinkState.PREPARE_WEB_LOGIN:
                                case GPAEnum.DeeplinkState.DEFAULT:
                                    Logger.Debug("DEEP LINK STATE  " +
                                        GPAMainViewModel.SharedCurrentViewModel?.GetType().Name);
                                    break;
                                default:
                                    break;
                            }
                        }

                        var codeAction = GPAHelper.ToEnum<GPAEnum.DeeplinkCodeAction>(code, GPAEnum.DeeplinkCodeAction.DEFAULT, true);
                        switch (codeAction)
                        {
                            case GPAEnum.DeeplinkCodeAction.LOGIN_REQUIRED:
                                {
                                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.ACCESS_TOKEN_RENEWAL, codeAction));
                                    break;
                                }
                            case GPAEnum.DeeplinkCodeAction.NOTIFICATION:
                                {
                                    // No notification is shown and no history refresh happens
                                    // while the login screen is active.
                                    if (GPAMainViewModel.SharedCurrentViewModel is GPAMainLoginViewModel)
                                        break;
                                    // History is refreshed only when the signing-history screen is
                                    // the one currently shown in the certificate area.
                                    if (GPAMainViewModel.SharedCurrentViewModel is GPAMainCertViewModel mainCertVM)
                                    {
                                        if (mainCertVM.CurrentScreenCert is GPAMainHistoryCertViewModel historyVM)
                                        {
                                            if(historyVM.CurrentScreenCert is GPASingingHistoryCertViewModel signingVM)
                                            {
                                                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.NEW_SIGNED_HISTORY, signingVM));
                                            }
                                        }
                                    }

                                    try
                                    {
                                        if (!string.IsNullOrEmpty(message))
                                        {
                                            // Throws FormatException for input that is not Base64;
                                            // that lands in the non-ArgumentException branch
                                            // below, which shows the raw message instead.
                                            byte[] buffer = Convert.FromBase64String(message);
                                            if (!string.IsNullOrEmpty(state))
                                            {
                                                state = state.ToUpper().Trim();
                                                var deeplinkState = GPAHelper.ToEnum<GPAEnum.DeeplinkState>(state, GPAEnum.DeeplinkState.DEFAULT, true);

                                                switch (deeplinkState)
                                                {
                                                    case GPAEnum.DeeplinkState.INFO:
                                                        GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Info, 5000);
                                                        // Only INFO counts as a signing success; it also
                                                        // refreshes the consumption history when that screen
                                                        // is shown.
                                                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SIGNED_FILE_SUCCESS, new Object()));
                                                        if (GPAMainViewModel.SharedCurrentViewModel is GPAMainCertViewModel mainVM)
                                                        {
                                                            if (mainVM.CurrentScreenCert is GPAMainHistoryCertViewModel historyVM)
                                                            {
                                                                if (historyVM.CurrentScreenCert is GPAConsumeHistoryViewModel consumeVM)
                                                                {
                                                                    WeakReferenceMessenger.Default.Send(
                                                                        new GPAMessageViewModelService(GPAMVVMEnum.MessageType.NEW_HISTORY_CONSUME, consumeVM));
                                                                }
                                                            }
                                                        }
                                                        break;
                                                    case GPAEnum.DeeplinkState.WARN:
                                                        GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Warning, 10000);
                                                        break;
                                                    case GPAEnum.DeeplinkState.ERROR:
                                                        GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Error, 10000);
                                                        break;
                                                    case GPAEnum.DeeplinkState.PREPARE_WEB_LOGIN:
                                                        break;
                                                    case GPAEnum.DeeplinkState.DEFAULT:
                                                        GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Info, 5000);
                                                        break;
                                                    default:
                                                        GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Info, 5000);
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Info, 5000);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An ArgumentException means decoding already succeeded
                                        // and the tray call failed, so the message is decoded
                                        // again and shown with plain Info settings.
                                        if (ex is ArgumentException)
                                        {
                                            if (!string.IsNullOrEmpty(message))
                                            {
                                                byte[] buffer = Convert.FromBase64String(message);
                                                GPAHelper.ShowHintSystemtray(Encoding.UTF8.GetString(buffer), BalloonIcon.Info, 5000);
                                            }
                                        } else
                                        {
                                            Logger.Warn(PREFIX_LOG + " MESSAGE NOT BASE64");
                                            if (!string.IsNullOrEmpty(message))
                                            {
                                                GPAHelper.ShowHintSystemtray(message, BalloonIcon.Info, 5000);
                                            }
                                        }
                                        
                                    }

                                    break;
                                }
                            default:
                                GPAHelper.WindowFocus(true);
                                break;
                        }
                    } else
                    {
                        GPAHelper.WindowFocus(true);
                    }
                }
                catch (Exception ex)
                {
                    // ArgumentException here usually comes from new Uri on a malformed link; the
                    // window is still focused so the user sees the agent.
                    if (ex is ArgumentException)
                    {
                        Logger.Warn(ex.Message);
                        GPAHelper.WindowFocus(true);
                    }
                    else
                    {
                        Logger.Error(ex);
                    }
                }
            }
            finally
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Indicates whether the application is currently waiting
        /// for a Trusted SIC exit callback.
        ///
        /// Returns true if a callback wait has been started and
        /// has not yet completed or been canceled.
        /// </summary>
        public static bool IsWaitingTrustedSICExitCallback
        {
            get
            {
                lock (_trustedSICExitLock)
                {
                    return _trustedSICExitTcs != null;
                }
            }
        }

        /// <summary>
        /// Starts waiting for a Trusted SIC exit callback.
        ///
        /// Creates an internal completion source that represents
        /// the expectation of a callback event. The callback may
        /// be received through deeplink or named pipe and does not
        /// execute any additional application logic.
        /// </summary>
        public static void BeginWaitTrustedSICExitCallback()
        {
            lock (_trustedSICExitLock)
            {
                // RunContinuationsAsynchronously keeps the awaiting login flow from running inline
                // inside the lock or on the pipe handler's thread. Calling this again replaces any
                // earlier source without completing it.
                _trustedSICExitTcs =
                    new TaskCompletionSource<bool>(
                        TaskCreationOptions.RunContinuationsAsynchronously);
            }

            Logger.Debug("TRUSTED SIC EXIT CALLBACK WAIT STARTED");
        }

        /// <summary>
        /// Signals that a Trusted SIC exit callback has been received.
        ///
        /// Completes the waiting operation associated with the
        /// callback and transfers execution control back to
        /// the awaiting task if one is present.
        /// </summary>
        public static void NotifyTrustedSICExitCallbackReceived()
        {
            lock (_trustedSICExitLock)
            {
                // A callback with no active wait is ignored; the source is left in place so
                // WaitTrustedSICExitCallbackAsync can still read the result and clear it.
                if (_trustedSICExitTcs == null)
                    return;

                Logger.Debug("TRUSTED SIC EXIT CALLBACK RECEIVED");
                _trustedSICExitTcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// Cancels an active wait for a Trusted SIC exit callback.
        ///
        /// Completes the waiting operation with a canceled result
        /// and releases the internal callback state.
        /// </summary>
        public static void CancelWaitTrustedSICExitCallback()
        {
            lock (_trustedSICExitLock)
            {
                // Completing with false makes a pending WaitTrustedSICExitCallbackAsync return
                // false instead of timing out.
                _trustedSICExitTcs?.TrySetResult(false);
                _trustedSICExitTcs = null;
            }
        }

        /// <summary>
        /// Waits asynchronously for a Trusted SIC exit callback.
        ///
        /// Returns true if the callback is received within the
        /// specified timeout. Returns false if the operation
        /// times out or was canceled.
        /// </summary>
        public static async Task<bool> WaitTrustedSICExitCallbackAsync(
        TimeSpan timeout)
        {
            TaskCompletionSource<bool>? waiter;

            lock (_trustedSICExitLock)
            {
                // The source is captured under the lock and awaited outside it, so Notify and
                // Cancel can take the lock during the wait.
                waiter = _trustedSICExitTcs;
            }

            if (waiter == null)
            {
                Logger.Warn("TRUSTED SIC EXIT CALLBACK WAITER NOT FOUND");
                return false;
            }

            try
            {
                // WaitAsync throws TimeoutException on expiry without completing the source; the
                // finally block below still clears it.
                return await waiter.Task.WaitAsync(timeout);
            }
            catch (TimeoutException)
            {
                Logger.Warn("TRUSTED SIC EXIT CALLBACK WAIT TIMEOUT");
                return false;
            }
            finally
            {
                lock (_trustedSICExitLock)
                {
                    // Only the captured source is cleared, so a newer wait started meanwhile by
                    // BeginWaitTrustedSICExitCallback is kept.
                    if (_trustedSICExitTcs == waiter)
                    {
                        _trustedSICExitTcs = null;
                    }
                }
            }
        }

    }
}
