#region #================================================ NAMESPACES, LIBRARIES ================================================#

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

#endregion #=============================================================================================================#

#region #================================================ MAIN CLASS ================================================#

namespace ValleVia.ViewModels.Controls.PlanBilling.Personal
{
    /// <summary>
    /// ViewModel responsible for handling the payment process on the Personal Plan page.
    /// 
    /// Main responsibilities:
    /// - Determine the operation type (UPGRADE / DOWNGRADE / SWITCH) via ParentViewModel.SelectedPlanInfo.PlanConfirmType.
    /// - Display price and number of documents in word-based format.
    /// - Show a payment simulation overlay, then a countdown before simulating success or timeout.
    /// - Update shared data (PlanBillingSharedDataModel) and navigate to the "Payment Completed" screen.
    /// - Send notifications (MVVM Messaging) to other screens that the payment is complete.
    /// 
    /// Toast notifications (localized through language keys): upgraded / downgraded / switched to the selected plan package.
    /// </summary>
    public partial class GPAPlanBillingPersonalPaymentViewModel : GPABaseViewModel
    {
        #region #================================================ PRIVATE FIELD ================================================#

        /// <summary>
        /// This may be null. Back and the completion methods then skip navigation.
        /// </summary>
        private readonly GPANavigationService? _navigationService;

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

        [ObservableProperty]
        private GPAAuthSharedDataModel? _authSharedDataModel;

        [ObservableProperty]
        private GPABaseViewModel? _rootViewModel;

        [ObservableProperty]
        private GPAPlanBillingPersonalPackageInfoViewModel? _parentViewModel;

        [ObservableProperty]
        private string? _totalAmount;

        [ObservableProperty]
        private string? _totalAmountFinal;

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanType? _targetPlanTypePayment;

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanType? _newPlanTypePayment;

        private CancellationTokenSource? _cts;

        #endregion #=============================================================================================================#

        #region #================================ DILOG ACTION PROPERTIES ===============================#

        /// <summary>
        /// Action injected from the View (window close), invoked in Cancel/Timeout/OnProcessCompleted.
        /// </summary>
        public Action? CloseAction { get; set; }

        [ObservableProperty]
        private int _remainingSeconds;

        /// <summary>
        /// The value is formatted as minutes and seconds, for example 5 gives "00:05". Only the
        /// minutes component is shown, so 3600 seconds would read "00:00".
        /// </summary>
        public string RemainingTimeFormatted
            => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

        partial void OnRemainingSecondsChanged(int value)
        {
            // RemainingTimeFormatted is derived, so it needs its own change notification whenever
            // the seconds change.
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }

        #endregion #=============================================================================================================#

        #region #================================ PLAN BILLING PAYMENT (PAY AS YOU SIGN) ===============================#

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPaymentViewModel)));

        [ObservableProperty]
        private string _labelTextCyclePrice = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.PlanBillingsBillingCycle.ToString());

        [ObservableProperty]
        private string _labelTextSignatures = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.Signatures.ToString());

        [ObservableProperty]
        private string _napas247SVGLogoName = GPAGUIEnum.SvgIconName.NAPAS247.GetDescription();

        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        [ObservableProperty]
        private bool _isPayAsYouSignPlanTarget = false;

        [ObservableProperty]
        private string _expansionIconBank = "0.8*";

        /// <summary>
        /// This is the countdown length in seconds. One second passes per loop step before the
        /// result is drawn.
        /// </summary>
        [ObservableProperty]
        private int _timeoutSeconds = 5;

        /// <summary>
        /// This is the default deduction that the regular plan-change path parses and subtracts.
        /// The pay-per-signature and switch paths overwrite it.
        /// </summary>
        [ObservableProperty]
        private string? _totalDeductionAmount = "25,000";

        #endregion #=============================================================================================================#

        #region #================================================ PUBLIC METHOD ================================================#

        /// <summary>
        /// This constructor does no setup. There are no shared models and no parent, so Back and
        /// payment completion skip their navigation.
        /// </summary>
        public GPAPlanBillingPersonalPaymentViewModel() { }

        /// <summary>
        /// Constructor: receives navigation service, root context ViewModel and parent ViewModel.
        /// - Extracts plan & auth information.
        /// - Sets up prices/"word-based display" for words based on the target plan.
        /// </summary>
        public GPAPlanBillingPersonalPaymentViewModel(GPANavigationService? navigationService, GPABaseViewModel? rootViewModel, GPABaseViewModel? parentViewModel)
        {
            // The field initializers have already run by this point. These lines assign the same
            // values again so that this constructor sets up all the state it relies on.
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPaymentViewModel)));
            _labelTextCyclePrice = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.PlanBillingsBillingCycle.ToString());
            _labelTextSignatures = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.Signatures.ToString());
            _napas247SVGLogoName = GPAGUIEnum.SvgIconName.NAPAS247.GetDescription();
            _isPayAsYouSignPlan = false;
            _isPayAsYouSignPlanTarget = false;
            _expansionIconBank = "0.8*";
            _timeoutSeconds = 5;
            _totalDeductionAmount = "25,000";

            _navigationService = navigationService;
            RootViewModel = rootViewModel;
            ParentViewModel = parentViewModel as GPAPlanBillingPersonalPackageInfoViewModel;

            if (RootViewModel is GPAMainPlanBillingViewModel mainVM)
            {
                PlanBillingSharedDataModel = mainVM.PlanBillingSharedDataModel;

                if (PlanBillingSharedDataModel != null)
                {
                    if (PlanBillingSharedDataModel.SelectedBank != null)
                    {
                        // The banks with these ids get their icon scaled to 0.6 on both axes. Any
                        // other bank keeps its own scale, and the icon column is narrowed from
                        // 0.8* to 0.5* instead.
                        switch (PlanBillingSharedDataModel.SelectedBank.Id)
                        {
                            case 1:
                            case 2:
                            case 5:
                            case 8:
                            case 12:
                            case 16:
                            case 23:
                            case 25:
                                PlanBillingSharedDataModel.SelectedBank.BankIconScaleX = "0.6";
                                PlanBillingSharedDataModel.SelectedBank.BankIconScaleY = "0.6";
                                break;
                            default:
                                ExpansionIconBank = "0.5*";
                                break;
                        }
                    }
                }

                AuthSharedDataModel = mainVM.AuthSharedDataModel;
            }

            if (ParentViewModel != null)
            {
                // Analyze target plan type → set flag for payment/word upgrade format
                switch (ParentViewModel.TargetPlanInfo?.PlanType)
                {
                    // Only the monthly and annual display types have a payment counterpart. Any
                    // other type leaves TargetPlanTypePayment null.
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        TargetPlanTypePayment = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT;
                        break;
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        TargetPlanTypePayment = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT;
                        break;
                }

                // This is the same mapping for the plan being bought. A type other than monthly or
                // annual leaves NewPlanTypePayment null.
                switch (ParentViewModel.SelectedPlanInfo?.PlanType)
                {
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        NewPlanTypePayment = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT;
                        break;
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        NewPlanTypePayment = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT;
                        break;
                }

                IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;
                IsPayAsYouSignPlanTarget = ParentViewModel.IsPayAsYouSignPlanTarget;

                // This starts at 0. It is the amount shown whenever no branch can parse its
                // inputs.
                decimal finalAmountCalculated = new decimal();

                if (IsPayAsYouSignPlan)
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.Price.ToString());
                    // This suffix is the literal " VND" and is not localized, unlike the
                    // regular-plan branch below.
                    TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated + " VND";
                    TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;

                    // Switching away from the pay-per-signature plan with credit: the target
                    // amount is the credit. Credit is only subtracted when it does not exceed the
                    // new plan's total. Example: total 300,000 and credit 100,000 gives 200,000.
                    // Total 50,000 and credit 100,000 gives 50,000, so the full total is charged.
                    // If either value fails to parse, the amount stays 0.
                    if (ParentViewModel?.IsShowSwitchPayAsSignToOtherGradeZeroAmount == true)
                    {
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), out decimal totalAmount))
                        {
                            if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal totalAmountTarget))
                            {
                                if (totalAmount < totalAmountTarget)
                                {
                                    finalAmountCalculated = totalAmount;
                                }
                                else
                                {
                                    finalAmountCalculated = totalAmount - totalAmountTarget;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal totalAmountTarget))
                        {
                            // The deduction is forced to "0" on this path, so the final amount
                            // always equals the target amount. Example: target 150,000 gives
                            // 150,000.
                            TotalDeductionAmount = "0";

                            if (decimal.TryParse(TotalDeductionAmount, out decimal totalDeductionAmount))
                            {
                                finalAmountCalculated = totalAmountTarget - totalDeductionAmount;
                            }
                        }
                    }
                }
                else
                {
                    // Calculate basic prices
                    TotalAmount = ParentViewModel.SelectedPlanInfo?.TotalAmount + " " + GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.VND.ToString()];

                    // When the parent marks this switch as zero-amount, the final amount is 0,
                    // whatever the credit is. The credit is still shown as the deduction.
                    if (ParentViewModel?.IsShowSwitchPayAsSignToOtherGradeZeroAmount == true)
                    {
                        TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;
                        finalAmountCalculated = default;
                    }
                    else if (ParentViewModel?.IsSwitchPayAsSignToOtherGrade == true)
                    {
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), out decimal totalAmount))
                        {
                            if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal totalAmountTarget))
                            {
                                TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;

                                if (totalAmount < totalAmountTarget)
                                {
                                    finalAmountCalculated = totalAmount;
                                }
                                else
                                {
                                    finalAmountCalculated = totalAmount - totalAmountTarget;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For a regular plan change the deduction is the current
                        // TotalDeductionAmount text, which starts as "25,000". Both are parsed with
                        // the invariant culture. Example: total 500,000 gives 475,000. A total under
                        // 25,000 is charged in full.
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal totalAmount))
                        {
                            if (decimal.TryParse(TotalDeductionAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal totalDuctionAmount))
                            {
                                if (totalAmount < totalDuctionAmount)
                                {
                                    finalAmountCalculated = totalAmount;
                                }
                                else
                                {
                                    finalAmountCalculated = totalAmount - totalDuctionAmount;
                                }
                            }
                        }
                    }
                }

                // N0 prints the decimal with group separators and no fraction digits, followed by
                // the localized currency word. Example: 475000 becomes "475,000 VND" under a
                // comma-grouping culture.
                TotalAmountFinal = $"{finalAmountCalculated:N0} {GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.VND.ToString()]}";

                // For a downgrade, the computed amount is replaced by the TotalAmount text.
                // TotalAmount is a string, so the N0 specifier leaves it unchanged, and it keeps
                // whatever currency suffix was appended above.
                if (ParentViewModel?.IsDowngrade == true)
                {
                    TotalAmountFinal = $"{TotalAmount:N0}";
                }
            }

            // The payment screen hides the role-swap button and sets a fixed window title.
            AppModelBase.IsSwapRoleButtonVisible = false;
            AppModelBase.WindowTitle = "Plans And Billing";

            // Subscribe to language change event to update Label Text
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Command to simulate the payment process (only for test purposes).
        /// On completion, navigates to the payment completion screen.
        /// </summary>
        [RelayCommand]
        public void PaidSimulator()
        {
            // The overlay stays up until the countdown's finally block closes it.
            GPALoadingViewModel.ShowOverlay(0);
            StartCountdownAsync();
        }

        /// <summary>
        /// Command to handle the payment process if the amount is zero
        /// On completion, navigates to the payment completion screen.
        /// </summary>
        [RelayCommand]
        public void PaymentZero()
        {
            // The try block covers only the synchronous start. Failures after the first await are
            // handled inside StartCountdownAsync.
            try
            {
                GPALoadingViewModel.ShowOverlay(0);
                StartCountdownAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Command to cancel simulating the payment process (return after user clicks "Cancel").
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            // The warning toast is shown only while a countdown is still live. If no countdown
            // exists, or it has already been cancelled, nothing is shown, but the dialog still
            // closes.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Warn(">>> USER CANCELED AUTHENTICATION DIALOG");
                // Toast: notify the user that the request was refused
                GPAHelper.ShowHintSystemtray("The authentication request was denied by the user", BalloonIcon.Error, 5000);
                _cts?.Cancel();
            }

            // Close WPF Window (if View injects Action)
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Command to simulate logic when the user clicks "Back" (in this screen).
        /// - Checks BackStack to ensure it is possible to return to the parent screen.
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            try
            {
                // Without a navigation service or a parent there is nowhere to go back to, so the
                // method does nothing.
                if (_navigationService == null || ParentViewModel == null)
                {
                    return;
                }

                _navigationService.NavigateTo(ParentViewModel);

                // The top entry is removed only when it points back to the parent. This way an
                // unrelated entry pushed by another screen is left in place.
                if (GPABaseViewModel.BackStack.Count > 0)
                {
                    var backToViewArgs = GPABaseViewModel.BackStack.Peek();

                    if (backToViewArgs.ViewModelToBack == ParentViewModel)
                    {
                        GPABaseViewModel.BackStack.Pop();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Simulates a countdown in async style:
        /// - Countdown from n down to 1 seconds.
        /// - After countdown:
        ///   - If CancellationToken.IsCancellationRequested == false → Randomly simulates success or timeout.
        ///   - If IsCancellationRequested == true → Stop.
        /// </summary>
        private async void StartCountdownAsync()
        {
            //Open cancellation handle each time a new countdown is called.
            _cts = new CancellationTokenSource();
            // This is async void, so nothing awaits it. Every exception must be handled inside
            // this method, or it would escape to the dispatcher.
            try
            {
                // Log info: Countdown has started
                Logger.Debug($">>> COUNTDOWN STARTED {TimeoutSeconds} SECONDS");

                // Countdown loop
                for (int i = TimeoutSeconds; i > 0; i--)
                {
                    RemainingSeconds = i;
                    // Cancelling _cts makes this delay throw TaskCanceledException, which ends the
                    // loop without reaching the random result.
                    await Task.Delay(1000, _cts.Token);
                }

                // When countdown ends, random success or timeout
                Random rnd = new Random();
                // Next(0, 5) yields 0 to 4. Values 0 to 3 complete the payment and 4 times out, so
                // the split is 4 out of 5.
                int resultNotifyMsg = rnd.Next(0, 5); // 0..3 = 80% success, 4 = 20% timeout
                switch (resultNotifyMsg)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        OnProcessCompleted(); // Find result calculated and processed
                        break;
                    default:
                        // Simulate a timeout case
                        Logger.Debug(">>> SIMULATING TIMEOUT (WAITING UNTIL COUNTDOWN ENDS)");
                        OnTimeout();
                        break;
                }
            }
            catch (TaskCanceledException)
            {
                // This case occurs when _cts.Cancel() was called earlier (e.g., Cancel button or Completed earlier than the timeout).
                Logger.Debug(">>> COUNTDOWN WAS CANCELED (PROCESS FINISHED EARLY)");
            }
            catch (Exception ex)
            {
                // Handle any exceptions from await Task.Delay (other exceptions)
                Logger.Error("COUNTDOWN FAILED", ex);
                // On an unexpected error the dialog is closed, the same way a timeout closes it.
                CloseAction?.Invoke();
            }
            finally
            {
                // The loading overlay opened by PaidSimulator or PaymentZero is closed on every
                // path: success, timeout, cancellation or error.
                GPALoadingViewModel.SharedLoading?.SafeClose();
            }
        }

        /// <summary>
        /// Determine upgrade / downgrade / switch and update display toast message accordingly.
        /// After successful payment (simulated):
        ///  - Check combination state (success + upgrade/downgrade).
        ///  - Update InvoicePaidInfoModel in PlanBillingSharedDataModel.
        ///  - Navigate to the payment completion screen.
        ///  - Send MVVM message to other screens.
        /// </summary>
        public void OnProcessCompleted()
        {
            // This guard makes completion run at most once per countdown. The Cancel right after
            // it means a later call, or a Cancel click, finds the token already cancelled and does
            // nothing. With no countdown started (_cts null), the whole body is skipped.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");
                // The token is cancelled before any toast or navigation. A still-pending
                // Task.Delay then ends through the TaskCanceledException path rather than reaching
                // a second result.
                _cts?.Cancel(); // Markup canceled before display toast success

                // The simulated payment result is randomized
                Random rnd = new Random();
                // Next(0, 9) yields 0 to 8, so 8 of the 9 outcomes count as success.
                bool resultSuccess = rnd.Next(0, 9) < 8;

                if (resultSuccess)
                {
                    // Toast notification: "Payment successful"
                    string msgPaymentSuccess = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgPaymentSuccessActivated.ToString()];
                    string targetPlanPaymentNameString = string.Empty;

                    switch (ParentViewModel?.SelectedPlanInfo?.PlanType)
                    {
                        case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                            targetPlanPaymentNameString = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT.GetDescription();
                            break;
                        case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                            targetPlanPaymentNameString = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT.GetDescription();
                            break;
                    }

                    switch (ParentViewModel?.SelectedPlanInfo?.PlanConfirmType)
                    {
                        case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                            msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessUpgradeTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription() + $" ({targetPlanPaymentNameString})";
                            break;
                        case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                            msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessDowngradeTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription() + $" ({targetPlanPaymentNameString})";
                            break;
                        default:
                            // If it is not any of those cases = SWITCH case
                            if (IsPayAsYouSignPlan)
                            {
                                msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessSwitchedTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription() + $" ({ParentViewModel?.SelectedPlanInfo?.ConvertedSignatures} {LabelTextSignatures})";
                            }
                            else
                            {
                                msgPaymentSuccess = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessSwitchedTo.ToString()] + " " + ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription();
                            }
                            break;
                    }

                    // Toast notification: “Payment successful to the chosen plan”
                    GPAHelper.ShowHintSystemtray(msgPaymentSuccess, BalloonIcon.Info, 5000);

                    // The toast above is shown even if one of these is null. In that case no
                    // invoice is recorded, no navigation happens and no message is sent, but the
                    // dialog still closes.
                    if (_navigationService != null && RootViewModel != null
                        && ParentViewModel != null && PlanBillingSharedDataModel != null)
                    {
                        // Create data model for paid invoice
                        PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
                        {
                            InvoiceNumber = rnd.Next(1, 1000),
                            PlanInfo = PlanBillingSharedDataModel.PlanInfo,
                            SelectedPlanInfo = ParentViewModel.SelectedPlanInfo,
                        };

                        // Move to "Payment Completion" screen
                        var paymentCompletedVM = new GPAPlanBillingPersonalPaidViewModel(_navigationService, RootViewModel, this);
                        _navigationService.NavigateTo(paymentCompletedVM);
                        // The push happens after navigating, so Back on the completion screen can
                        // return to this view model.
                        GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));

                        // MVVM Messaging: Notify that the payment process is complete
                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.PERSONAL_PLAN_BILLING_PAYMENT_COMPLETED, PlanBillingSharedDataModel ?? new object()));
                    }
                }
                else
                {
                    // Toast notification: “Payment failed”
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgPurchaseCancelled.ToString()], BalloonIcon.Error, 5000);
                }

                // The dialog closes after both success and failure.
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// Simulates a payment that always succeeds (only for test purposes).
        /// Determine upgrade / downgrade / switch and update display toast message accordingly.
        /// After successful payment (simulated):
        ///  - Check combination state (success + upgrade/downgrade).
        ///  - Update InvoicePaidInfoModel in PlanBillingSharedDataModel.
        ///  - Navigate to the payment completion screen.
        ///  - Send MVVM message to other screens.
        /// </summary>
        public void OnProcessCompletedPaidSimulator()
        {
            // Here the payment result is always successful then the flow just does like with the conditional flow is OnProcessCompleted()
            Random rnd = new Random();
            bool resultSuccess = true;

            if (resultSuccess)
            {
                // Toast notification: "Payment successful"
                string msgPaymentSuccess = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgPaymentSuccessActivated.ToString()];
                string targetPlanPaymentNameString = string.Empty;

                switch (ParentViewModel?.SelectedPlanInfo?.PlanType)
                {
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        targetPlanPaymentNameString = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT.GetDescription();
                        break;
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        targetPlanPaymentNameString = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT.GetDescription();
                        break;
                }

                switch (ParentViewModel?.SelectedPlanInfo?.PlanConfirmType)
                {
                    case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                        msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessUpgradeTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription() + $" ({targetPlanPaymentNameString})";
                        break;
                    case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                        msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessDowngradeTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription() + $" ({targetPlanPaymentNameString})";
                        break;
                    default:
                        // If it is not any of those cases = SWITCH case
                        if (IsPayAsYouSignPlan)
                        {
                            msgPaymentSuccess = $"{GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessSwitchedTo.ToString()]} " + ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription() + $" ({ParentViewModel?.SelectedPlanInfo?.ConvertedSignatures} {LabelTextSignatures})";
                        }
                        else
                        {
                            msgPaymentSuccess = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxPaymentSuccessSwitchedTo.ToString()] + " " + ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription();
                        }
                        break;
                }

                // Toast notification: “Payment successful to the chosen plan”
                GPAHelper.ShowHintSystemtray(msgPaymentSuccess, BalloonIcon.Info, 5000);

                // This is the same rule as in OnProcessCompleted. The toast is always shown, but
                // the invoice, navigation and message need all four references. Unlike
                // OnProcessCompleted, this method does not check or cancel _cts.
                if (_navigationService != null && RootViewModel != null
                    && ParentViewModel != null && PlanBillingSharedDataModel != null)
                {
                    // Create data model for paid invoice
                    PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
                    {
                        InvoiceNumber = rnd.Next(1, 1000),
                        PlanInfo = PlanBillingSharedDataModel.PlanInfo,
                        SelectedPlanInfo = ParentViewModel.SelectedPlanInfo,
                    };

                    // Move to "Payment Completion" screen
                    var paymentCompletedVM = new GPAPlanBillingPersonalPaidViewModel(_navigationService, RootViewModel, this);
                    _navigationService.NavigateTo(paymentCompletedVM);
                    GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));

                    // MVVM Messaging: Notify that the payment process is complete
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.PERSONAL_PLAN_BILLING_PAYMENT_COMPLETED, PlanBillingSharedDataModel ?? new object()));
                }
            }
            else
            {
                // Toast notification: “Payment failed”
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgPurchaseCancelled.ToString()], BalloonIcon.Error, 5000);
            }

            // The dialog closes whether or not the invoice and navigation steps ran.
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Simulate timeout:
        /// - Display notification "Request timed out".
        /// - Close dialog.
        /// </summary>
        private void OnTimeout()
        {
            Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxAuthRequestTimeout.ToString()], BalloonIcon.Error, 5000);
            CloseAction?.Invoke();
        }

        #endregion #=============================================================================================================#

        #region #================================================ DISPOSE METHOD ================================================#

        /// <summary>
        /// Cancel CancellationTokenSource (if still active) when ViewModel is disposed.
        /// </summary>
        public override void Dispose()
        {
            // The source is cancelled before being disposed so that any pending delay ends.
            // Setting it to null afterwards makes Cancel and OnProcessCompleted skip their guarded
            // work.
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
            }
            finally
            {
                // The base dispose runs even if cancelling or disposing the source throws.
                base.Dispose();
            }
        }

        /// <summary>
        /// Handle language change event (sets the Label Text - cycle price and signatures)
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // The signatures label is refreshed on every language change. The cycle or price
                // label follows IsPayAsYouSignPlan, matching the choice made in the constructor.
                LabelTextSignatures = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.Signatures.ToString());

                if (IsPayAsYouSignPlan)
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.Price.ToString());
                }
                else
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue(GPALanguagesEnum.Keys.PlanBillingsBillingCycle.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion #=============================================================================================================#
    }
}

#endregion #=============================================================================================================#
