/*
 * Runs a simulated payment step for an enterprise invitation plan. The constructor copies shared
 * plan and auth data from the parent package-info view model, sizes the selected bank's icon and
 * builds the total amount text. PaidSimulator shows an overlay and starts a ten-second countdown.
 * When the countdown ends, a random draw either completes the payment or reports a timeout.
 * Cancel, OnProcessCompleted and Dispose share one CancellationTokenSource, whose cancelled state
 * stops a second completion or cancel notice. On success the shared model gets an invoice record,
 * navigation moves to the paid view and this view model is pushed onto the back stack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation
{
    public partial class GPAPlanBillingEnterpriseInvitationPaymentViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Null when the parameterless constructor is used, in which case OnProcessCompleted skips
        /// the invoice and navigation steps.
        /// </summary>
        private readonly GPANavigationService? _navigationService;

        [ObservableProperty]
        [NotNull]
        private string _labelTextCyclePrice = GPALanguageService.Instance.GetValue("PlanBillingsBillingCycle");

        [ObservableProperty]
        [NotNull]
        private string _napas247SVGLogoName = SvgIconName.NAPAS247.GetDescription();

        [ObservableProperty]
        [NotNull]
        private string _acbLogoSVGLogoName = SvgIconName.ACB_LOGO.GetDescription();

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

        [ObservableProperty]
        private GPAAuthSharedDataModel? _authSharedDataModel;

        [ObservableProperty]
        private GPABaseViewModel? _rootViewModel;

        [ObservableProperty]
        private GPAPlanBillingEnterpriseInvitationPackageInfoViewModel? _parentViewModel;

        [ObservableProperty]
        private bool _isPayAsYouSignPlan = false;

        [ObservableProperty]
        private string _totalAmount;

        /// <summary>
        /// Defaults to 0.8*; the constructor lowers it to 0.5* for a selected bank whose Id is not
        /// in the listed set.
        /// </summary>
        [ObservableProperty]
        private string _expansionIconBank = "0.8*";

        /// <summary>
        /// Stays null until PaidSimulator runs and is reset to null by Dispose. The null-aware
        /// checks in Cancel and OnProcessCompleted rely on this.
        /// </summary>
        private CancellationTokenSource? _cts;
        private readonly int _timeoutSeconds = 10;

        [ObservableProperty]
        private int _remainingSeconds;

        public Action? CloseAction { get; set; }

        #region Logger
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingEnterpriseInvitationPaymentViewModel)));
        #endregion

        public GPAPlanBillingEnterpriseInvitationPaymentViewModel() { }

        public GPAPlanBillingEnterpriseInvitationPaymentViewModel(GPANavigationService navigationService, GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
        {
            _navigationService = navigationService;

            RootViewModel = rootViewModel;
            // The as cast yields null for any other parent type, which skips all shared-data, bank
            // and amount setup below.
            ParentViewModel = parentViewModel as GPAPlanBillingEnterpriseInvitationPackageInfoViewModel;

            if (ParentViewModel is not null)
            {
                PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
                AuthSharedDataModel = ParentViewModel.AuthSharedDataModel;

                if (PlanBillingSharedDataModel is not null)
                {
                    if (PlanBillingSharedDataModel.SelectedBank is not null)
                    {
                        // Listed Ids get a 0.6 icon scale on both axes, written onto the shared
                        // bank object itself. Every other Id keeps its scale and narrows
                        // ExpansionIconBank instead.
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

                IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;

                if (IsPayAsYouSignPlan)
                {
                    LabelTextCyclePrice =
                        GPALanguageService.Instance.GetValue("Price");

                    // A null amount still concatenates: null + " " + the VND text gives just a
                    // space followed by that text.
                    TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated
                        + " " + GPALanguagesHelper.Instance.Text["VND"];
                }
                else
                {
                    TotalAmount = ParentViewModel.SelectedPlanInfo?.TotalAmount
                                 + " " + GPALanguagesHelper.Instance.Text["VND"];
                }
            }

            // These settings go on shared AppModelBase state, so they outlast this view model.
            AppModelBase.IsSwapRoleButtonVisible = false;
            AppModelBase.WindowTitle = "Plans And Billing";
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // With no countdown started, _cts is null and null == false is false. Cancel then only
            // closes the dialog and the loading indicator, without logging or a notice.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Warn($">>> USER CANCELED AUTHENTICATION DIALOG");

                GPAHelper.ShowHintSystemtray(
                    "The authentication request was denied by the user",
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);

                _cts?.Cancel();
            }
            CloseAction?.Invoke();
            await GPAHelper.CloseLoadingAsync();
        }

        [RelayCommand]
        public void PaidSimulator()
        {
            GPALoadingViewModel.ShowOverlay(0);
            // Not awaited. StartCountdownAsync catches its own exceptions, and failures other than
            // cancellation close the dialog.
            StartCountdownAsync();
        }

        private async void StartCountdownAsync()
        {
            // A new source is created on each start, so Cancel and Dispose act on the latest
            // countdown.
            _cts = new CancellationTokenSource();

            try
            {
                Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

                // With _timeoutSeconds at 10, RemainingSeconds shows 10 down to 1, each held for
                // one second. Cancelling during a Delay throws TaskCanceledException and skips the
                // random outcome.
                for (int i = _timeoutSeconds; i > 0; i--)
                {
                    RemainingSeconds = i;
                    await Task.Delay(1000, _cts.Token);
                }

                Random rnd = new Random();
                // Next(0, 5) returns 0 to 4. The values 0 to 3 complete (4 chances in 5), and 4
                // reports a timeout.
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
                Logger.Error("COUNTDOWN FAILED", ex);
                CloseAction?.Invoke();
            }
        }

        public void OnProcessCompleted()
        {
            // OnProcessCompleted cancels the token itself, so a repeat call, or one after Cancel
            // or Dispose, does nothing.
            if (_cts?.IsCancellationRequested == false)
            {
                Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");

                _cts?.Cancel();

                Random rnd = new Random();
                // Next(0, 9) returns 0 to 8. Values 0 to 7 count as success, so 8 chances in 9.
                bool resultNotifyMsg = rnd.Next(0, 9) < 8;

                if (resultNotifyMsg)
                {
                    GPAHelper.ShowHintSystemtray(
                        "Payment successful. Thank you! Your subscription has been activated",
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);

                    if (_navigationService is not null
                        && RootViewModel is not null
                        && ParentViewModel is not null
                        && PlanBillingSharedDataModel is not null)
                    {

                        // The invoice number is a random value from 1 to 999. The plan data is
                        // taken from the shared model and from the parent's selection.
                        PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
                        {
                            InvoiceNumber = rnd.Next(1, 1000),
                            PlanInfo = PlanBillingSharedDataModel.PlanInfo,
                            SelectedPlanInfo = ParentViewModel.SelectedPlanInfo
                        };

                        GPAPlanBillingEnterpriseInvitationPaidViewModel vm =
                            new GPAPlanBillingEnterpriseInvitationPaidViewModel(_navigationService, RootViewModel, this);

                        _navigationService.NavigateTo(vm);

                        // Pushing this view model lets back navigation return to the payment view
                        // after the paid view.
                        BackStack.Push(new BackToViewArgs(_navigationService, this));
                    }
                }
                else
                {
                    GPAHelper.ShowHintSystemtray(
                        "Purchase cancelled",
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                }

                // The dialog closes after both the success and the cancelled-purchase outcomes.
                CloseAction?.Invoke();
            }
        }

        private void OnTimeout()
        {
            Logger.Warn($">>> TIMEOUT REACHED WITHOUT COMPLETION");

            GPAHelper.ShowHintSystemtray(
                "The authentication request was timeout",
                Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);

            CloseAction?.Invoke();
        }

        /// <summary>
        /// Cancelling before disposing ends a pending Delay through the TaskCanceledException path.
        /// Setting the field to null then makes the later guards false. The finally block runs
        /// base.Dispose even if cancelling throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (_cts is not null)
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
            finally { base.Dispose(); }
        }

        partial void OnRemainingSecondsChanged(int value)
        {
            // RemainingTimeFormatted has no backing field, so its change must be raised by hand
            // whenever RemainingSeconds changes.
            OnPropertyChanged(nameof(RemainingTimeFormatted));
        }

        /// <summary>
        /// For example, 10 seconds formats as 00:10 and 75 as 01:15.
        /// </summary>
        public string RemainingTimeFormatted =>
            TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");
    }
}
