/*
 * Runs the QR payment step of plan billing. It shows a bill's QR code with a countdown, asks the
 * billing service for the bill's status, and closes or moves on to the invoice view when the bill
 * is paid, fails or times out. When the object is built it only polls. RefreshQR re-creates the
 * bill from a request that the parent view model keeps in its cache service, draws a new QR and
 * starts a countdown that races against polling. Both start methods, the Cancel command and both
 * dispose methods share one cancellation source in _cts, and each start replaces whatever source
 * was running. The flags IsQrGenerateFailed and IsQrExpired set the hint texts through their
 * change hooks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ValleVia.API;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General
{
    public partial class GPAPlanPricingPaymentV2ViewModel : GPABaseViewModel
    {
        /// <summary>
        /// The logger name is the class name without its namespace, so log lines from this view
        /// model can be told apart.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingPaymentV2ViewModel)));
        /// <summary>
        /// Bound to the simulator panel. OnIsQrGenerateFailedChanged sets it to the opposite of the
        /// failure flag, so the panel hides while QR generation has failed.
        /// </summary>
        [ObservableProperty] private bool? _isShowSimulator = false;
        [ObservableProperty] private GPABaseViewModel _parentViewModel;
        public Action? CloseAction { get; set; }
        [ObservableProperty] private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;
        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Start value of the countdown, read once in the constructor. If it is 0, CountdownAsync
        /// finishes at once. Unless polling has already finished, the countdown then wins the race
        /// in StartCountdownAsync and the QR is marked expired.
        /// </summary>
        private readonly int _timeoutSeconds = 0;
        /// <summary>
        /// The single cancellation source for whichever countdown or poll is running.
        /// StartCountdownAsync and StartPollingAsync each cancel and replace it. Cancel, Dispose
        /// and DisposeOnlyCountdown cancel it from outside. It is null when nothing is running.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Only CountdownAsync sets this value. Until RefreshQR starts a countdown it stays at its
        /// default of 0.
        /// </summary>
        [ObservableProperty] private int _remainingSeconds;

        /// <summary>
        /// The format keeps only the minute and second parts. For example, 125 seconds shows as
        /// "02:05", and 3725 seconds also shows as "02:05" because the hour is dropped.
        /// </summary>
        public string RemainingTimeFormatted =>
            TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

        /// <summary>
        /// Null means neither state. The change hooks ignore a null value, so assigning null leaves
        /// the texts unchanged.
        /// </summary>
        [ObservableProperty] private bool? _isQrGenerateFailed = false;
        [ObservableProperty] private bool? _isQrExpired = false;
        [ObservableProperty] private string _qrHintText;
        [ObservableProperty] private string _qrDescriptionText;

        /// <summary>
        /// The bill-creation request read from the parent's cache under the key
        /// "TrustebBillingCreateBillReq". InitializeText reloads it, RefreshQR fills it in and
        /// sends it, and PaymentSimulatorSuccess reuses its remark. It stays null when the parent
        /// is neither the personal nor the enterprise view model, or has no cache service.
        /// </summary>
        private GPATrustedBillingBilllDataObj? _createBillReqCache = null;

        /// <summary>
        /// RemainingTimeFormatted is computed and raises no change of its own, so each countdown
        /// tick raises it here to refresh the bound timer text.
        /// </summary>
        partial void OnRemainingSecondsChanged(int value)
        {
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }

        /// <summary>
        /// A failure also counts as expired, and recovery clears both. Setting true hides the
        /// simulator and marks the QR expired. Setting false shows the simulator and clears the
        /// expired flag. When IsQrExpired actually changes, its own hook calls InitializeText as
        /// well, so the text is rebuilt twice.
        /// </summary>
        partial void OnIsQrGenerateFailedChanged(bool? value)
        {
            if (value != null)
            {
                IsShowSimulator = !value;
                IsQrExpired = value;
                InitializeText();
            }
        }

        /// <summary>
        /// Switches the hint between the "expired" and "expires in" texts. The generated setter
        /// only calls this when the value really changes.
        /// </summary>
        partial void OnIsQrExpiredChanged(bool? value)
        {
            if (value != null)
                InitializeText();
        }

        /// <summary>
        /// The fields must be assigned before InitializeText runs, because InitializeText reads
        /// ParentViewModel to load the cached bill request. Polling starts last and is not awaited,
        /// so the constructor returns while the first status request is still running. No countdown
        /// runs until RefreshQR starts one.
        /// </summary>
        public GPAPlanPricingPaymentV2ViewModel(
            GPANavigationService navigationService,
            GPABaseViewModel parentViewModel,
            GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model
        )
        {
            _navigationService = navigationService;
            // The QR stays valid as long as the configuration lets a request take.
            _timeoutSeconds = GPAAPIConfigurationsHelper.TimeoutSeconds;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            // Turns off the role-swap button on the shared app model while this payment step is
            // being set up.
            AppModelBase.IsSwapRoleButtonVisible = false;

            InitializeText();

            // Keeps the hint and description texts in the current language. The handler catches
            // and logs any error so a failed refresh cannot escape the event.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

            // Async void and not awaited. Its results reach the view only through CloseAction,
            // tray hints and the shared model.
            StartPollingAsync();
        }

        /// <summary>
        /// Asks the billing service's simulator to pay the current bill, using the selected bank
        /// and account, the payment reference from the last bill and the final plan amount. Only a
        /// null or unsuccessful response is reported, as a tray error. On success nothing more
        /// happens here. The screen moves on only when the running poll reads a PAID status.
        /// </summary>
        [RelayCommand]
        public async Task PaymentSimulatorSuccess()
        {
            try
            {
                if (_navigationService is null || PlanBillingSharedDataV2Model is null)
                    return;

                await Helpers.GPAHelper.ShowLoadingAsync();

                var simulatorTrustedBillingsReq = new GPATrustedBillingBilllDataObj()
                {
                    BankName = PlanBillingSharedDataV2Model?.SelectedBank?.BankNameAPI,
                    AccNumber = PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountNumber,
                    VANumber = PlanBillingSharedDataV2Model?.SelectedBank?.BankPaymentReference,
                    TotalDue = PlanBillingSharedDataV2Model?.SelectedPlanInfo?.FinalAmountAPI,
                    Rermark = _createBillReqCache?.Rermark
                };

                var simulatorPaymentResp = await GPAAPIManagement.TrustedBillings.Instance
                    .SimulatorPaymentAysnc(simulatorTrustedBillingsReq);
                if (simulatorPaymentResp is null || !simulatorPaymentResp.IsSuccess)
                {
                    GPAHelper.ShowHintErrorBaseSystemtray();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Stops any running countdown or poll first, so it cannot close the view or navigate while
        /// the modal dialog is open. It then shows the cancel-payment dialog for an invalid QR and,
        /// once that dialog closes, a "payment failed" tray hint.
        /// </summary>
        [RelayCommand]
        public void PaymentSimulatorFailed()
        {
            try
            {
                DisposeOnlyCountdown();

                if (_navigationService is null || PlanBillingSharedDataV2Model is null)
                    return;

                var dialogActionCert = new GPADialogActionCertSharedDataModel
                {
                    DialogTitle = "AlnoVik Agent",
                };

                GPAMainDigalogViewModel mainDigalogViewModel = new(dialogActionCert, _navigationService,
                    GPAGUIEnum.DialogAction.NONE);
                mainDigalogViewModel.DialogModelBase.WindowTitle = dialogActionCert.DialogTitle;
                // The dialog is owned by the main window and kept on top, so it stays above the
                // payment view while it is shown modally.
                var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDigalogViewModel,
                    Owner = Application.Current.MainWindow,
                    Topmost = true,
                };

                GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                // The inner view model closes the hosting window through CloseAction and reports
                // its result into the local dialogResultType.
                var cancelpaymentViewModel =
                    new GPACancelPaymentViewModel(_navigationService, GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID,
                        parentViewModel: this)
                    {
                        CloseAction = () => generalDialog.Close(),
                        OnCloseResult = (GPAGUIEnum.DialogResultType r) => dialogResultType = r
                    };
                mainDigalogViewModel.NavigateToDialog(cancelpaymentViewModel);
                // ShowDialog blocks until the dialog closes, so the tray hint below appears only
                // afterwards.
                generalDialog.ShowDialog();

                GPAHelper.ShowHintSystemtray(
                    GPALanguagesHelper.Instance.Text["PaymentFailed"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Follows the same steps as PaymentSimulatorFailed: stop the countdown, show the
        /// cancel-payment dialog, then a tray hint. Only the message differs, which is the "QR code
        /// expired" text with a warning icon instead of an error.
        /// </summary>
        [RelayCommand]
        public void PaymentSimulatorExpired()
        {
            try
            {
                DisposeOnlyCountdown();

                if (_navigationService is null || PlanBillingSharedDataV2Model is null)
                    return;

                var dialogActionCert = new GPADialogActionCertSharedDataModel
                {
                    DialogTitle = "AlnoVik Agent",
                };

                GPAMainDigalogViewModel mainDigalogViewModel = new(dialogActionCert, _navigationService,
                    GPAGUIEnum.DialogAction.NONE);
                mainDigalogViewModel.DialogModelBase.WindowTitle = dialogActionCert.DialogTitle;
                var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDigalogViewModel,
                    Owner = Application.Current.MainWindow,
                    Topmost = true,
                };

                GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                var cancelpaymentViewModel =
                    new GPACancelPaymentViewModel(_navigationService, GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID,
                        parentViewModel: this)
                    {
                        CloseAction = () => generalDialog.Close(),
                        OnCloseResult = (GPAGUIEnum.DialogResultType r) => dialogResultType = r
                    };
                mainDigalogViewModel.NavigateToDialog(cancelpaymentViewModel);
                generalDialog.ShowDialog();

                GPAHelper.ShowHintSystemtray(
                    GPALanguagesHelper.Instance.Text["QRCodeExpired"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Saves the given element as a PNG, with a file name built from the selected bank. With
        /// beneficiary, account number and bank name all present, the name is
        /// QR_&lt;beneficiary&gt;_&lt;account&gt;_&lt;bank&gt;_&lt;timestamp&gt;.png. With only the
        /// bank name it is QR_&lt;bank&gt;_&lt;timestamp&gt;.png. Otherwise it stays
        /// QR_&lt;timestamp&gt;.png.
        /// </summary>
        [RelayCommand]
        public void DownloadQr(FrameworkElement element)
        {
            // Starts as the failure text so the catch block reports a failure. It becomes the
            // success text only after the PNG has been written.
            string msgSaveQR = GPALanguagesHelper.Instance.Text["SaveQRCodeImageFail"];
            try
            {
                // Store fallback filename: fallback to generic QR name if bank details not found
                string fileName = $"QR_{DateTime.Now:yyyyMMdd_HHmmss}.png";

                // Build bank-based filename if available
                if (PlanBillingSharedDataV2Model?.SelectedBank != null)
                {
                    string bankName = PlanBillingSharedDataV2Model?.SelectedBank.BankName;
                    string bankBeneficiaryName = PlanBillingSharedDataV2Model?.SelectedBank.BankBeneficiary;
                    string bankAccountNumber = PlanBillingSharedDataV2Model?.SelectedBank.BankAccountNumber;

                    if (!string.IsNullOrEmpty(bankBeneficiaryName) &&
                        !string.IsNullOrEmpty(bankAccountNumber) &&
                        !string.IsNullOrEmpty(bankName))
                    {
                        fileName = $"QR_{bankBeneficiaryName}_{bankAccountNumber}_{bankName}_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                    }
                    else
                    {
                        // Fallback to just bank name if other info is incomplete
                        if (!string.IsNullOrEmpty(bankName))
                        {
                            fileName = $"QR_{bankName}_{DateTime.Now:yyyyMMdd_HHmmss}.png";
                        }
                    }
                }

                // Show save dialog with the dynamic filename
                string path = GPAVisualHelper.ShowSaveQRDialog(fileName);

                // A null path means the user closed the save dialog, so the method returns with no
                // message.
                if (path == null)
                    return;

                GPAVisualHelper.SaveControlToPng(element, path);

                msgSaveQR = GPALanguagesHelper.Instance.Text["SaveQRCodeImageSuccess"];
                // The balloon and window changes run on the UI thread. The "OpenFolder" tag and
                // the saved path let the custom balloon open the folder that holds the file.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GPASystemTrayDataModel customBalloon = new GPASystemTrayDataModel
                    {
                        BalloonMessage = msgSaveQR,
                        BalloonType = BalloonIcon.Info,
                        BalloonWaitTime = 10 * 1000,
                        TagBalloon = "OpenFolder",
                        PathToOpenfolder = path,
                    };

                    GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(customBalloon);

                    // Makes the main window accept mouse input again once the save has finished.
                    Application.Current.MainWindow.IsHitTestVisible = true;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure from the file name, the save dialog or the PNG write ends here and
                // is shown with the failure text.
                Helpers.GPAHelper.ShowHintSystemtray(msgSaveQR, BalloonIcon.Error);
            }
        }

        /// <summary>
        /// Builds and sends a new bill request from the parent's cached one and shows its QR. It
        /// then stores the new payment reference and invoice id in the shared model and restarts
        /// the countdown raced against polling. Any exception marks QR generation as failed and
        /// shows a tray error. The loading overlay is closed in every case.
        /// </summary>
        [RelayCommand]
        public async Task RefreshQR()
        {
            try
            {
                // reset error qr
                IsQrGenerateFailed = false;

                #region re-gen qr and start countdown

                string billingPlanType = string.Empty;
                string billingSubType = string.Empty;
                string billingRole = string.Empty;
                // Only the shared model is null-checked here. SelectedPlanInfo itself is read
                // directly, so a null plan info throws and ends in the failure path.
                var planInfo = (this.PlanBillingSharedDataV2Model?.SelectedPlanInfo.Name);
                if (planInfo != null)
                {
                    GPAPlanBillingV2Enum.PlanPackage planPackage = planInfo.Value;
                    // Several packages share one display name: SMALL and BASIC map to BASIC, and
                    // LARGE and PRO map to PROFESSIONAL. MEDIUM maps to STANDARD, EX_LAGRE to
                    // ENTERPRISE and PAY_AS_YOU_GO to ON_DEMAND. Any other value leaves the plan
                    // type as an empty string in the remark.
                    switch (planPackage)
                    {
                        case GPAPlanBillingV2Enum.PlanPackage.BASIC:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC.GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.PRO:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL
                                    .GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.SMALL:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC.GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.MEDIUM:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD
                                    .GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.LARGE:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL
                                    .GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE.GetDescription();
                            break;
                        case GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO:
                            billingPlanType =
                                GPAPlanBillingV2Enum.PlanPackageDisplay.ON_DEMAND.GetDescription();
                            break;
                    }
                }

                // The personal and enterprise branches are checked separately. If the parent
                // matches neither type, no bill is created and only the property change at the end
                // is raised.
                var personalSelectedViewModel = this.ParentViewModel as GPAPlanPricingPersonalSelectedV2ViewModel;
                if (personalSelectedViewModel is not null)
                {
                    Logger.Debug($">> REFRESH QR PERSONAL");
                    if (personalSelectedViewModel.CacheService is not null)
                    {
                        await GPAHelper.ShowLoadingAsync();
                        // The same cache key that InitializeText reads, so both work on the
                        // request that the parent stored.
                        _createBillReqCache = personalSelectedViewModel.CacheService
                            .Get<GPATrustedBillingBilllDataObj>("TrustebBillingCreateBillReq");

                        // A missing cached request cannot be rebuilt, so the method throws and the
                        // catch block marks QR generation as failed.
                        if (_createBillReqCache is null)
                            throw new NullReferenceException("REQ TO RE-CREATE BILL IS NULL OR EMPTY");

                        // For personal plans, NEW and TOPUP each get their own remark subtype. Any
                        // other action type leaves the subtype empty.
                        var planActionShowType = (this.ParentViewModel as GPAPlanPricingPersonalSelectedV2ViewModel)
                            ?.PlanBillingSharedDataV2Model?.PlanActionShowType;
                        if (planActionShowType != null)
                        {
                            GPAPlanBillingV2Enum.PlanActionShowType planActionShowTypeCurrent = planActionShowType.Value;
                            switch (planActionShowTypeCurrent)
                            {
                                case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                                    billingSubType =
                                        GPALanguagesHelper.Instance.Text[
                                            "QRRemarkByNew"];
                                    break;
                                case GPAPlanBillingV2Enum.PlanActionShowType.TOPUP:
                                    billingSubType =
                                        GPALanguagesHelper.Instance.Text["QRRemarkTopup"];
                                    break;
                            }
                        }

                        billingRole =
                            GPALanguagesHelper.Instance.Text[
                                "QRRemarkRolePersonal"];

                        // The issue time is one minute before now and the due date is one month
                        // ahead. For example, at 10:00 the issue time is 09:59 and the due date
                        // falls at 10:00 one month later. InitializeText later shows this due date
                        // in the QR description.
                        _createBillReqCache.IssueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMinutes(-1));
                        _createBillReqCache.DueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMonths(1));
                        // Missing bank fields are sent as empty strings rather than null. The bank
                        // account id below is sent as it is, even if null.
                        _createBillReqCache.BankPrefixVA =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountPrefixVAAPI ??
                            string.Empty;
                        _createBillReqCache.BankName =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankNameAPI ??
                            string.Empty;
                        _createBillReqCache.AccNumber =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountNumber ??
                            string.Empty;
                        // For example: "AlnoVik Agent <plan> <role> BASIC - <subtype>". When the
                        // action type has no matching case the subtype is empty and the remark
                        // ends with " - ".
                        _createBillReqCache.Rermark =
                            $"AlnoVik Agent {GPALanguagesHelper.Instance.Text["QRRemarkPlan"]} {billingRole} {billingPlanType} - {billingSubType}";
                        _createBillReqCache.BankAccountId =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountIdAPI;

                        // The fields set above are changed on the cached request object itself
                        // before it is sent.
                        var respCreateBillResp =
                            await GPAAPIManagement.TrustedBillings.Instance.CreateBillAysnc(_createBillReqCache);
                        if (respCreateBillResp is null)
                            throw new NullReferenceException($"RE-CREATE BILL RESP IS NULL");

                        // Only a failure not flagged as an expired refresh token is turned into an
                        // exception here.
                        if (!respCreateBillResp.IsSuccess || respCreateBillResp.Data is null)
                        {
                            if (!respCreateBillResp.IsExpiredRefreshToken)
                                throw new NullReferenceException(
                                    $"RE-CREATE BILL RESP FAIL || DATA IS NULL");
                        }

                        // The new invoice id is what PollBillDetailsAsync sends on each pass, so
                        // it must be stored before polling restarts.
                        this.PlanBillingSharedDataV2Model.QrImage =
                            Helpers.GPAVisualHelper.GenerateQr(respCreateBillResp?.Data?.QRCodeData);
                        this.PlanBillingSharedDataV2Model.SelectedBank.BankPaymentReference =
                            respCreateBillResp?.Data?.VANumber;
                        this.PlanBillingSharedDataV2Model.PlanInvoices.Id = respCreateBillResp?.Data?.Id;

                        // The expired flag is cleared before the countdown restarts.
                        // DisposeOnlyCountdown cancels and clears the poll started by the
                        // constructor or by an earlier refresh, so StartCountdownAsync begins from
                        // a null _cts.
                        IsQrExpired = false;
                        DisposeOnlyCountdown();
                        StartCountdownAsync();
                    }
                    else
                        throw new Exception("CACHE DATA IS NULL CAN'T UPDATE BILL");
                }

                // The same steps as the personal branch, with two differences: only the NEW action
                // type gets a subtype, and the role text is the enterprise one.
                var enterpriseSelectedViewModel = this.ParentViewModel as GPAPlanPricingEnterpriseSelectedV2ViewModel;
                if (enterpriseSelectedViewModel is not null)
                {
                    Logger.Debug($">> REFRESH QR ENTERPRISE");
                    if (enterpriseSelectedViewModel.CacheService is not null)
                    {
                        await GPAHelper.ShowLoadingAsync();

                        _createBillReqCache = enterpriseSelectedViewModel.CacheService
                            .Get<GPATrustedBillingBilllDataObj>("TrustebBillingCreateBillReq");

                        if (_createBillReqCache is null)
                            throw new NullReferenceException("REQ TO RE-CREATE BILL IS NULL OR EMPTY");

                        var planActionShowType = (this.ParentViewModel as GPAPlanPricingEnterpriseSelectedV2ViewModel)
                            ?.PlanBillingSharedDataV2Model?.PlanActionShowType;
                        if (planActionShowType != null)
                        {
                            GPAPlanBillingV2Enum.PlanActionShowType planActionShowTypeCurrent = planActionShowType.Value;
                            switch (planActionShowTypeCurrent)
                            {
                                // TOPUP has no case here, so an enterprise top-up remark ends with
                                // an empty subtype.
                                case GPAPlanBillingV2Enum.PlanActionShowType.NEW:
                                    billingSubType =
                                        GPALanguagesHelper.Instance.Text["QRRemarkByNew"];
                                    break;
                            }
                        }

                        billingRole =
                            GPALanguagesHelper.Instance.Text["QRRemarkRoleEnterprise"];

                        _createBillReqCache.IssueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMinutes(-1));
                        _createBillReqCache.DueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMonths(1));
                        _createBillReqCache.BankPrefixVA =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountPrefixVAAPI ??
                            string.Empty;
                        _createBillReqCache.BankName =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankNameAPI ??
                            string.Empty;
                        _createBillReqCache.AccNumber =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountNumber ??
                            string.Empty;
                        _createBillReqCache.Rermark =
                            $"AlnoVik Agent {GPALanguagesHelper.Instance.Text["QRRemarkPlan"]} {billingRole} {billingPlanType} - {billingSubType}";
                        _createBillReqCache.BankAccountId =
                            PlanBillingSharedDataV2Model?.SelectedBank?.BankAccountIdAPI;

                        var respCreateBillResp =
                            await GPAAPIManagement.TrustedBillings.Instance.CreateBillAysnc(_createBillReqCache);
                        if (respCreateBillResp is null)
                            throw new NullReferenceException($"RE-CREATE BILL RESP IS NULL");

                        if (!respCreateBillResp.IsSuccess || respCreateBillResp.Data is null)
                        {
                            if (!respCreateBillResp.IsExpiredRefreshToken)
                                throw new NullReferenceException(
                                    $"RE-CREATE BILL RESP FAIL || DATA IS NULL");
                        }

                        this.PlanBillingSharedDataV2Model.QrImage =
                            Helpers.GPAVisualHelper.GenerateQr(respCreateBillResp?.Data?.QRCodeData);
                        this.PlanBillingSharedDataV2Model.SelectedBank.BankPaymentReference =
                            respCreateBillResp?.Data?.VANumber;
                        this.PlanBillingSharedDataV2Model.PlanInvoices.Id = respCreateBillResp?.Data?.Id;

                        IsQrExpired = false;
                        DisposeOnlyCountdown();
                        StartCountdownAsync();
                    }
                    else
                        throw new Exception("CACHE DATA IS NULL CAN'T UPDATE BILL");
                }

                // The bank's payment reference raises no change of its own, so the shared model's
                // bindings are read again to show the new bill's reference.
                OnPropertyChanged(nameof(PlanBillingSharedDataV2Model));
                #endregion re-gen qr and start countdown
            }
            catch (Exception ex)
            {
                // Through the change hook this also hides the simulator, marks the QR expired and
                // shows the failure hint text.
                IsQrGenerateFailed = true;
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"],
                    BalloonIcon.Error);
                Logger.Error(ex);
            }
            finally
            {
                // Closes the overlay opened inside either branch. It also runs when no branch
                // matched and no overlay was opened.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Cancels the running countdown or poll only if one exists and is not already cancelled. A
        /// null _cts makes the comparison false, so nothing is cancelled. The view is closed either
        /// way, and the loading overlay is closed after that.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Warn($">>> CANCELED PAYMENT");
                _cts?.Cancel();
            }

            CloseAction?.Invoke();

            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Raised by the language service. It rebuilds the texts in the new language.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The failure text takes priority and returns early, leaving QrDescriptionText as it was.
        /// Otherwise the hint shows either "expired" or "expires in". The description shows the
        /// cached bill's due date when it parses and formats. For example, a due date that fails to
        /// parse leaves the plain "scan QR" text.
        /// </summary>
        private void InitializeText()
        {
            try
            {
                if (IsQrGenerateFailed is not null && IsQrGenerateFailed.Value)
                {
                    QrHintText = GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"];
                    return;
                }

                if (IsQrExpired is not null && IsQrExpired.Value)
                    QrHintText = GPALanguagesHelper.Instance.Text["QRCodeExpired"];
                else
                    QrHintText = GPALanguagesHelper.Instance.Text["QRCodeExpiresIn"];

                // Reloaded on every call so that the field follows the parent's cache. If the
                // parent has no cache service, the field becomes null and the description falls
                // back to the plain text.
                var personalSelectedViewModel =
                    ParentViewModel as GPAPlanPricingPersonalSelectedV2ViewModel;
                if (personalSelectedViewModel is not null)
                    _createBillReqCache =
                        personalSelectedViewModel
                            .CacheService?.Get<GPATrustedBillingBilllDataObj>(
                                "TrustebBillingCreateBillReq");

                var enterpriseSelectedViewModel =
                    ParentViewModel as GPAPlanPricingEnterpriseSelectedV2ViewModel;
                if (enterpriseSelectedViewModel is not null)
                    _createBillReqCache =
                        enterpriseSelectedViewModel
                            .CacheService?.Get<GPATrustedBillingBilllDataObj>(
                                "TrustebBillingCreateBillReq");

                QrDescriptionText = GPALanguagesHelper.Instance.Text["NotifyScanQR"];
                if (_createBillReqCache != null)
                {
                    if (!string.IsNullOrEmpty(_createBillReqCache.DueDate))
                    {
                        // The due date is parsed with the ISO pattern that includes milliseconds.
                        // A value in another shape gives null and keeps the plain description.
                        DateTime? parsedDate = GPADateTimeHelper.Parse(
                            _createBillReqCache.DueDate,
                            GPAHelperEnum.DateTimePattern.IsoDateTimeWithMs,
                            GPAHelperEnum.DateTimeDelimiter.Dash
                        );

                        if (parsedDate.HasValue)
                        {
                            var formattedDate = GPADateTimeHelper.Format(
                                parsedDate.Value,
                                GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                GPAHelperEnum.DateTimeDelimiter.Slash
                            );

                            if (!string.IsNullOrEmpty(formattedDate))
                            {
                                QrDescriptionText = $"{GPALanguagesHelper.Instance.Text["NotifyScanQRAt"]} {formattedDate}";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Async void and started without being awaited. It replaces _cts and races CountdownAsync
        /// against PollBillDetailsAsync on the same token, so whichever finishes first decides the
        /// outcome. A paid bill shows success, a failed poll shows an error, and a timeout marks
        /// the QR expired. In each of these cases the view closes. Outside cancellation only logs.
        /// </summary>
        private async void StartCountdownAsync()
        {
            _cts?.Cancel();
            _cts?.Dispose();

            var currentCts = new CancellationTokenSource();
            _cts = currentCts;
            var token = currentCts.Token;

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                var countdownTask = CountdownAsync(token);
                var pollingTask = PollBillDetailsAsync(token);

                // WhenAny does not throw for a faulted or cancelled task. The token check just
                // after it turns an outside cancellation, such as Cancel or DisposeOnlyCountdown,
                // into the quiet cancellation path.
                var completedTask = await Task.WhenAny(countdownTask, pollingTask);
                token.ThrowIfCancellationRequested();

                if (completedTask == pollingTask)
                {
                    // Awaiting the finished task returns its result, or rethrows its exception
                    // into the generic catch block.
                    var isPaymentSuccess = await pollingTask;
                    if (!isPaymentSuccess)
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadInvoiceInfoFailed"],
                            BalloonIcon.Error);
                        CloseAction?.Invoke();
                        return;
                    }

                    // Stops the countdown, which is still running on the same token, before the
                    // success hint and closing.
                    await _cts.CancelAsync();

                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PaymentSuccessful"],
                        BalloonIcon.Info);
                    CloseAction?.Invoke();
                }
                else if (completedTask == countdownTask)
                {
                    Logger.Warn($">>> TIMEOUT REACHED WITHOUT COMPLETION");
                    // Stops the poll, which shares the token, so no late status result can act
                    // after the timeout.
                    await _cts.CancelAsync();

                    IsQrExpired = true;
                    GPAHelper.ShowHintSystemtray(
                        GPALanguagesHelper.Instance.Text["MsgBoxPaymentRequestTimeout"],
                        BalloonIcon.Error);

                    CloseAction?.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Debug($">>> COUNTDOWN OR POLLING WAS CANCELLED");
            }
            catch (Exception ex)
            {
                Logger.Error($"COUNTDOWN FAILED\n{ex}");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PaymentFailed"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                CloseAction?.Invoke();
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();

                // Another call may have replaced _cts while this one ran. The source is cancelled,
                // disposed and cleared only if it is still the one this call created.
                if (_cts != null && _cts == currentCts)
                {
                    if (!_cts.IsCancellationRequested)
                        await _cts.CancelAsync();

                    _cts.Dispose();
                    _cts = null;
                }
            }
        }

        /// <summary>
        /// Polls the bill's status with no countdown, on a fresh cancellation source that replaces
        /// any earlier one. A paid bill shows a success hint. A poll that ends without payment only
        /// logs. In both cases the view closes. Cancellation is logged quietly. The field is
        /// cleared only if no later start has replaced it, but this call's own source is always
        /// disposed.
        /// </summary>
        private async void StartPollingAsync()
        {
            _cts?.Cancel();
            _cts?.Dispose();

            var currentCts = new CancellationTokenSource();
            _cts = currentCts;
            var token = currentCts.Token;

            try
            {
                Logger.Debug($">>> BILL DETAILS POLLING STARTED");

                var isPaymentSuccess = await PollBillDetailsAsync(token);
                token.ThrowIfCancellationRequested();

                if (!isPaymentSuccess)
                {
                    Logger.Debug($">>> BILL DETAILS POLLING FINISHED WITHOUT PAYMENT");
                    CloseAction?.Invoke();

                    return;
                }

                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["PaymentSuccessful"],
                    BalloonIcon.Info);
                CloseAction?.Invoke();
            }
            catch (OperationCanceledException)
            {
                Logger.Debug($">>> BILL DETAILS POLLING WAS CANCELLED");
            }
            catch (Exception ex)
            {
                Logger.Error($"BILL DETAILS POLLING FAILED\n{ex}");
                GPAHelper.ShowHintSystemtray(
                    GPALanguagesHelper.Instance.Text["PaymentFailed"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                CloseAction?.Invoke();
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();

                if (_cts == currentCts)
                    _cts = null;

                currentCts.Dispose();
            }
        }

        /// <summary>
        /// Counts down one second at a time from the configured timeout. For example, with 3 it
        /// shows 3, 2 and 1, each for about a second, and then 0. Cancellation throws from the
        /// token check or from the delay, so 0 is set only when the full time has passed.
        /// </summary>
        private async Task CountdownAsync(CancellationToken token)
        {
            for (int i = _timeoutSeconds; i > 0; i--)
            {
                token.ThrowIfCancellationRequested();

                RemainingSeconds = i;
                await Task.Delay(TimeSpan.FromSeconds(1), token);
            }

            RemainingSeconds = 0;
        }

        /// <summary>
        /// Time between status requests. For example, a bill that becomes paid 12 seconds after
        /// polling starts is seen on the pass at about 15 seconds, plus the time each request
        /// takes.
        /// </summary>
        private static readonly TimeSpan BillPollingInterval = TimeSpan.FromSeconds(5);

        [SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "<Pending>")]
        private async Task<bool> PollBillDetailsAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var billDetail =
                        await GPAAPIManagement.TrustedBillings.Instance.GetBillDetailAysnc(
                            new GPATrustedBillingBilllDataObj()
                            {
                                Id = PlanBillingSharedDataV2Model?.PlanInvoices.Id
                            });

                    if (billDetail?.IsSuccess != true || billDetail.Data == null)
                    {
                        Logger.Warn("TB GET BILL DETAILS FAILED");
                        GPAHelper.ShowHintSystemtray(
                            GPALanguagesHelper.Instance.Text["PaymentFailed"],
                            Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                        
                        // ShowDialog below blocks this poll until the user closes the dialog, and
                        // only then does the method return false.
                        GPAMainDigalogViewModel mainDigalogViewModel = new(new GPADialogActionCertSharedDataModel() { DialogTitle = "AlnoVik Agent" }, _navigationService,
                            GPAGUIEnum.DialogAction.NONE);
                        mainDigalogViewModel.DialogModelBase.WindowTitle = "AlnoVik Agent";
                        var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                        {
                            DataContext = mainDigalogViewModel,
                            Owner = Application.Current.MainWindow,
                            Topmost = true,
                        };

                        GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                        var cancelpaymentViewModel =
                            new GPACancelPaymentViewModel(_navigationService, GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID,
                                parentViewModel: this)
                            {
                                CloseAction = () => generalDialog.Close(),
                                OnCloseResult = (GPAGUIEnum.DialogResultType r) => dialogResultType = r
                            };
                        mainDigalogViewModel.NavigateToDialog(cancelpaymentViewModel);
                        generalDialog.ShowDialog();

                        return false;
                    }

                    var billData = billDetail.Data;
                    // Matches the bill's bank by code, ignoring case. A bill with no bank name, or
                    // an unknown code, stores a null bank info.
                    var bankInfo =
                        GPALanguagesHelper.Instance.BankInformations.FirstOrDefault(b =>
                            !string.IsNullOrEmpty(b.BankCode) &&
                            b.BankCode.ToUpper().Equals(billData.BankName?.ToUpper()));
                    PlanBillingSharedDataV2Model!.PlanInvoices!.BankInfo = bankInfo;
                    PlanBillingSharedDataV2Model!.PlanInvoices!.Status = billData.StatusConverted;
                    PlanBillingSharedDataV2Model!.PlanInvoices!.InvoiceNumber = billData.BillNo;
                    PlanBillingSharedDataV2Model!.PlanInvoices!.InvoiceName = billData.BillTitle;
                    // Missing amounts are formatted as 0. If the helper returns null, an empty
                    // string is stored instead.
                    PlanBillingSharedDataV2Model!.PlanInvoices!.Discount =
                        Helpers.GPAHelper.FormatCommaNumbers(billData.Discount ?? 0) ?? "";
                    PlanBillingSharedDataV2Model!.PlanInvoices!.SubAmount =
                        Helpers.GPAHelper.FormatCommaNumbers(billData.Subtotal ?? 0) ?? "";
                    PlanBillingSharedDataV2Model!.PlanInvoices!.Amount =
                        Helpers.GPAHelper.FormatCommaNumbers(billData.TotalDue ?? 0) ?? "";

                    // The first item's tax label is wrapped in parentheses, so "X" is shown as
                    // "(X)". An empty label keeps the previous value.
                    if (!string.IsNullOrEmpty(billData.ItemProperties?.FirstOrDefault()?.Tax))
                        PlanBillingSharedDataV2Model!.PlanInvoices!.TaxValue =
                            $"({billData.ItemProperties.First().Tax})";

                    PlanBillingSharedDataV2Model!.PlanInvoices!.TaxCalculated =
                        Helpers.GPAHelper.FormatCommaNumbers(billData.Tax ?? 0) ?? "";

                    // A created or paid date that does not parse leaves the previous text on the
                    // invoice.
                    var dateCreated = GPADateTimeHelper.ParseISOUtcToGMT7(billData.CreatedAt!);
                    if (dateCreated.HasValue)
                    {
                        PlanBillingSharedDataV2Model!.PlanInvoices!.DateCreated =
                            GPADateTimeHelper.Format(dateCreated.Value,
                                GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                GPAHelperEnum.DateTimeDelimiter.Slash);
                    }

                    var paidDate = GPADateTimeHelper.ParseISOUtcToGMT7(billData.PaidDate!);
                    if (paidDate.HasValue)
                    {
                        PlanBillingSharedDataV2Model!.PlanInvoices!.PaidDate =
                            GPADateTimeHelper.Format(paidDate.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                GPAHelperEnum.DateTimeDelimiter.Slash);
                    }


                    var isPaymentSuccessful = IsPaymentSuccessful(billData.StatusConverted);
                    if (isPaymentSuccessful)
                    {
                        Logger.Debug($">>> PAYMENT SUCCESS");
                        GPAPlanPricingPaymentInvoiceV2ViewModel planPricingPaymentInvoiceV2ViewModel =
                            new(_navigationService, parentViewModel: this, PlanBillingSharedDataV2Model!);
                        // Navigation happens before the server time is fetched, so the invoice
                        // view opens even if that lookup is slow.
                        _navigationService.NavigateTo(planPricingPaymentInvoiceV2ViewModel);
                        var paymentTime = await Helpers.GPAHelper.GetServerTimeAndParseGMT7(
                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                            GPAHelperEnum.DateTimeDelimiter.Slash);
                        GPANotificationsService.Instance.Add(new()
                        {
                            TitleKey = "PaymentSuccessful",
                            SubTitleKey = "NotificationsPaySuccessSubTitle",
                            IsNew = true,
                            DateTime = paymentTime,
                            Data = PlanBillingSharedDataV2Model?.PlanInvoices ?? new(),
                            Type = GPASettingsEnum.NotifiationsType.SYSTEM,
                        });
                        return true;
                    }
                    else if (billData.StatusConverted == GPAPlanBillingV2Enum.InvoiceStatus.IN_PROCESS)
                    {
                        Logger.Debug($">>> PAYMENT NOT COMPLETED. STATUS: {billData.StatusConverted}");
                    }
                    else
                    {
                        Logger.Error($">>> PAYMENT NOT COMPLETED. STATUS: {billData.StatusConverted}");
                        GPAMainDigalogViewModel mainDigalogViewModel = new(new GPADialogActionCertSharedDataModel() { DialogTitle = "AlnoVik Agent" }, _navigationService,
                            GPAGUIEnum.DialogAction.NONE);
                        mainDigalogViewModel.DialogModelBase.WindowTitle = "AlnoVik Agent";
                        var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                        {
                            DataContext = mainDigalogViewModel,
                            Owner = Application.Current.MainWindow,
                            Topmost = true,
                        };

                        GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;
                        var cancelpaymentViewModel =
                            new GPACancelPaymentViewModel(_navigationService, GPAGUIEnum.DialogAction.CANCEL_PAYMENT_QR_INVALID,
                                parentViewModel: this)
                            {
                                CloseAction = () => generalDialog.Close(),
                                OnCloseResult = (GPAGUIEnum.DialogResultType r) => dialogResultType = r
                            };
                        mainDigalogViewModel.NavigateToDialog(cancelpaymentViewModel);
                        generalDialog.ShowDialog();
                        // The failure notification is added only after the dialog closes, and it
                        // carries the server time from that moment.
                        var paymentTime = await Helpers.GPAHelper.GetServerTimeAndParseGMT7(
                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                            GPAHelperEnum.DateTimeDelimiter.Slash);
                        GPANotificationsService.Instance.Add(new()
                        {
                            TitleKey = "PaymentFailed",
                            SubTitleKey = "QRPaymentInvalidTitle",
                            IsNew = true,
                            DateTime = paymentTime,
                            Data = PlanBillingSharedDataV2Model?.PlanInvoices ?? new(),
                            Type = GPASettingsEnum.NotifiationsType.SYSTEM,
                        });
                        return false;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error($"POLL BILL DETAILS FAILED\n{ex}");
                }

                // The delay uses the token, so a cancellation during the wait ends the loop by
                // throwing instead of starting another pass.
                await Task.Delay(BillPollingInterval, token);
            }

            return false;
        }

        /// <summary>
        /// Only PAID counts as success. IN_PROCESS is handled by the caller, and every other status
        /// is treated as a failure.
        /// </summary>
        private static bool IsPaymentSuccessful(GPAPlanBillingV2Enum.InvoiceStatus invoiceStatus)
        {
            return invoiceStatus == GPAPlanBillingV2Enum.InvoiceStatus.PAID;
        }

        /// <summary>
        /// Cancels and releases any running countdown or poll before base.Dispose. The finally
        /// block makes the base dispose run even if cancelling throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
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
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Stops and clears any running countdown or poll without disposing the view model. It is
        /// used before the simulator dialogs and before RefreshQR restarts the countdown.
        /// </summary>
        public void DisposeOnlyCountdown()
        {
            try
            {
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
                Logger.Error($"DISPOSE ONLY COUNTDOWN FAILED", ex);
            }
        }
    }
}
