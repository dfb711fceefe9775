/*
 * Runs a payment confirmation dialog for an invitation plan. The constructor copies shared plan
 * and auth data from the parent package-info view model and sets the bank icon scale and the
 * amount text. PaidSimulator shows a loading overlay and starts a ten-second countdown. When the
 * countdown ends, a random draw either completes the payment or reports a timeout. Completion
 * makes a second draw that either records an invoice and navigates to the paid view, or reports a
 * cancelled purchase. Cancel, OnProcessCompleted and Dispose share one CancellationTokenSource.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ValleVia.Models.Windows;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation
{
	public partial class GPAPlanBillingPersonalInvitationPaymentViewModel : GPABaseViewModel
	{
		#region PUBLIC - VARIABLES

		private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalInvitationPaymentViewModel)));

		/// <summary>
		/// Set by the host and invoked by Cancel, by completion, by timeout and by a failed
		/// countdown; while it is null, none of these closes anything.
		/// </summary>
		public Action? CloseAction { get; set; }

		[ObservableProperty]
		private string _labelTextCyclePrice = GPALanguageService.Instance.GetValue("PlanBillingsBillingCycle")!;

		[ObservableProperty]
		private string _napas247SVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.NAPAS247);

		[ObservableProperty]
		private string _acbLogoSVGLogoName = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.ACB_LOGO);

		[ObservableProperty]
		private Models.Controls.PlanBilling.GPAPlanBillingSharedDataModel? _planBillingSharedDataModel;

		[ObservableProperty]
		private Models.Controls.Auth.GPAAuthSharedDataModel? _authSharedDataModel;

		[ObservableProperty]
		private GPABaseViewModel? _rootViewModel;

		[ObservableProperty]
		private GPAPlanBillingPersonalInvitationPackageInfoViewModel? _parentViewModel;

		[ObservableProperty]
		private bool _isPayAsYouSignPlan = false;

		[ObservableProperty]
		private string _totalAmount = string.Empty;

		/// <summary>
		/// Holds a star-notation size for the bank icon area; the constructor narrows it to 0.5*
		/// for banks outside the listed paid options.
		/// </summary>
		[ObservableProperty]
		private string _expansionIconBank = "0.8*"; // temporary for customer center issues (Paid options icons are too tall)

		#endregion

		#region PRIVATE - VARIABLES

		private readonly GPANavigationService? _navigationService;
		/// <summary>
		/// Stays null until the first countdown starts, so the readers use null-conditional checks;
		/// Dispose sets it back to null.
		/// </summary>
		private CancellationTokenSource _cts;

		// mock group
		private readonly int _timeoutSeconds = 10;

		[ObservableProperty]
		private int _remainingSeconds;
		#endregion

		#region CONSTRUCTOR

		public GPAPlanBillingPersonalInvitationPaymentViewModel() : base() { }
		public GPAPlanBillingPersonalInvitationPaymentViewModel(GPANavigationService navigationService,
			GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel) : base()
		{
			this._navigationService = navigationService;
			this.RootViewModel = rootViewModel;
			// The as-cast yields null for any other parent type, which skips all the setup below
			// and leaves TotalAmount empty.
			this.ParentViewModel = parentViewModel as GPAPlanBillingPersonalInvitationPackageInfoViewModel;

			if (this.ParentViewModel != null)
			{
				this.PlanBillingSharedDataModel = this.ParentViewModel.PlanBillingSharedDataModel;
				this.AuthSharedDataModel = this.ParentViewModel.AuthSharedDataModel;

				if (this.PlanBillingSharedDataModel != null)
				{
					if (this.PlanBillingSharedDataModel.SelectedBank != null)
					{
						// The listed paid options scale the selected bank's icon to 0.6 on both
						// axes. This changes the shared model itself, so other views that share it
						// see the new scale.
						switch (this.PlanBillingSharedDataModel.SelectedBank.Id)
						{
							// temporary for customer center issues (Paid options icons are too tall)
							case (int)GPAGUIEnum.BankOptionsPaid.MomoWalletName:
							case (int)GPAGUIEnum.BankOptionsPaid.ZalopayWalletName:
							case (int)GPAGUIEnum.BankOptionsPaid.InternetBankingName:
							case (int)GPAGUIEnum.BankOptionsPaid.ATMCardName:
							case (int)GPAGUIEnum.BankOptionsPaid.CreditCardName:
							case (int)GPAGUIEnum.BankOptionsPaid.ACBIBName:
							case (int)GPAGUIEnum.BankOptionsPaid.VisaMasterCardName:
							case (int)GPAGUIEnum.BankOptionsPaid.VisaMastercardJcbName:
								this.PlanBillingSharedDataModel.SelectedBank.BankIconScaleX = "0.6";
								this.PlanBillingSharedDataModel.SelectedBank.BankIconScaleY = "0.6";
								break;
							default:
								this.ExpansionIconBank = "0.5*";
								break;
						}
					}
				}

				this.IsPayAsYouSignPlan = this.ParentViewModel.IsPayAsYouSignPlan;

				if (this.IsPayAsYouSignPlan)
				{
					this.LabelTextCyclePrice = GPALanguageService.Instance.GetValue("Price")!;
					// If PlanInfo or its amount is null, the concatenation treats it as empty and
					// the text becomes a space followed by the currency word.
					this.TotalAmount = this.PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated
						+ " " + GPALanguagesHelper.Instance.Text["VND"];
				}
				else
				{

					this.TotalAmount = this.ParentViewModel.SelectedPlanInfo?.TotalAmount
						+ " " + GPALanguagesHelper.Instance.Text["VND"];
				}
			}

			// These are static settings on AppModelBase, so they change the whole window and not
			// just this dialog.
			AppModelBase.IsSwapRoleButtonVisible = false;
			AppModelBase.WindowTitle = "Plans And Billing";
		}
		#endregion

		#region RELAY COMMANDS

		[RelayCommand]
		public void Cancel()
		{
			// The denial is logged and announced only while a countdown exists and is uncancelled,
			// but the dialog closes either way.
			if (_cts?.IsCancellationRequested == false)
			{
				this.Logger.Warn(">>> USER CANCELED AUTHENTICATION DIALOG");

				// Show Win Notifications on Systemtray
				GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(new GPASystemTrayDataModel()
				{
					BalloonMessage = "The authentication request was denied by the user",
					BalloonType = BalloonIcon.Error
				});

				_cts?.Cancel();
			}

			this.CloseAction?.Invoke();
		}

		[RelayCommand]
		public void PaidSimulator()
		{
			// The overlay is not hidden anywhere in this class.
			GPALoadingViewModel.ShowOverlay(default);

			// Because this is async void, the call returns at once and the countdown's exceptions
			// are handled inside it.
			StartCountdownAsync();
		}
		#endregion

		#region PRIVATE - METHODS

		partial void OnRemainingSecondsChanged(int value)
		{
			// RemainingTimeFormatted is computed, so it needs its own change notice for the mm:ss
			// text to refresh; for example, 10 seconds shows as 00:10.
			OnPropertyChanged(nameof(RemainingTimeFormatted));
		}

		private async void StartCountdownAsync()
		{
			// Each call creates a new source, and Cancel, OnProcessCompleted and Dispose act on
			// whichever one was created last.
			_cts = new CancellationTokenSource();

			try
			{
				this.Logger.Debug($">>> COUNTDOWN STARTED {_timeoutSeconds} SECONDS");

				// The loop counts 10 down to 1, waiting one second at each step, so the countdown
				// lasts about ten seconds. The loop never sets RemainingSeconds to 0.
				for (int i = _timeoutSeconds; i > 0; i--)
				{
					RemainingSeconds = i;
					await Task.Delay(1000, _cts.Token);
				}

				// Generate random for sample UI
				Random rnd = new();
				// Next(0, 5) returns a value from 0 to 4. Values 0 through 3 complete the payment,
				// so four draws in five succeed, and 4 leads to a timeout.
				int resultNotifyMsg = rnd.Next(0, 5);
				switch (resultNotifyMsg)
				{
					case >= 0 and <= 3:
						this.OnProcessCompleted();
						break;
					// Simulate Timeout out for sample UI
					default:
						this.Logger.Debug(">>> SIMULATING TIMEOUT (WAITING UNTIL COUNTDOWN ENDS)");
						OnTimeout();
						break;
				}

			}
			catch (TaskCanceledException)
			{
				// A cancellation from Cancel or Dispose lands here and does not close the dialog;
				// Cancel closes the dialog itself.
				this.Logger.Debug(">>> COUNTDOWN WAS CANCELED (PROCESS FINISHED EARLY)");
			}
			catch (Exception ex)
			{
				this.Logger.Error("COUNTDOWN FAILED", ex);
				this.CloseAction?.Invoke();
			}
		}

		public void OnProcessCompleted()
		{
			// Cancelling the token first makes this method run at most once per countdown, and it
			// also makes a later Cancel skip its denial notice.
			if (_cts?.IsCancellationRequested == false)
			{
				this.Logger.Debug(">>> PROCESS COMPLETED BEFORE TIMEOUT");
				_cts?.Cancel();

				// Generate random for sample UI
				Random rnd = new();
				// Next(0, 9) returns a value from 0 to 8, so eight draws in nine count as a
				// successful payment.
				bool resultNotifyMsg = rnd.Next(0, 9) < 8;

				switch (resultNotifyMsg)
				{
					// Success Payment Show Success Dialogs
					case true:
						GPAHelper.ShowHintSystemtray("Payment successful. Thank you! Your subscription has been activated", BalloonIcon.Info);

						// If any of these four is null, the user only sees the success balloon and
						// the dialog closes without navigating.
						if (this._navigationService is not null
							&& this.RootViewModel is not null
							&& this.ParentViewModel is not null
							&& PlanBillingSharedDataModel is not null)
						{
							// The invoice number is a random value from 1 to 999.
							PlanBillingSharedDataModel.InvoicePaidInfoModel = new GPAInvoicePaidInfoModel()
							{
								InvoiceNumber = rnd.Next(1, 1000),
								PlanInfo = PlanBillingSharedDataModel.PlanInfo,
								SelectedPlanInfo = this.ParentViewModel.SelectedPlanInfo,
							};

							var viewModel = new GPAPlanBillingPersonalInvitationPaidViewModel(this._navigationService, RootViewModel, this);
							this._navigationService.NavigateTo(viewModel);

							// Pushing this view onto the back stack lets back navigation from the
							// paid view return here.
							GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(this._navigationService, this));
						}

						break;
					// Failed Payment Show Error Dialogs
					default:
						GPAHelper.ShowHintSystemtray("Purchase cancelled", BalloonIcon.Error);
						break;
				}

				// Close Dialog
				this.CloseAction?.Invoke();
			}
		}

		/// <summary>
		///  Callback when the countdown expires
		/// </summary>
		private void OnTimeout()
		{
			this.Logger.Warn(">>> TIMEOUT REACHED WITHOUT COMPLETION");
			GPAHelper.ShowHintSystemtray("The authentication request was timeout", BalloonIcon.Error);

			// Close Dialog
			this.CloseAction?.Invoke();
		}

		/// <summary>
		/// Cancel Task Countdown When Dialog Closing
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if (this._cts != null)
				{
					this.Logger.Debug(">>> DISPOSING CANCELING COUNTDOWN...");
					// Cancelling before disposing ends any pending Task.Delay with
					// TaskCanceledException. Setting the field to null afterwards stops a second
					// Dispose from touching the disposed source.
					this._cts.Cancel();
					this._cts.Dispose();
					this._cts = null!;
				}
			}
			catch (Exception ex)
			{
				this.Logger.Error("DISPOSE FAILED", ex);
				// The finally block still runs after this return, so base.Dispose runs on every
				// path.
				return;
			}
			finally
			{
				base.Dispose();
			}
		}

		/// <summary>
		/// Format in mm:ss
		/// </summary>
		public string RemainingTimeFormatted
			=> TimeSpan.FromSeconds(RemainingSeconds).ToString(@"mm\:ss");

		#endregion
	}
}
