/*
 * Runs a five-second countdown for a face-scan dialog and then decides the outcome with random
 * draws. When the outcome succeeds, it opens the create-password step in a new modal host dialog.
 * The constructor that takes a navigation service starts the countdown, which updates
 * RemainingSeconds and, through its change hook, RemainingTimeFormatted; the parameterless
 * constructor starts nothing and leaves _cts null. _cts is shared by the countdown,
 * OnProcessCompleted and Dispose: cancelling it either ends the countdown with
 * TaskCanceledException or marks the result as already handled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Dialogs.Auth.Signup
{
    public partial class GPASignupScanFaceViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Get the logger for the current class.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASignupScanFaceViewModel)));

        /// <summary>
        /// Services
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Observable shared data
        /// </summary>
        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        /// <summary>
        /// Cancellation token for countdown
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Timeout in seconds
        /// </summary>
        private readonly int _timeoutSeconds = 5;

        /// <summary>
        /// Observable remaining seconds
        /// </summary>
        [ObservableProperty]
        private int _remainingSeconds;

        /// <summary>
        /// Formatted remaining time (mm:ss)
        /// </summary>
        public string RemainingTimeFormatted => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

        /// <summary>
        /// Close action
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GPASignupScanFaceViewModel()
        {

        }

        /// <summary>
        /// Constructor with navigation service and shared data
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="sharedDataModel">Shared data</param>
        public GPASignupScanFaceViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel sharedDataModel)
        {
            // A null navigation service is accepted; OnProcessCompleted then shows the success
            // hint but opens no further dialog.
            _navigationService = navigationService;
            AuthSharedDataModel = sharedDataModel;
            // Not awaited: the constructor returns at once while the countdown runs on, and its
            // exceptions are handled inside the method.
            StartCountdownAsync();
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            // Only closes the dialog; the countdown itself stops only when _cts is cancelled,
            // which Dispose does.
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Start timeout countdown
        /// </summary>
        private async void StartCountdownAsync()
        {
            // A new source for each run; OnProcessCompleted and Dispose both cancel through this
            // field.
            _cts = new CancellationTokenSource();

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                // Logger countdown
                for (int i = _timeoutSeconds; i > 0; i--)
                {
                    // Counts 5, 4, 3, 2, 1, one second apart, so the display runs from 00:05 down
                    // to 00:01; the loop never sets RemainingSeconds to 0.
                    RemainingSeconds = i;
                    // Cancelling _cts ends the wait with TaskCanceledException, which is caught
                    // below, so nothing after the loop runs.
                    await Task.Delay(1000, _cts.Token);
                }

                Random random = new Random();
                int resultNotifyMsg = random.Next(0, 3);

                switch (resultNotifyMsg)
                {
                    // Message received (0-2) -> PROCESS COMPLETED
                    case var _ when resultNotifyMsg <= 2:
                        // Reached after the full countdown, while _cts is still uncancelled, so
                        // the guard in OnProcessCompleted passes.
                        OnProcessCompleted();
                        break;

                    // Otherwise -> TIMEOUT
                    default:
                        Logger.Debug($">>> SIMULATING TIMEOUT (WAITING UNTIL COUNTDOWN ENDS)");
                        OnTimeout();
                        break;
                }
            }
            catch (TaskCanceledException)
            {
                Logger.Debug(">>> COUNTDOWN WAS CANCELED (PROCESS FINISHED EARLY)");
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the dialog is closed.
                Logger.Error($"COUNTDOWN FAILED", ex);
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// The body runs at most once per countdown. The first call cancels _cts, so later calls,
        /// and calls made after Dispose has set _cts to null, find the guard false and do nothing.
        /// </summary>
        public void OnProcessCompleted()
        {
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");
                _cts?.Cancel();

                Random random = new Random();
                // Next(0, 10) returns 0 to 9, and the values 0 to 8 count as a match, so nine
                // draws in ten succeed.
                bool success = random.Next(0, 10) < 9;

                if (success == true)
                {
                    GPAHelper.ShowHintSystemtray("Face matching successful", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);

                    // Banking sign up the navigation service is null
                    if (_navigationService == null)
                        return;

                    // This dialog is closed before the create-password step opens in a new modal
                    // host dialog owned by the main window.
                    CloseAction?.Invoke();

                    var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, DialogAction.NONE);
                    var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow
                    };

                    generalDialog.TextBlockTitle.Text = "Sign up";
                    GPASignupCreatePassowrdViewModel createPasswordVM = new GPASignupCreatePassowrdViewModel(_navigationService)
                    {
                        CloseAction = () => generalDialog.Close(),
                    };

                    mainDialogVM.NavigateToDialog(createPasswordVM);
                    // ShowDialog blocks until the create-password dialog closes.
                    generalDialog.ShowDialog();

                    Logger.Debug("GO TO CREATE PASSWORD...");
                }
                else
                {
                    GPAHelper.ShowHintSystemtray("Face matching failed", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                }

                // Reached on the failure path, and on the success path once the create-password
                // dialog has closed.
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// Handles timeout event
        /// </summary>
        private void OnTimeout()
        {
            Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");
            GPAHelper.ShowHintSystemtray("The authentication request was timeout", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // Cancelling first ends a running countdown through TaskCanceledException before
                // the source is disposed; because the field is then set to null, a second Dispose
                // skips this block.
                if (_cts != null)
                {
                    Logger.Debug(">>> DISPOSING CANCELING COUNTDOWN...");
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"DISPOSE FAILED", ex);
            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Remaining observable time
        /// </summary>
        /// <param name="value">New value</param>
        partial void OnRemainingSecondsChanged(int value)
        {
            // RemainingTimeFormatted is computed from RemainingSeconds, so its binding refreshes
            // each time the seconds change; for example, 65 would show as 01:05.
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }
    }
}
