/*
 * Drives the enterprise plan payment screen: the constructor takes the shared plan and auth data
 * from the root plan-billing view model and the plan details from the parent package-info view
 * model, sets the bank icon sizing, and computes the displayed total, deduction and amount due.
 * The pay commands show the loading overlay and start a ten-second countdown; when it runs out, it
 * randomly either completes the payment or times out. Completion builds a localized tray message,
 * stores an invoice record in the shared plan data, navigates to a paid view, pushes a back entry
 * and broadcasts a completion message. Cancel, the completion handler and Dispose all use the same
 * countdown cancellation source, and cancelling it ends the countdown early.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using ValleVia.ViewModels.General;
using ValleVia.Views.Controls.Auth;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Wpf.Ui.Controls;

namespace ValleVia.ViewModels.Controls.PlanBilling.Enterprise
{
    /// <summary>
    /// Represents the ViewModel that acts as an intermediary between the view and the model for managing the enterprise payment.
    /// </summary>
    public partial class GPAPlanBillingEnterprisePaymentViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Action to close the window.
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// A private read-only instance of a navigation service that manages the navigation between the views in the application.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// The logger is named from whatever GPAAssemblyHelper.RemoveNamespaceFromType returns for
        /// this type, so log lines from this view model share that name.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterprisePaymentViewModel)));

        /// <summary>
        /// The observable value of payment shared data.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

        /// <summary>
        /// The observable value of auth shared data.
        /// </summary>
        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        /// <summary>
        /// The observable value of the root view model.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel _rootViewModel;

        /// <summary>
        /// The observable value of the parent view model.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingEnterprisePackageInfoViewModel _parentViewModel;

        /// <summary>
        /// Starts as the billing-cycle caption. The constructor switches it to the "Price" text for
        /// pay-as-you-sign plans, and OnLanguageChanged re-reads it using the same rule.
        /// </summary>
        [ObservableProperty]
        private string _labelTextCyclePrice = GPALanguageService.Instance.GetValue("PlanBillingsBillingCycle");

        [ObservableProperty]
        private string _labelTextSignatures = GPALanguageService.Instance.GetValue("Signatures");


        /// <summary>
        /// Display text made of an amount and the localized VND unit. It comes from the shared plan
        /// for pay-as-you-sign plans and from the selected plan otherwise.
        /// </summary>
        [ObservableProperty]
        private string _totalAmount;

        /// <summary>
        /// Amount due, computed once in the constructor from the total and the deduction. It is
        /// shown with no decimals unless the parent marks a downgrade.
        /// </summary>
        [ObservableProperty]
        private string _totalAmountFinal;

        /// <summary>
        /// Payment-type counterpart of the parent's target plan type. It stays null when that plan
        /// type is neither monthly nor annual display.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingEnum.PlanType? _targetPlanTypePayment;

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanType? _newPlanTypePayment;

        [ObservableProperty]
        private string _napas247SVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.NAPAS247);

        [ObservableProperty]
        private string _acbLogoSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.ACB_LOGO);

        /// <summary>
        /// Copied from the parent in the constructor. It chooses the pricing branch, the caption
        /// text and the wording of the success message.
        /// </summary>
        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        [ObservableProperty]
        private bool _isPayAsYouSignPlanTarget = false;

        /// <summary>
        /// Star-sized width for the bank icon area. It stays at 0.8* for the listed bank ids, and
        /// the constructor lowers it to 0.5* for every other bank.
        /// </summary>
        [ObservableProperty]
        private string _expansionIconBank = "0.8*";

        /// <summary>
        /// Cancellation source for the running countdown. Cancel, OnProcessCompleted and Dispose
        /// read or cancel it. While it is null, their checks of `IsCancellationRequested == false`
        /// evaluate to false and their branches are skipped.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Countdown length. StartCountdownAsync counts down from this value to 1, one second per
        /// step.
        /// </summary>
        private readonly int _timeoutSeconds = 10;

        [ObservableProperty]
        private int _remainingSeconds;

        /// <summary>
        /// RemainingTimeFormatted is computed and has no backing field, so it gets no change
        /// notification of its own. Raising one here keeps the bound mm:ss text in step with each
        /// tick.
        /// </summary>
        partial void OnRemainingSecondsChanged(int value)
        {
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }

        /// <summary>
        /// Formats whole seconds as minutes and seconds, for example 10 gives "00:10" and 75 gives
        /// "01:15".
        /// </summary>
        public string RemainingTimeFormatted => TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

        /// <summary>
        /// Default deduction. The plain-plan branch of the constructor keeps it and parses it with
        /// the invariant culture, where the comma is a group separator, so it counts as 25000. The
        /// other branches overwrite it.
        /// </summary>
        [ObservableProperty]
        private string _totalDeductionAmount = "25,000";

        /// <summary>
        /// Leaves the navigation service and the parent null. Back then returns at once, and the
        /// completion handlers skip navigation and the invoice record.
        /// </summary>
        public GPAPlanBillingEnterprisePaymentViewModel()
        {
        }

        /// <summary>
        /// Initializes the payment view model from the navigation service, the root view model and the parent view model.
        /// </summary>
        public GPAPlanBillingEnterprisePaymentViewModel(GPANavigationService navigationService, GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
        {
            // The parent is expected to be the enterprise package-info view model. Any other type
            // leaves ParentViewModel null, and then all of the amount calculation below is
            // skipped.
            _navigationService = navigationService;
            RootViewModel = rootViewModel;
            ParentViewModel = parentViewModel as GPAPlanBillingEnterprisePackageInfoViewModel;

            // The shared plan and auth data are only taken when the root is the main plan-billing
            // view model. Otherwise they stay null, and the pay-as-you-sign total below shows no
            // amount.
            if (RootViewModel is GPAMainPlanBillingViewModel mainPlanBillingViewModel)
            {
                PlanBillingSharedDataModel = mainPlanBillingViewModel.PlanBillingSharedDataModel;
                AuthSharedDataModel = mainPlanBillingViewModel.AuthSharedDataModel;

                if (PlanBillingSharedDataModel != null && PlanBillingSharedDataModel.SelectedBank != null)
                {
                    // The listed bank ids get their icon scaled to 0.6 on both axes and keep the
                    // wider 0.8* area. Every other id keeps its own scale but gets the narrower
                    // 0.5* area.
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

            if (ParentViewModel != null)
            {
                // Maps the display plan types to their payment types for the view. Plan types
                // without a case leave the property null.
                switch (ParentViewModel.TargetPlanInfo?.PlanType)
                {
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        TargetPlanTypePayment = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT;
                        break;
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        TargetPlanTypePayment = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT;
                        break;
                }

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

                // Stays 0 whenever a parse below fails or a branch sets no value, so a malformed
                // amount shows as zero due, not as an error.
                decimal finalAmount = 0;

                // Pay-as-you-sign branch: the price comes from the shared plan, and the deduction
                // shows the target plan's calculated amount.
                if (IsPayAsYouSignPlan)
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue("Price");
                    TotalAmount = $"{PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated} {GPALanguagesHelper.Instance.Text["VND"]}";
                    TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;

                    if (ParentViewModel.IsShowSwitchPayAsSignToOtherGradeZeroAmount == true)
                    {
                        // These two parses use the current culture, unlike the invariant-culture
                        // parses in the plain-plan branch.
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), out decimal selectedAmount))
                        {
                            if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal targetAmount))
                            {
                                // When the selected amount is below the target amount, the whole
                                // selected amount is due; otherwise the difference is due. For
                                // example, 500000 selected against 200000 target gives 300000,
                                // while 150000 against 200000 gives 150000.
                                finalAmount = selectedAmount < targetAmount ? selectedAmount : selectedAmount - targetAmount;
                            }
                        }
                    }
                    else
                    {
                        // Without the zero-amount flag, the deduction is forced to "0". That value
                        // parses to 0, so the amount due equals the target plan's calculated
                        // amount.
                        if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal targetAmount))
                        {
                            TotalDeductionAmount = "0";
                            if (decimal.TryParse(TotalDeductionAmount, out decimal deductionAmount))
                            {
                                finalAmount = targetAmount - deductionAmount;
                            }
                        }
                    }
                }
                else
                {
                    // Every non-pay-as-you-sign case shows the selected plan's total as the price.
                    TotalAmount = $"{ParentViewModel.SelectedPlanInfo?.TotalAmount} {GPALanguagesHelper.Instance.Text["VND"]}";

                    // With the zero-amount flag set, the target amount is shown as the deduction
                    // and nothing is due.
                    if (ParentViewModel.IsShowSwitchPayAsSignToOtherGradeZeroAmount == true)
                    {
                        TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;
                        finalAmount = 0;
                    }
                    else if (ParentViewModel.IsSwitchPayAsSignToOtherGrade == true)
                    {
                        // Switching from pay-as-you-sign uses the same rule as the pay-as-you-sign
                        // branch. The deduction text is only replaced when both amounts parse.
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), out decimal selectedAmount))
                        {
                            if (decimal.TryParse(ParentViewModel.TargetPlanInfo?.AmountCalculated?.ToString(), out decimal targetAmount))
                            {
                                TotalDeductionAmount = ParentViewModel.TargetPlanInfo?.AmountCalculated;
                                finalAmount = selectedAmount < targetAmount ? selectedAmount : selectedAmount - targetAmount;
                            }
                        }
                    }
                    else
                    {
                        // Plain case: the selected total is parsed with the invariant culture and
                        // NumberStyles.Number, so "100,000" reads as 100000. With the default
                        // deduction of 25000, 100000 gives 75000 due, and 20000 gives 20000 due
                        // because it is below the deduction.
                        if (decimal.TryParse(ParentViewModel.SelectedPlanInfo?.TotalAmount?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal selectedAmount))
                        {
                            if (decimal.TryParse(TotalDeductionAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal deductionAmount))
                            {
                                // With no switch flag set, the deduction is the field's initial
                                // "25,000", parsed with the invariant culture like the plan total.
                                // If it fails to parse, the amount due stays 0.
                                finalAmount = selectedAmount < deductionAmount ? selectedAmount : selectedAmount - deductionAmount;
                            }
                        }
                    }
                }

                // N0 drops the decimals and adds the current culture's group separators, so 75000
                // usually displays as "75,000" followed by the localized VND unit.
                TotalAmountFinal = $"{finalAmount:N0} {GPALanguagesHelper.Instance.Text["VND"]}";

                if (ParentViewModel.IsDowngrade == true)
                {
                    // On a downgrade, the computed amount is replaced by the total text as it
                    // stands. TotalAmount is a string, so the N0 format does not reformat it.
                    TotalAmountFinal = $"{TotalAmount:N0}";
                }
            }

            // Sets app-wide state on AppModelBase: it hides the swap-role button and sets the
            // window title while this screen is active.
            AppModelBase.IsSwapRoleButtonVisible = false;
            AppModelBase.WindowTitle = "Plans And Billing";
            // Subscribes to language changes so the two captions follow the UI language.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Logic event to payment - simulator.
        /// </summary>
        [RelayCommand]
        public void PaidSimulator()
        {
            // The countdown is started without awaiting it, so the command returns at once while
            // the overlay stays up. The countdown's finally block closes the overlay.
            GPALoadingViewModel.ShowOverlay();
            StartCountdownAsync();
        }

        /// <summary>
        /// Logic event to payment - zero.
        /// </summary>
        [RelayCommand]
        public void PaymentZero()
        {
            // Same flow as PaidSimulator. The countdown catches its own errors, so this catch only
            // sees failures from showing the overlay or starting the countdown.
            try
            {
                // force the loading to appear very first
                GPALoadingViewModel.ShowOverlay();
                StartCountdownAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        /// <summary>
        /// Handles the event when back to last page.
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            try
            {
                // Without a navigation service or a parent there is nowhere to go back to, so the
                // command does nothing.
                if (_navigationService == null || ParentViewModel == null)
                {
                    return;
                }

                // Navigates first and then clears the matching back entry, so a later back action
                // does not return to the parent a second time.
                _navigationService.NavigateTo(ParentViewModel);

                // Only the top entry is checked, and it is popped only when it points at the
                // parent. Any other top entry is left in place.
                if (BackStack.Count > 0)
                {
                    GPABaseViewModel.BackToViewArgs currentBackToView = BackStack.Peek();
                    if (currentBackToView.ViewModelToBack == ParentViewModel)
                    {
                        // Pop out this back to view if it is the current one
                        BackStack.Pop();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Logic event to Cancel when the authentication process is cancelled.
        /// </summary>
        [RelayCommand]
        public async Task Cancel()
        {
            // cancel the countdown if it's not finished yet
            if (_cts?.IsCancellationRequested == false)
            {
                // Runs only while a countdown exists and has not been cancelled. After completion,
                // or after Dispose set the source to null, no denial hint is shown.
                Logger.Warn(">>> USER CANCELED AUTHENTICATION DIALOG");
                GPAHelper.ShowHintSystemtray("The authentication request was denied by the user", BalloonIcon.Error, 5000);

                // Cancelling makes the pending Task.Delay throw, which ends the countdown through
                // its cancellation catch and closes the overlay.
                _cts?.Cancel();
            }

            // The window and the loading indicator are closed whether or not a countdown was
            // running.
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        /// <summary>
        /// Starts an asynchronous countdown for a specified amount of time.
        /// </summary>
        private async void StartCountdownAsync()
        {
            // Each start replaces the source, so Cancel, OnProcessCompleted and Dispose act on the
            // most recent countdown.
            _cts = new CancellationTokenSource();

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                // Shows 10 down to 1 and waits one second after each value, about ten seconds in
                // all. The display never reaches 0.
                for (int i = _timeoutSeconds; i > 0; i--)
                {
                    RemainingSeconds = i;
                    // The delay takes the token, so a cancel during any second throws
                    // TaskCanceledException and skips the outcome below.
                    await Task.Delay(1000, _cts.Token);
                }

                Random rnd = new Random();
                // Next(0, 5) returns 0 to 4. Values 0 to 3 complete the payment and 4 times out,
                // so completion is chosen four times in five.
                int resultNotifyMsg = rnd.Next(0, 5);
                switch (resultNotifyMsg)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        OnProcessCompleted();
                        break;
                    default:
                        Logger.Debug(">>> SIMULATING TIMEOUT (WAITING UNTIL COUNTDOWN ENDS)");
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
                // Any other failure is logged and the window is closed. The finally block then
                // still closes the overlay.
                Logger.Error("COUNTDOWN FAILED", ex);
                CloseAction?.Invoke();
            }
            finally
            {
                // Use a synchronous close for safety in this specific case.
                GPALoadingViewModel.SharedLoading?.SafeClose();
            }
        }

        /// <summary>
        /// Variant of OnProcessCompleted that ignores the countdown source and does no random draw.
        /// Because result is fixed at true, it always takes the success path when run.
        /// </summary>
        public void OnProcessCompletedPaidSimulator()
        {
            var random = new Random();
            bool result = true;

            if (result)
            {
                var message = GPALanguagesHelper.Instance.Text["MsgPaymentSuccessActivated"];
                var paymentType = string.Empty;

                // Only monthly and annual display plans get a payment-type text. For other types
                // it stays empty and the message ends with empty parentheses.
                switch (ParentViewModel?.SelectedPlanInfo?.PlanType)
                {
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        paymentType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT.GetDescription();
                        break;
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        paymentType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT.GetDescription();
                        break;
                }

                // Upgrade and downgrade messages name the package and the payment type. The
                // default case uses the switched-to wording, which adds a signature count for
                // pay-as-you-sign plans.
                switch (ParentViewModel?.SelectedPlanInfo?.PlanConfirmType)
                {
                    case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                        message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessUpgradeTo"]} {ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription()} ({paymentType})";
                        break;

                    case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                        message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessDowngradeTo"]}  {ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription()} ({paymentType})";
                        break;
                    default:
                        if (IsPayAsYouSignPlan)
                        {
                            // The signature count here comes from the shared plan's
                            // SignaturesCalculated. OnProcessCompleted instead uses the selected
                            // plan's ConvertedSignatures.
                            message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessSwitchedTo"]} {ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} ({PlanBillingSharedDataModel?.PlanInfo.SignaturesCalculated} {LabelTextSignatures})";
                        }
                        else
                        {
                            message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessSwitchedTo"]} " + $"{ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription()}";
                        }
                        break;
                }

                GPAHelper.ShowHintSystemtray(message, BalloonIcon.Info, 5000);


                // The invoice, navigation, back entry and broadcast need all four references. If
                // any is null, only the tray message and the window close happen.
                if (_navigationService != null && RootViewModel != null && ParentViewModel != null && PlanBillingSharedDataModel != null)
                {
                    // Next(1, 1000) gives an invoice number from 1 to 999. The record pairs the
                    // current shared plan with the plan the user selected.
                    PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
                    {
                        InvoiceNumber = random.Next(1, 1000),
                        PlanInfo = PlanBillingSharedDataModel.PlanInfo,
                        SelectedPlanInfo = ParentViewModel.SelectedPlanInfo
                    };

                    // This path opens the personal paid view, while OnProcessCompleted opens the
                    // enterprise paid view.
                    var personalPaidViewModel = new GPAPlanBillingPersonalPaidViewModel(_navigationService, RootViewModel, this);
                    _navigationService.NavigateTo(personalPaidViewModel);

                    // Pushes an entry pointing back to this view model after navigating away, so
                    // back navigation from the paid view can return here.
                    BackStack.Push(new BackToViewArgs(_navigationService, this));

                    // Broadcasts completion to weak-reference recipients with the shared plan data
                    // as the payload. The fallback object is only used when that data is null.
                    WeakReferenceMessenger.Default.Send(new Services.GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTERPRISE_PLAN_BILLING_PAYMENT_COMPLETED, PlanBillingSharedDataModel ?? new object()));
                }
            }
            else
            {
                // Payment canceled by user.
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgPurchaseCancelled"], BalloonIcon.Error, 5000);
            }

            CloseAction?.Invoke();
        }

        /// <summary>
        /// Handles logic after a successful process completion.
        /// </summary>
        public void OnProcessCompleted()
        {
            // The guard makes completion run at most once per countdown: the first run cancels the
            // source, so later calls, or calls after Cancel or Dispose, do nothing.
            if (_cts?.IsCancellationRequested == false)
            {
                // Only cancel the countdown if it hasn't finished yet
                Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");
                // Cancelling here does not interrupt the countdown's loop, which has already ended
                // when this is called from StartCountdownAsync. The source is simply marked as
                // finished.
                _cts?.Cancel();

                var random = new Random();
                bool result = random.Next(0, 9) < 8; // 8 in 9 chance to result true

                if (result)
                {
                    var message = GPALanguagesHelper.Instance.Text["MsgPaymentSuccessActivated"];
                    var paymentType = string.Empty;

                    // Same payment-type mapping as the simulator path. Other plan types leave the
                    // text empty.
                    switch (ParentViewModel?.SelectedPlanInfo?.PlanType)
                    {
                        case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                            paymentType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT.GetDescription();
                            break;
                        case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                            paymentType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT.GetDescription();
                            break;
                    }

                    switch (ParentViewModel?.SelectedPlanInfo?.PlanConfirmType)
                    {
                        case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                            message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessUpgradeTo"]} {ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription()} ({paymentType})";
                            break;

                        case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                            message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessDowngradeTo"]} {ParentViewModel?.SelectedPlanInfo.PlanPackage.GetDescription()} ({paymentType})";
                            break;
                        default:
                            if (IsPayAsYouSignPlan)
                            {
                                // Pay-as-you-sign success names the package and the selected
                                // plan's converted signature count, followed by the localized
                                // signature label.
                                message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessSwitchedTo"]} {ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} ({ParentViewModel?.SelectedPlanInfo?.ConvertedSignatures} {LabelTextSignatures})";
                            }
                            else
                            {
                                message = $"{GPALanguagesHelper.Instance.Text["MsgBoxPaymentSuccessSwitchedTo"]} " + $"{ParentViewModel?.SelectedPlanInfo?.PlanPackage.GetDescription()}";
                            }
                            break;
                    }

                    GPAHelper.ShowHintSystemtray(message, BalloonIcon.Info, 5000);


                    if (_navigationService != null && RootViewModel != null && ParentViewModel != null && PlanBillingSharedDataModel != null)
                    {
                        // The invoice number is drawn from the same Random as the success check,
                        // within 1 to 999.
                        PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
                        {
                            InvoiceNumber = random.Next(1, 1000),
                            PlanInfo = PlanBillingSharedDataModel.PlanInfo,
                            SelectedPlanInfo = ParentViewModel.SelectedPlanInfo
                        };

                        // Navigates to the enterprise paid view and passes this view model,
                        // through which the invoice record and plan details are reachable.
                        var enterprisePaidViewModel = new GPAPlanBillingEnterprisePaidViewModel(_navigationService, RootViewModel, this);
                        _navigationService.NavigateTo(enterprisePaidViewModel);

                        BackStack.Push(new BackToViewArgs(_navigationService, this));
                        // Overwrites the shared plan's billing cycle before the broadcast, so
                        // recipients of the message see this value.
                        PlanBillingSharedDataModel.PlanInfo.PlanBillingCycle = "12345";
                        WeakReferenceMessenger.Default.Send(new Services.GPAMessageViewModelService(GPAMVVMEnum.MessageType.ENTERPRISE_PLAN_BILLING_PAYMENT_COMPLETED, PlanBillingSharedDataModel ?? new object()));
                    }
                }
                else
                {
                    // Payment canceled by user.
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgPurchaseCancelled"], BalloonIcon.Error, 5000);
                }

                // The window closes after both success and failure, but only when the guard above
                // allowed this run.
                CloseAction?.Invoke();
            }
        }

        /// <summary>
        /// Handles logic after a timeout of plan-purchasing process
        /// </summary>
        private void OnTimeout()
        {
            // Reached when the random draw in StartCountdownAsync picks the timeout outcome. It
            // does not cancel the countdown source.
            Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");

            // Shows the localized authentication-timeout hint for five seconds before the window
            // closes.
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxAuthRequestTimeout"], BalloonIcon.Error, 5000);

            CloseAction?.Invoke();
        }

        /// <summary>
        /// Releases the resources for the current instance.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // cancel the countdown
                if (_cts != null)
                {
                    Logger.Debug(">>> DISPOSING CANCELING COUNTDOWN...");
                    // Cancelling before disposing ends a countdown that is still waiting. That
                    // countdown then logs the cancellation and closes the overlay.
                    _cts.Cancel();
                    _cts.Dispose();
                    // Setting the source to null makes later calls to Cancel or OnProcessCompleted
                    // skip their countdown branches.
                    _cts = null!;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED", ex);
                // Returning from the catch block still runs the finally block, so the base
                // disposal happens even when cancelling fails.
                return;
            }
            finally
            {
                // Base disposal runs in every outcome, after the countdown has been stopped.
                base.Dispose();
            }
        }

        /// <summary>
        /// Only the two captions are re-read here. Amount strings built in the constructor keep the
        /// unit text from the language active at that time.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                LabelTextSignatures = GPALanguageService.Instance.GetValue("Signatures");
                // Applies the same caption rule as the constructor, so a language switch keeps
                // "Price" for pay-as-you-sign plans.
                if (IsPayAsYouSignPlan)
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue("Price");
                }
                else
                {
                    LabelTextCyclePrice = GPALanguageService.Instance.GetValue("PlanBillingsBillingCycle");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
