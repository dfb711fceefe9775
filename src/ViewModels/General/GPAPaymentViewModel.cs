/*
 * Drives a payment dialog that shows a QR code next to a countdown. The countdown starts again
 * whenever the QR is refreshed, and it flags the QR as expired when it runs out. The constructor
 * fills the bank and pay-method lists from the language helper, picks the first entry of each, and
 * starts the countdown without awaiting it. Each countdown run owns its own cancellation source,
 * which Cancel, PayAuthenApproval, Dispose and RefreshQR stop through the shared _cts field.
 * Changes to the selection, the remaining seconds and the expiry flag flow through the generated
 * property callbacks at the end of the class, which keep the remembered ids, the time text and the
 * label in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Generals;
using ValleVia.Models.Payment;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Certificate;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ValleVia.ViewModels.General
{
    public partial class GPAPaymentViewModel : GPABaseDialogViewModel
    {
        private readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Remembers the selected bank's id so OnLanguageChanged can find the same bank again.
        /// OnSelectedBankChanged keeps it in step and sets it back to 1 when the selection becomes
        /// null.
        /// </summary>
        public int? SelectedBankId { get; set; } = 1;
        public int? SelectedPayMethodId { get; set; } = 1;
        /// <summary>
        /// Set by whoever shows the dialog. Every path that ends the payment calls it through a
        /// null-conditional, so nothing closes if it was never set.
        /// </summary>
        public Action CloseAction { get; set; }
        private readonly GPANavigationService _navigationService;
        [ObservableProperty]
        private GPAPaymentSharedDataModel _paymentSharedDataModel;
        [ObservableProperty]
        private GPAPaymentInformations _selectedBank;
        [ObservableProperty]
        private GPAPaymentInformations _selectedPayMethod;
        /// <summary>
        /// Holds the cancellation source of the current countdown run. StartApiFlowAsync replaces
        /// it on each run, and Dispose cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _cts;
        private readonly int _timeoutSeconds;
        [ObservableProperty]
        private int _remainingSeconds;
        /// <summary>
        /// Shows only minutes and seconds, so 75 seconds appears as "01:15", and 3675 seconds also
        /// appears as "01:15" because the hour is dropped.
        /// </summary>
        public string RemainingTimeFormatted => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");
        [ObservableProperty]
        private bool? _isQrExpired;
        [ObservableProperty]
        private string _qrExpiredText;

        public GPAPaymentViewModel(GPANavigationService navigationService, GPAPaymentSharedDataModel paymentSharedDataModel)
        {
            _navigationService = navigationService;
            // The payment request waits as long as the configuration lets a request take.
            _timeoutSeconds = GPAAPIConfigurationsHelper.TimeoutSeconds;
            PaymentSharedDataModel = paymentSharedDataModel;
            SelectedBank = PaymentSharedDataModel?.BankInfo?.First();
            SelectedPayMethod = PaymentSharedDataModel?.PayMethodInfo?.First();
            // InitializeText runs while IsQrExpired is still null, so the label starts with the
            // "expires in" text. PrepareData then replaces both lists and the selections set just
            // above.
            InitializeText();   
            PrepareData();
            // Not awaited, so the constructor returns while the countdown keeps running in the
            // background.
            StartApiFlowAsync();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        [RelayCommand]
        public void PayAuthenApproval()
        {
            try
            {
                // The payment dialog closes before the certificate dialog opens, so both modal
                // windows never show together; its countdown stops so no timeout shows later.
                _cts?.Cancel();
                CloseAction?.Invoke();

                // This check comes after the cancel and close, so the payment dialog shuts even
                // when there is nothing to navigate to.
                if (_navigationService == null || PaymentSharedDataModel == null) 
                    return;

                switch (PaymentSharedDataModel.MessageType)
                {
                    case GPAMVVMEnum.MessageType.PAYMENT_ACTION_CERTIFICATE:
                        if (PaymentSharedDataModel.DialogAddCertSharedDataModel == null)
                        {
                            Logger.Error("{PaymentSharedDataModel.DialogAddCertSharedDataModel} IS NULL");
                            return;
                        }
                        Logger.Debug("PAYING NOW FOR ACTION CERTIFICATE");
                        var content = new GPADialogActionCertSharedDataModel()
                        {
                            ActionName = GPAGUIEnum.CertificateAction.ADD.GetDescription()
                        };
                        // The certificate dialog is built on the shared certificate data and the
                        // navigation service that this view model received.
                        var viewModel = new GPAMainDigalogViewModel(PaymentSharedDataModel.DialogAddCertSharedDataModel, _navigationService, GPAGUIEnum.DialogAction.RIGISTER_CERTIFICATE_AUTH);
                        DialogModelBase.WindowTitle = "Register Certificate";
                        var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                        {
                            DataContext = viewModel,
                            Owner = Application.Current.MainWindow
                        };
                        // Starts as NONE and changes only when the authentication view model
                        // reports a result through OnCloseResult. ShowDialog blocks until the
                        // dialog closes, so the check after it reads the final result.
                        GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                        var authenCertViewModel = new GPAAuthenCertViewModel(_navigationService, PaymentSharedDataModel.DialogAddCertSharedDataModel)
                        {
                            CloseAction = () => generalDialog.Close(),
                            OnCloseResult = r => dialogResultType = r
                        };
                        // The navigation has to happen before ShowDialog, because ShowDialog does
                        // not return until the dialog is closed.
                        viewModel.NavigateToDialog(authenCertViewModel);
                        generalDialog.ShowDialog();
                        // As on the free path, cancelling the authentication withdraws the registration.
                        if (dialogResultType == GPAGUIEnum.DialogResultType.CANCEL)
                            _ = API.GPAAPIManagement.Workflow.Instance.CancelRegisterCertificateAsync(authenCertViewModel.SessionIdAddCert);
                        break;

                    // This case only logs, and any other message type does nothing after the
                    // dialog has closed.
                    case GPAMVVMEnum.MessageType.PAYMENT_BY_MORE_SIGNATURE:
                        Logger.Debug("PAYING NOW FOR BY MORE SIGNATURE");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AUTH APPROVAL FAILED", ex);
            }
        }   
        [RelayCommand]
        public void DownloadQr(FrameworkElement element)
        {
            // Starts with the failure text, so an exception thrown before the save finishes shows
            // the failure hint from the catch block.
            string msgSaveQR = GPALanguagesHelper.Instance.Text["SaveQRCodeImageFail"];
            try
            {
                // The timestamp goes down to the second, so saves made in different seconds get
                // different default names.
                var fileName = $"QR_{DateTime.Now:yyyyMMdd_HHmmss}{".png"}";
                var filePath = GPAVisualHelper.ShowSaveQRDialog(fileName);
                // A null path ends the method without any hint.
                if (filePath == null) return;

                GPAVisualHelper.SaveControlToPng(element, filePath, 1.5);
                msgSaveQR = GPALanguagesHelper.Instance.Text["SaveQRCodeImageSuccess"];
                // Invoke runs the balloon synchronously on the UI thread. The tag and path travel
                // with the balloon data model.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var dataModel = new GPASystemTrayDataModel()
                    {
                        BalloonMessage = msgSaveQR,
                        BalloonType = BalloonIcon.Info,
                        BalloonWaitTime = 10000,
                        TagBalloon = "OpenFolder",
                        PathToOpenfolder = filePath
                    };
                    GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(dataModel);
                    // Turns hit testing back on for the main window once the balloon has been
                    // handed over.
                    Application.Current.MainWindow.IsHitTestVisible = true;
                });

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(msgSaveQR, BalloonIcon.Error);
            }
        }   
        [RelayCommand]
        public void RefreshQR()
        {
            try
            {
                Logger.Debug(">> REFRESH QR");
                // Cancels and clears the running countdown before a new one starts, so two loops
                // never write RemainingSeconds at once. This call also runs base.Dispose.
                Dispose();
                if (PaymentSharedDataModel != null)
                    PaymentSharedDataModel.QrImage = GPAVisualHelper.GenerateQr("TestQR", true);
                // Through OnIsQrExpiredChanged, this switches the label back to the "expires in"
                // text.
                IsQrExpired = false;
                StartApiFlowAsync();
            }
            catch (Exception ex)
            {
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"], BalloonIcon.Error);
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        public async Task Cancel()
        {
            // The hint shows only while a run is still active. If _cts is null, the comparison is
            // null == false, which is false. After a finished run, its finally has already
            // cancelled the source, so no hint shows either way.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Warn(">>> CANCELED PAYMENT");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgPurchaseCancelled"], BalloonIcon.Error);
                _cts?.Cancel();
            }
            CloseAction?.Invoke();
            // The dialog is closed before the loading indicator is awaited, on every call.
            await GPAHelper.CloseLoadingAsync();
        }


        private async void StartApiFlowAsync()
        {
            _cts = new CancellationTokenSource();
            // The local copy lets the finally block act on this run's source even after RefreshQR
            // has replaced _cts with a newer one.
            var cts = _cts;
            var token = cts.Token;
            try
            {
                Logger.Debug(">>> STARTING API SIMULATION...");
                var countdownTask = Task.Run(async () =>
                {
                    // Each pass waits a second and then shows i - 1, so with 60 the display
                    // reaches 0 after the sixtieth delay.
                    for (int i = _timeoutSeconds; i > 0; i--)
                    {
                        // A cancel makes either this check or the delay throw
                        // OperationCanceledException, which ends countdownTask as cancelled.
                        token.ThrowIfCancellationRequested();
                        await Task.Delay(1000, token);
                        RemainingSeconds = i - 1;
                    }
                }, token);

                Logger.Debug(">>> API SIMULATION COMPLETED, CLOSING DIALOG");

                Task<bool> updateUserTask = null;
                string msgErr = GPALanguagesHelper.Instance.Text["PaymentFailed"];

                // With a single task, WhenAny hands back countdownTask once it ends in any state,
                // whether finished, cancelled or faulted, and it does not throw by itself.
                var completed = updateUserTask == null
                    ? await Task.WhenAny(countdownTask)
                    : await Task.WhenAny(countdownTask, updateUserTask);

                // A cancel that arrives while the countdown is being awaited lands in the
                // cancellation handler, not in the timeout branch nor the error one.
                token.ThrowIfCancellationRequested();

                if (completed == updateUserTask)
                {
                    bool isPaymentSuccess = await updateUserTask;
                    if (!isPaymentSuccess)
                    {
                        GPAHelper.ShowHintSystemtray(msgErr, BalloonIcon.Error);
                        CloseAction?.Invoke();
                        return;
                    }
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PaymentSuccessful"], BalloonIcon.Info);
                    CloseAction?.Invoke();
                    await Task.Delay(1000, token);
                    return;
                }
                // This branch is reached when the loop has counted all the way down. Setting
                // IsQrExpired to true also swaps the label to the "expired" text through its
                // callback.
                if (completed == countdownTask)
                {
                    IsQrExpired = true;
                    Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxPaymentRequestTimeout"], BalloonIcon.Error);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Error(">>> TASK WAS CANCELLED (USER ACTION OR COMPLETED)");
            }
            catch (Exception ex)
            {
                // Any other failure shows a hint and closes the dialog instead of leaving it open.
                Logger.Error($"COUNTDOWN FAILED " + ex.Message);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Info);
                CloseAction?.Invoke();
            }
            finally
            {
                // CLEANUP
                if (!cts.IsCancellationRequested)
                    cts.Cancel();
            }
        }
        /// <summary>
        /// Safe to call more than once, because _cts is nulled after the first call and
        /// base.Dispose runs every time.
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

            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED", ex);
                // The finally block still runs after this return, so base.Dispose is called even
                // when cancel or dispose throws.
                return;
            }
            finally
            {
                base.Dispose();
            }
        }

        private void InitializeText()
        {
            try
            {
                // Both null and false give the "expires in" text, and only true gives "expired".
                QrExpiredText = IsQrExpired == true 
                    ? GPALanguagesHelper.Instance.Text["QRCodeExpired"]
                    : GPALanguagesHelper.Instance.Text["QRCodeExpiresIn"];
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                // Looks the selections up again by their remembered ids. Setting SelectedBank runs
                // OnSelectedBankChanged, which can reset SelectedBankId to 1 when the lookup finds
                // nothing.
                SelectedBank = PaymentSharedDataModel?.BankInfo?.FirstOrDefault(x => x.Id == SelectedBankId);
                SelectedPayMethod = PaymentSharedDataModel?.PayMethodInfo?.FirstOrDefault(x => x.Id == SelectedPayMethodId);

                // Falls back to the first bank when the remembered id no longer matches an entry.
                if (SelectedBank == null)
                {
                    var defaultSelect = PaymentSharedDataModel?.BankInfo?.FirstOrDefault();
                    SelectedBank = defaultSelect;
                }

                if (SelectedPayMethod == null)
                {
                    var defaultSelect = PaymentSharedDataModel?.PayMethodInfo?.FirstOrDefault();
                    SelectedPayMethod = defaultSelect;
                }
                // Rebuilds the label text in the newly active language.
                InitializeText();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void PrepareData()
        {
            try
            {
                // If the shared model is null, this line throws a NullReferenceException, which is
                // logged, and the lists stay as they were.
                PaymentSharedDataModel.BankInfo = GPALanguagesHelper.Instance.BankInformations;
                SelectedBank = PaymentSharedDataModel?.BankInfo?.FirstOrDefault();

                PaymentSharedDataModel.PayMethodInfo = GPALanguagesHelper.Instance.PaymentMethods;
                SelectedPayMethod = PaymentSharedDataModel?.PayMethodInfo?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// The generated setter calls this after SelectedBank changes. It records the id and sets
        /// the icon scale strings on the chosen entry itself.
        /// </summary>
        partial void OnSelectedBankChanged(GPAPaymentInformations value)
        {
            if (value != null)
            {
                SelectedBankId = value.Id;

                switch (value.Id)
                {
                    // These ids keep whatever scale values the entry already has.
                    case 3:
                    case 4:
                    case 6:
                    case 10:
                    case 11:
                    case 22:
                    case 24:
                        break;

                    case 1:
                    case 2:
                    case 5:
                    case 8:
                    case 12:
                    case 16:
                    case 23:
                    case 25:
                        value.BankIconScaleX = "0.6";
                        value.BankIconScaleY = "0.6";
                        break;

                    case 7:
                    case 9:
                    case 21:
                        value.BankIconScaleX = "1.2";
                        value.BankIconScaleY = "1.2";
                        break;

                    // Any id not listed above gets its scale reset to "1".
                    default:
                        value.BankIconScaleX = "1";
                        value.BankIconScaleY = "1";
                        break;
                }
            }
            else
            {
                // A cleared selection falls back to id 1, which matches the initial value.
                SelectedBankId = 1;
            }
        }
        partial void OnSelectedPayMethodChanged(GPAPaymentInformations value)
        {
            if (value != null)
            {
                SelectedPayMethodId = value.Id;
            }
            else
            {
                // As with banks, a null selection falls back to id 1.
                SelectedPayMethodId = 1;
            }
        }


        // CALLBACKS
        partial void OnRemainingSecondsChanged(int value)
        {
            // RemainingTimeFormatted is computed from RemainingSeconds and has no backing field,
            // so its change has to be raised here for bindings to refresh.
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }
        partial void OnIsQrExpiredChanged(bool? value)
        {
            // Setting the flag back to null leaves the current label text unchanged.
            if(value != null)
            {
                InitializeText();
            }
        }
    }
}
