/*
 * Runs one local countdown for the current trusted SIC step and calls a callback on the UI thread
 * when it reaches zero. Start stops any earlier run, stores the timeout on the shared data model
 * and shows the first value. It then launches RunAsync without awaiting it, and RunAsync pushes
 * each remaining second to the model through the dispatcher. Stop cancels through the shared
 * CancellationTokenSource, so each Instance keeps at most one active countdown.
 */
using ValleVia.Enums;
using ValleVia.Models.Controls.TrustedSIC;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.Services
{
    public sealed class GPATrustedSICSessionTimeoutService
    {
        private readonly ILog Logger =
            LogManager.GetLogger(typeof(GPATrustedSICSessionTimeoutService));

        private CancellationTokenSource? _cts;

        public static GPATrustedSICSessionTimeoutService Instance { get; } =
            new GPATrustedSICSessionTimeoutService();

        public void Start(GPATrustedSICSharedDataModel trustedSICData, Func<Task> timeoutCallback)
        {
            Stop();

            // GetTimeoutSeconds returns 300 for every state, so Start returns early only if that
            // mapping is changed to give zero or less.
            var timeoutSeconds = GetTimeoutSeconds(trustedSICData.TrustedSICCurrentState);
            if (timeoutSeconds <= 0)
            {
                return;
            }

            trustedSICData.TrustedSICTimeoutSeconds = timeoutSeconds;

            Application.Current.Dispatcher.Invoke(() =>
            {
                trustedSICData.UpdateTrustedSICCountdown(timeoutSeconds);
            });

            _cts = new CancellationTokenSource();

            // The task is discarded; RunAsync catches and logs its own exceptions.
            _ = RunAsync(trustedSICData, timeoutCallback, _cts.Token);
        }

        private async Task RunAsync(GPATrustedSICSharedDataModel trustedSICData, Func<Task> timeoutCallback, CancellationToken token)
        {
            try
            {
                // With 300 seconds there are 300 one-second delays, and the model shows 299 down
                // to 0 before the callback runs.
                int remaining = trustedSICData.TrustedSICTimeoutSeconds;
                while (remaining > 0)
                {
                    await Task.Delay(1000, token);

                    remaining--;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        trustedSICData.UpdateTrustedSICCountdown(remaining);
                    });
                }

                // The callback runs on the dispatcher, since it switches the screen and navigates
                // the WebView.
                if (!token.IsCancellationRequested)
                {
                    Logger.Warn($"TRUSTED SIC LOCAL TIMEOUT " +
                        $"STATE=[{trustedSICData.TrustedSICCurrentState}] " +
                        $"REQUEST_ID=[{trustedSICData.RequestId}]");

                    await Application.Current.Dispatcher.InvokeAsync(timeoutCallback).Task.Unwrap();
                }
            }
            catch (TaskCanceledException)
            {
                // OK
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// With no active run this does nothing. Cancel runs before Dispose, so a Delay already
        /// running in RunAsync ends with TaskCanceledException.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

        /// <summary>
        /// Every state maps to 300 seconds, including states not listed here, which fall to the
        /// default arm.
        /// </summary>
        private int GetTimeoutSeconds(GPAGUIEnum.TrustedSICCurrentState state)
        {
            return state switch
            {
                GPAGUIEnum.TrustedSICCurrentState.SIGNING_INFO => 300,
                GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_AUTHORIZE => 300,
                GPAGUIEnum.TrustedSICCurrentState.SIGNING_WAITING => 300,
                _ => 300
            };
        }
    }
}
