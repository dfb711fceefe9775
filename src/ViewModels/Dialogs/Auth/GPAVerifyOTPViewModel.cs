/*
 * Drives a dialog where the user types a six-digit one-time code into six boxes, one observable
 * string per digit. Two countdowns run as async void loops that tick once per second: a 60-second
 * expiry, which starts in the service constructor and restarts on resend, and a 30-second resend
 * cooldown, which starts on each resend. Each tick writes an observable seconds property, and its
 * change handler refreshes the formatted text, timer visibility and brush. The expiry handler also
 * flips IsOtpExpired, which gates IsCanVerifyOTP. A matching code stops the expiry, may broadcast
 * a messenger message, shows a tray balloon and closes the dialog; Dispose cancels any countdown
 * still running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ValleVia.ViewModels.Dialogs.Auth
{
    public partial class GPAVerifyOTPViewModel : GPABaseDialogViewModel
    {
        #region Private Fields

        /// <summary>
        /// The logger is named after the type name with its namespace removed.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAVerifyOTPViewModel)));
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private GPAMVVMEnum.MessageType? _messageType;
        private string _contactInfo;

        /// <summary>
        /// Each box holds one character of the code; VerifyOTP joins them in order, first to sixth.
        /// </summary>
        [ObservableProperty] private string _numberFirst;
        [ObservableProperty] private string _numberSecond;
        [ObservableProperty] private string _numberThird;
        [ObservableProperty] private string _numberFourth;
        [ObservableProperty] private string _numberFifth;
        [ObservableProperty] private string _numberSixth;

        /// <summary>
        /// Bound to the first box's focus; CheckIfAllCleared toggles it to force a fresh
        /// notification.
        /// </summary>
        [ObservableProperty]
        private bool isFirstBoxFocused;

        /// <summary>
        /// Kept separate from _otpCts so that each countdown can be cancelled on its own.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Seconds left in the resend cooldown; 0 means resend is allowed and the timer is hidden.
        /// </summary>
        [ObservableProperty]
        private int _remainingSeconds;

        /// <summary>
        /// Seconds left before the code expires; reaching 0 marks the code as expired.
        /// </summary>
        [ObservableProperty]
        private int _otpRemainingSeconds;

        [ObservableProperty]
        private bool _isOtpExpired;

        private CancellationTokenSource _otpCts;

        #endregion

        #region Public Properties

        /// <summary>
        /// Invoked to close the dialog after Cancel or a matching code; it is null-checked, so an
        /// unset value is skipped.
        /// </summary>
        public Action CloseAction { get; set; }

        public bool IsValidNumberFirst => !string.IsNullOrWhiteSpace(NumberFirst);
        public bool IsValidNumberSecond => !string.IsNullOrWhiteSpace(NumberSecond);
        public bool IsValidNumberThird => !string.IsNullOrWhiteSpace(NumberThird);
        public bool IsValidNumberFourth => !string.IsNullOrWhiteSpace(NumberFourth);
        public bool IsValidNumberFifth => !string.IsNullOrWhiteSpace(NumberFifth);
        public bool IsValidNumberSixth => !string.IsNullOrWhiteSpace(NumberSixth);

        /// <summary>
        /// True only when all six boxes hold non-whitespace text and the code hasn't expired. It
        /// has no backing field, so the change handlers below raise its notification by hand.
        /// </summary>
        public bool IsCanVerifyOTP =>
            IsValidNumberFirst &&
            IsValidNumberSecond &&
            IsValidNumberThird &&
            IsValidNumberFourth &&
            IsValidNumberFifth &&
            IsValidNumberSixth && !IsOtpExpired;

        public string TimerSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.TIMER.GetDescription();
        /// <summary>
        /// Example: 30 seconds gives "00:30" and 75 gives "01:15".
        /// </summary>
        public string RemainingTimeFormatted => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

        private readonly int _timeoutSeconds = 30;
        /// <summary>
        /// The timer shows only while the cooldown is running.
        /// </summary>
        public bool IsShowTimer => RemainingSeconds > 0;

        private readonly int _otpExpireSeconds = 60;
        public string OtpRemainingTimeFormatted => TimeSpan.FromSeconds(OtpRemainingSeconds).ToString(@"mm\:ss");



        /// <summary>
        /// Starts with the blue resource; OnOtpRemainingSecondsChanged swaps it once expiry reaches
        /// zero. FindResource throws if the key is missing from application resources.
        /// </summary>
        [ObservableProperty]
        private Brush _otpBrush = new SolidColorBrush((Color)Application.Current.FindResource("GPABlue500"));

        #endregion

        #region Constructor
        /// <summary>
        /// With this constructor no countdown starts, and VerifyOTP returns at once because
        /// _navigationService is null.
        /// </summary>
        public GPAVerifyOTPViewModel()
        {
            IsFirstBoxFocused = true;
        }

        public GPAVerifyOTPViewModel(GPANavigationService navigationService, GPAMVVMEnum.MessageType messageType, string contactInfo)
        {
            _navigationService = navigationService;
            _messageType = messageType;
            _contactInfo = contactInfo;
            IsFirstBoxFocused = true;

            // Fire-and-forget: an async void method returns at its first await, so the constructor
            // finishes while the expiry keeps ticking.
            StartOtpExpireCountdownAsync();
        }
        #endregion

        #region Commands
        [RelayCommand]
        public async Task Cancel()
        {
            // Stopped before closing so that an "OTP expired" balloon can't appear after the
            // dialog is gone.
            StopOtpExpireCountdown();

            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        [RelayCommand]
        public void VerifyOTP()
        {
            try
            {
                if (_navigationService == null) return;

                string realOtp = "123456";
                // Null boxes concatenate as empty strings, so a missing digit yields a string
                // shorter than six characters.
                string pinInput = $"{NumberFirst}{NumberSecond}{NumberThird}{NumberFourth}{NumberFifth}{NumberSixth}";

                if (realOtp.Equals(pinInput))
                {
                    // Stopped first so that the expiry loop can't report expiry after a successful
                    // match.
                    StopOtpExpireCountdown();

                    string msg = string.Empty;
                    switch (_messageType)
                    {
                        case GPAMVVMEnum.MessageType.EMAIL_OTP_LOGIN_VNEID:
                            msg = $"We've sent a verification code to your email";
                            // Sends the contact info to subscribers, or a bare object when it is
                            // null, so the payload is never null.
                            StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.EMAIL_OTP_LOGIN_VNEID, _contactInfo ?? new object()));
                            break;
                        case GPAMVVMEnum.MessageType.EMAIL_OTP_SIGN_UP:
                            msg = $"Successfully";
                            break;
                        default:
                            msg = $"Successfully";
                            break;
                    }
                    GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Info);
                    CloseAction?.Invoke();
                }
                else
                {
                    // The boxes keep what was typed, and the expiry countdown keeps running.
                    GPAHelper.ShowHintSystemtray($"Invalid OTP", BalloonIcon.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the dialog stays open.
                Logger.Error(ex);
            }

        }

        [RelayCommand]
        private void ResendOTP()
        {
            // Ignored while the cooldown runs. RemainingSeconds starts at 0, so the first resend
            // is allowed immediately.
            if (RemainingSeconds > 0) return;

            GPAHelper.ShowHintSystemtray("OTP has been resent", BalloonIcon.Info);
            // Both loops start fire-and-forget. Restarting the expiry cancels its previous loop
            // and resets the code's lifetime to 60 seconds.
            StartCountdownAsync();
            StartOtpExpireCountdownAsync();
        }
        #endregion

        #region Methods

        private async void StartCountdownAsync()
        {
            // A fresh source for each run; ResendOTP calls this only once RemainingSeconds is back
            // to 0.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                // Counts 30 down to 1 with one second per step, then writes 0 so the timer hides
                // and resend opens again.
                for (int i = _timeoutSeconds; i > 0; i--)
                {
                    RemainingSeconds = i;
                    await Task.Delay(1000, token);
                }

                RemainingSeconds = 0;
            }
            catch (TaskCanceledException)
            {
                // Task.Delay throws TaskCanceledException when its token is cancelled, and this is
                // treated as a normal stop.
                Logger.Debug(">>> COUNTDOWN WAS CANCELED (PROCESS FINISHED EARLY)");
            }
            catch (Exception ex)
            {
                Logger.Error($"COUNTDOWN FAILED", ex);
            }
        }

        public void OnProcessCompleted()
        {
            // A null _cts makes the lifted comparison false, so nothing happens unless a source
            // exists and hasn't been cancelled yet.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");
                _cts?.Cancel();

                GPAHelper.ShowHintSystemtray("OTP has been resent", BalloonIcon.Info);
            }
        }
        private void OnTimeout()
        {
            Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");

            GPAHelper.ShowHintSystemtray("The authentication request was timeout", BalloonIcon.Info);
        }

        private async void StartOtpExpireCountdownAsync()
        {
            // Cancel previous countdown if any
            _otpCts?.Cancel();
            // Cancelling the old source first lets the old loop exit through its catch while the
            // new loop counts down from 60.
            _otpCts = new CancellationTokenSource();
            var token = _otpCts.Token;

            try
            {
                Logger.Debug($">>> OTP EXPIRE COUNTDOWN STARTED {_otpExpireSeconds} SECONDS");

                for (int i = _otpExpireSeconds; i > 0; i--)
                {
                    OtpRemainingSeconds = i;
                    await Task.Delay(1000, token);
                }

                OtpRemainingSeconds = 0;

                // Reached only when the loop runs to the end without being cancelled.
                GPAHelper.ShowHintSystemtray("OTP expired", BalloonIcon.Error);
            }
            catch (TaskCanceledException)
            {
                Logger.Debug(">>> OTP EXPIRE COUNTDOWN WAS CANCELED (RESET OR RESEND)");
            }
            catch (Exception ex)
            {
                Logger.Error("OTP EXPIRE COUNTDOWN FAILED", ex);
            }
        }

        private void StopOtpExpireCountdown()
        {
            if (_otpCts != null)
            {
                Logger.Debug(">>> STOP OTP EXPIRE COUNTDOWN");
                // Cancel wakes the pending delay, Dispose frees the source, and nulling the field
                // makes a repeat call or a later Dispose skip it.
                _otpCts.Cancel();
                _otpCts.Dispose();
                _otpCts = null;
            }
        }

        /// <summary>
        /// Runs after every digit change and every cooldown tick.
        /// </summary>
        private void CheckIfAllCleared()
        {
            if (string.IsNullOrEmpty(NumberFirst) &&
                string.IsNullOrEmpty(NumberSecond) &&
                string.IsNullOrEmpty(NumberThird) &&
                string.IsNullOrEmpty(NumberFourth) &&
                string.IsNullOrEmpty(NumberFifth) &&
                string.IsNullOrEmpty(NumberSixth))
            {
                // The generated setter raises only on an actual change. Toggling false then true
                // forces a notification that refocuses the first box even when it was already
                // true.
                IsFirstBoxFocused = false;
                IsFirstBoxFocused = true;
            }
        }

        /// <summary>
        /// Cancels both loops before the base cleanup; the finally block makes base.Dispose run
        /// even if cancellation throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (_cts != null)
                {
                    Logger.Debug(">>> DISPOSING CANCELING COUNTDOWN...");
                    _cts.Cancel();
                    _cts.Dispose();
                    _cts = null;
                }

                if (_otpCts != null)
                {
                    Logger.Debug(">>> DISPOSING CANCELING OTP EXPIRE COUNTDOWN...");
                    _otpCts.Cancel();
                    _otpCts.Dispose();
                    _otpCts = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED", ex);
            }
            finally
            {
                base.Dispose();
            }
        }
        #endregion

        #region Overridden Property Setters
        /// <summary>
        /// Generated hooks run after the field is set. IsCanVerifyOTP is computed, so each digit
        /// change raises it explicitly.
        /// </summary>
        partial void OnNumberFirstChanged(string value)
        {
            OnPropertyChanged(nameof(NumberFirst));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        partial void OnNumberSecondChanged(string value)
        {
            OnPropertyChanged(nameof(NumberSecond));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        partial void OnNumberThirdChanged(string value)
        {
            OnPropertyChanged(nameof(NumberThird));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        partial void OnNumberFourthChanged(string value)
        {
            OnPropertyChanged(nameof(NumberFourth));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        partial void OnNumberFifthChanged(string value)
        {
            OnPropertyChanged(nameof(NumberFifth));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        partial void OnNumberSixthChanged(string value)
        {
            OnPropertyChanged(nameof(NumberSixth));
            OnPropertyChanged(nameof(IsCanVerifyOTP));

            CheckIfAllCleared();
        }
        /// <summary>
        /// Each cooldown tick refreshes the formatted time and the timer's visibility.
        /// </summary>
        partial void OnRemainingSecondsChanged(int value)
        {
            OnPropertyChanged(nameof(RemainingTimeFormatted));
            OnPropertyChanged(nameof(IsShowTimer));

            CheckIfAllCleared();
        }

        /// <summary>
        /// Example: at value 1 the code is still valid and the brush is blue. The final write of 0
        /// sets IsOtpExpired, switches to the required color and makes IsCanVerifyOTP false. A
        /// resend writes 60 and clears the expired state.
        /// </summary>
        partial void OnOtpRemainingSecondsChanged(int value)
        {
            var colorSource = (Color)Application.Current.FindResource("GPABlue500");
            if (value <= 0)
            {
                IsOtpExpired = true;
                colorSource = (Color)Application.Current.FindResource("GPARequiredColor");
            }
            else
            {
                IsOtpExpired = false;
                colorSource = (Color)Application.Current.FindResource("GPABlue500");
            }

            // A new brush is assigned on every tick, including when the color is unchanged.
            OtpBrush = new SolidColorBrush(colorSource);
            OnPropertyChanged(nameof(OtpRemainingTimeFormatted));
            OnPropertyChanged(nameof(IsOtpExpired));
            OnPropertyChanged(nameof(IsCanVerifyOTP));
        }
        #endregion
    }
}
