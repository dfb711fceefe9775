/*
 * Backs the personal plan selection screen: it holds price and signature strings for the Basic,
 * Professional and pay-as-you-sign packages, per-plan flags and button captions, and a command
 * that opens a confirmation dialog for the chosen plan. When built with a
 * GPAMainPlanBillingViewModel parent, it shares that parent's PlanBillingSharedDataModel and
 * listens to its PlanInfo, so IsYearly and the string flags follow the current plan. Button
 * captions are recomputed on each read by GetPlanButtonText, which compares the current plan with
 * the button's package and period and also sets PayAsSignButtonText as a side effect. Changes to
 * IsYearly and IsPayAsSignPlan re-raise the caption notifications. The command fills
 * TargetPlanInfo with the current plan and SelectedPlanInfo with the chosen one, then shows the
 * modal confirmation dialog, which is handed this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.PlanBilling;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using static ValleVia.Enums.GPAAuthEnum;
using static ValleVia.Enums.GPAHelperEnum;
using static ValleVia.Enums.GPAPlanBillingEnum;

namespace ValleVia.ViewModels.Controls.PlanBilling.Personal
{
	public partial class GPAPlanBillingPersonalPackageViewModel : GPABaseViewModel
	{
		/// <summary>
		/// Stays null after the design-time constructor, which makes PlanBillingPackageInfo return
		/// at once.
		/// </summary>
		private readonly GPANavigationService _navigationService;

		/// <summary>
		/// Set to the parent's own instance in the constructor, so plan changes made through the
		/// parent are seen here and the reverse.
		/// </summary>
		[ObservableProperty]
		private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

		/// <summary>
		/// Filled by PlanBillingPackageInfo with the package the user clicked. It persists between
		/// calls, so fields a later call does not set keep their earlier values.
		/// </summary>
		[ObservableProperty]
		private GPAPlanInfoModel _selectedPlanInfo = new();

		/// <summary>
		/// Filled by PlanBillingPackageInfo with a copy of the current plan's package, dates,
		/// period and amounts, for the confirmation dialog to read through this view model.
		/// </summary>
		[ObservableProperty]
		private GPAPlanInfoModel _targetPlanInfo = new();

		[ObservableProperty]
		private GPABaseViewModel _parentViewModel;

		/// <summary>
		/// Raises change notifications for the four period-dependent string flags and
		/// IsPayAsSignPlan whenever the monthly/yearly choice changes. OnIsYearlyChanged then
		/// refreshes prices and captions.
		/// </summary>
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(IsBasicPlanMonth))]
		[NotifyPropertyChangedFor(nameof(IsBasicPlanYear))]
		[NotifyPropertyChangedFor(nameof(IsProPlanMonth))]
		[NotifyPropertyChangedFor(nameof(IsProPlanYear))]
		[NotifyPropertyChangedFor(nameof(IsPayAsSignPlan))]
		private bool _isYearly;

		[ObservableProperty]
		private string _basicTotalAmountMonth;

		[ObservableProperty]
		private string _basicTotalAmountYear;

		[ObservableProperty]
		private string _basicTotalSignaturesMonth;

		[ObservableProperty]
		private string _basicTotalSignaturesYear;

		[ObservableProperty]
		private string _proTotalAmountMonth;

		[ObservableProperty]
		private string _proTotalAmountYear;

		[ObservableProperty]
		private string _proTotalSignaturesMonth;

		[ObservableProperty]
		private string _proTotalSignaturesYear;

		[ObservableProperty]
		private string _payAsSignTotalAmountMonth;

		[ObservableProperty]
		private string _payAsSignTotalAmountYear;

		[ObservableProperty]
		private string _payAsSignTotalSignaturesMonth;

		[ObservableProperty]
		private string _payAsSignTotalSignaturesYear;

		/// <summary>
		/// When true, GetPlanButtonText returns the switch text for every normal plan button and
		/// sets PayAsSignButtonText to the current-plan text.
		/// </summary>
		[ObservableProperty]
		private bool _isPayAsSignPlanTarget = false;

		/// <summary>
		/// True when the signed-in account's role is pay-as-you-sign. OnIsPayAsSignPlanChanged
		/// keeps IsShowNormalMonthPlan in step with it.
		/// </summary>
		[ObservableProperty]
		private bool _isPayAsSignPlan = false;

		/// <summary>
		/// True only when the monthly view is shown and the account is not pay-as-you-sign.
		/// </summary>
		[ObservableProperty]
		private bool _isShowNormalMonthPlan = false;

		/// <summary>
		/// Written as a side effect of each GetPlanButtonText call, not by reading any plan data.
		/// </summary>
		[ObservableProperty]
		private string _payAsSignButtonText;

		public Action CloseAction { get; set; }

		/// <summary>
		/// Yields the lowercase text "true" or "false". It is "true" only when the current plan is
		/// Basic, its period is MONTHLY and the view is not yearly. A Basic monthly plan shown with
		/// IsYearly on yields "false".
		/// </summary>
		public string IsBasicPlanMonth
		{
			get => (PlanBillingSharedDataModel?.PlanInfo is not null &&
				PlanBillingSharedDataModel.PlanInfo.PlanPackage == UserRoleLevel.PERSONAL_BASIC &&
				PlanBillingSharedDataModel.PlanInfo.PlanType == PlanType.MONTHLY &&
				!IsYearly
			).ToString().ToLower();
		}

		/// <summary>
		/// Yields "true" only for a current Basic annual plan while the yearly view is on,
		/// otherwise "false".
		/// </summary>
		public string IsBasicPlanYear
		{
			get => (PlanBillingSharedDataModel?.PlanInfo is not null &&
				PlanBillingSharedDataModel.PlanInfo.PlanPackage == UserRoleLevel.PERSONAL_BASIC &&
				PlanBillingSharedDataModel.PlanInfo.PlanType == PlanType.ANNUALLY &&
				IsYearly
			).ToString().ToLower();
		}

		/// <summary>
		/// Yields "true" only for a current Professional monthly plan while the monthly view is on.
		/// </summary>
		public string IsProPlanMonth
		{
			get => (PlanBillingSharedDataModel?.PlanInfo is not null &&
				PlanBillingSharedDataModel.PlanInfo.PlanPackage == UserRoleLevel.PERSONAL_PROFESSIONAL &&
				PlanBillingSharedDataModel.PlanInfo.PlanType == PlanType.MONTHLY &&
				!IsYearly
			).ToString().ToLower();
		}

		/// <summary>
		/// Yields "true" only for a current Professional annual plan while the yearly view is on.
		/// </summary>
		public string IsProPlanYear
		{
			get => (PlanBillingSharedDataModel?.PlanInfo is not null &&
				PlanBillingSharedDataModel.PlanInfo.PlanPackage == UserRoleLevel.PERSONAL_PROFESSIONAL &&
				PlanBillingSharedDataModel.PlanInfo.PlanType == PlanType.ANNUALLY &&
				IsYearly
			).ToString().ToLower();
		}
		/// <summary>
		/// Unlike the four flags above, this ignores IsYearly and only checks whether the current
		/// package is pay-as-you-sign.
		/// </summary>
		public string IsPayAsSign
		{
			get => (PlanBillingSharedDataModel?.PlanInfo is not null &&
				PlanBillingSharedDataModel.PlanInfo.PlanPackage == UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN
			).ToString().ToLower();
		}

		/// <summary>
		/// Each caption is computed on every read, so bindings see new text only after a change
		/// notification for this property is raised.
		/// </summary>
		public string BasicMonthlyButtonText => GetPlanButtonText(UserRoleLevel.PERSONAL_BASIC, PlanType.MONTHLY);

		public string BasicYearlyButtonText => GetPlanButtonText(UserRoleLevel.PERSONAL_BASIC, PlanType.ANNUALLY);

		public string ProMonthlyButtonText => GetPlanButtonText(UserRoleLevel.PERSONAL_PROFESSIONAL, PlanType.MONTHLY);

		public string ProYearlyButtonText => GetPlanButtonText(UserRoleLevel.PERSONAL_PROFESSIONAL, PlanType.ANNUALLY);

		/// <summary>
		/// Logger named through GPAAssemblyHelper.RemoveNamespaceFromType for this type.
		/// </summary>
		private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPackageViewModel)));

		/// <summary>
		/// Localized captions cached from the language service. GetPlanButtonText returns these
		/// exact strings, and PlanBillingPackageInfo finds the confirm type by searching the
		/// captions for them, so the two must come from the same cached values.
		/// </summary>
		private string _currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
		private string _upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
		private string _downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
		private string _switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
		private string _switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
		private string _switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");

		/// <summary>
		/// Designtime constructor.
		/// </summary>
		public GPAPlanBillingPersonalPackageViewModel()
		{
			// Only prices are filled here. With no shared plan data, every normal caption falls to
			// the upgrade text.
			UpdateText();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="navigationService"></param>
		/// <param name="parentViewModel"></param>
		public GPAPlanBillingPersonalPackageViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel)
		{
			Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalPackageViewModel)));
			// Replaces the initializer instances so the command always writes into models owned by
			// this instance.
			SelectedPlanInfo = new GPAPlanInfoModel();
			TargetPlanInfo = new GPAPlanInfoModel();
			IsPayAsSignPlanTarget = false;
			IsPayAsSignPlan = false;
			IsShowNormalMonthPlan = false;
			_currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
			_upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
			_downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
			_switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
			_switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
			_switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");
			_navigationService = navigationService;
			ParentViewModel = parentViewModel;
			// All shared data, flags and event hookups below are set only for this parent type.
			// With any other parent, PlanBillingSharedDataModel stays null and the command does
			// nothing.
			if (ParentViewModel is GPAMainPlanBillingViewModel parent)
			{
				PlanBillingSharedDataModel = parent.PlanBillingSharedDataModel;
				// A missing PlanType compares unequal to ANNUALLY, so it counts as monthly. A
				// change from the default false runs OnIsYearlyChanged.
				IsYearly = PlanBillingSharedDataModel?.PlanInfo.PlanType == PlanType.ANNUALLY;
				// Setting IsPayAsSignPlan on the next line runs OnIsPayAsSignPlanChanged whenever
				// the value changes, and that handler recomputes IsShowNormalMonthPlan.
				IsShowNormalMonthPlan = !IsYearly && !IsPayAsSignPlan;
				IsPayAsSignPlan = parent.AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
				IsPayAsSignPlanTarget = parent.AuthSharedDataModel?.CurrentAccount?.UserRoleLevel == UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
				// Sets AppModelBase's window title and hides its swap-role button while this view
				// model is in use.
				AppModelBase.WindowTitle = "Plans And Billing";
				AppModelBase.IsSwapRoleButtonVisible = false;
				// Seeds the remaining pay-as-you-sign signature count from the shared data two
				// levels up, through the parent's ParentViewModel.
				TargetPlanInfo.SignaturesCalculated = parent?.ParentViewModel?.SharedDataModel?.PayAsSignSignaturesLeft;
				UpdateText();

				// The handler is attached only to the PlanInfo instance present at this moment.
				GPAPlanInfoModel planInfo = PlanBillingSharedDataModel?.PlanInfo;
				if (planInfo is not null)
				{
					planInfo.PropertyChanged += (_, e) =>
					{
						// Only package or period changes matter. They recompute IsYearly and
						// re-raise the string flags the UI binds to.
						if (e.PropertyName == nameof(PlanBillingSharedDataModel.PlanInfo.PlanPackage) || e.PropertyName == nameof(PlanBillingSharedDataModel.PlanInfo.PlanType))
						{
							IsYearly = PlanBillingSharedDataModel?.PlanInfo.PlanType == PlanType.ANNUALLY;
							OnPropertyChanged(nameof(IsPayAsSignPlan));
							OnPropertyChanged(nameof(IsProPlanMonth));
							OnPropertyChanged(nameof(IsProPlanYear));
							OnPropertyChanged(nameof(IsBasicPlanMonth));
							OnPropertyChanged(nameof(IsBasicPlanYear));
							OnPropertyChanged(nameof(IsPayAsSign));
						}
					};
				}
				// Registers on the language service instance so the cached captions are refreshed
				// when the language changes.
				GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
			}
		}

		/// <summary>
		/// Command / Action for plan button (Basic month, Basic year, Pro month, Pro year)
		/// </summary>
		/// <param name="planName"></param>
		[RelayCommand]
		public void PlanBillingPackageInfo(string planName)
		{
			try
			{
				// Any missing dependency, as after the design-time constructor, ends the command
				// silently.
				if (_navigationService is null || ParentViewModel is null || PlanBillingSharedDataModel is null)
				{
					return;
				}
				// planName must match a PlanPackageType member name, for example
				// "PERSONAL_BASIC_YEARLY". Anything else goes to the warning branch.
				if (Enum.TryParse(planName, out PlanPackageType type))
				{
					GPAMainDigalogViewModel mainDialogViewModel = null;
					GPAGeneralDialog generalDialog = null;

					// Copies the current plan into TargetPlanInfo before handling the clicked
					// plan, so the dialog can compare old against new.
					TargetPlanInfo.PlanPackage = PlanBillingSharedDataModel.PlanInfo.PlanPackage;
					TargetPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
					TargetPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

					// MONTHLY maps to MONTHLY_DISPLAY. Every other period, including a missing
					// one, takes the default branch and maps to ANNUALLY_DISPLAY.
					switch (PlanBillingSharedDataModel.PlanInfo.PlanType)
					{
						case PlanType.MONTHLY:
							TargetPlanInfo.PlanType = PlanType.MONTHLY_DISPLAY;
							switch (PlanBillingSharedDataModel.PlanInfo.PlanPackage)
							{
								case UserRoleLevel.PERSONAL_BASIC:
									TargetPlanInfo.TotalAmount = BasicTotalAmountMonth;
									TargetPlanInfo.AmountCalculated = BasicTotalAmountMonth;
									break;
								case UserRoleLevel.PERSONAL_PROFESSIONAL:
									TargetPlanInfo.TotalAmount = ProTotalAmountMonth;
									TargetPlanInfo.AmountCalculated = ProTotalAmountMonth;
									break;
								// For a package that is neither Basic nor Professional, the amount
								// is the parent's plan total and AmountCalculated is the remaining
								// balance in "N0" format (group separators, no decimals; 1234567
								// gives "1,234,567" under an English culture). The result is null
								// when the shared data is missing.
								default:
									if (ParentViewModel is GPAMainPlanBillingViewModel planParentViewModel)
									{
										TargetPlanInfo.TotalAmount = planParentViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalAmount;
										TargetPlanInfo.AmountCalculated = planParentViewModel.ParentViewModel?.SharedDataModel?.BalanceLeft.ToString("N0");
										TargetPlanInfo.TotalSignatures = planParentViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalSignatures;
									}
									break;
							}
							break;
						default:
							TargetPlanInfo.PlanType = PlanType.ANNUALLY_DISPLAY;
							switch (PlanBillingSharedDataModel.PlanInfo.PlanPackage)
							{
								case UserRoleLevel.PERSONAL_BASIC:
									TargetPlanInfo.TotalAmount = BasicTotalAmountYear;
									TargetPlanInfo.AmountCalculated = BasicTotalAmountYear;
									break;
								case UserRoleLevel.PERSONAL_PROFESSIONAL:
									TargetPlanInfo.TotalAmount = ProTotalAmountYear;
									TargetPlanInfo.AmountCalculated = ProTotalAmountYear;
									break;
								default:
									if (ParentViewModel is GPAMainPlanBillingViewModel planParentViewModel)
									{
										TargetPlanInfo.TotalAmount = planParentViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalAmount;
										TargetPlanInfo.AmountCalculated = planParentViewModel.ParentViewModel?.SharedDataModel?.BalanceLeft.ToString("N0");
										TargetPlanInfo.TotalSignatures = planParentViewModel.PlanBillingSharedDataModel?.PlanInfo.TotalSignatures;
									}
									break;
							}
							break;
					}
					// expireDate defaults to one year ahead. The monthly cases shorten it to one
					// month and pay-as-you-sign sets it to now, and the value is written to
					// SelectedPlanInfo after the switch.
					DateTime now = DateTime.Now;
					DateTime expireDate = now.AddYears(1);
					SelectedPlanInfo.StartDate = GPADateTimeHelper.Format(
						now,
						DateTimePattern.DateMonthYear,
						DateTimeDelimiter.Slash
					);

					switch (type)
					{
						case PlanPackageType.PERSONAL_BASIC_MONTHLY:
							SelectedPlanInfo.PlanType = PlanType.MONTHLY_DISPLAY;
							SelectedPlanInfo.TotalAmount = BasicTotalAmountMonth;
							SelectedPlanInfo.TotalSignatures = BasicTotalSignaturesMonth;
							SelectedPlanInfo.PlanPackage = UserRoleLevel.PERSONAL_BASIC;
							expireDate = now.AddMonths(1);
							TargetPlanInfo.TotalAmount = BasicTotalAmountMonth;

							// The confirm type is taken from the caption the user saw. The checks
							// run in order and a later match overwrites an earlier one, so SWITCH
							// beats DOWNGRADE, which beats UPGRADE. If no check matches, the
							// earlier value is kept.
							if (BasicMonthlyButtonText.Contains(_upgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.UPGRADE;
							}

							if (BasicMonthlyButtonText.Contains(_downgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.DOWNGRADE;
							}

							if (BasicMonthlyButtonText.Contains(_switchToAnnualPlanText) ||
								BasicMonthlyButtonText.Contains(_switchToMonthlyPlanText) ||
								ProMonthlyButtonText.Contains(_switchPlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.SWITCH;
							}

							// Each case builds its own dialog host, owned by the main window, and
							// a confirmation view model that gets this instance and closes the
							// host through CloseAction.
							mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
							generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
							{
								DataContext = mainDialogViewModel,
								Owner = Application.Current.MainWindow
							};

							generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

							GPAPlanBillingConfirmChangePlanViewModel dialogPlanBillingConfirm1 = new(_navigationService, this)
							{
								CloseAction = () => generalDialog.Close(),
							};
							mainDialogViewModel.NavigateToDialog(dialogPlanBillingConfirm1);
							// ShowDialog is modal, so everything after the switch, including the
							// ExpirationDate assignment, runs only after the dialog has closed.
							generalDialog.ShowDialog();
							break;
						// Same flow as the Basic monthly case with annual prices. expireDate keeps
						// its one-year default.
						case PlanPackageType.PERSONAL_BASIC_YEARLY:
							SelectedPlanInfo.PlanType = PlanType.ANNUALLY_DISPLAY;
							SelectedPlanInfo.TotalAmount = BasicTotalAmountYear;
							SelectedPlanInfo.TotalSignatures = BasicTotalSignaturesYear;
							SelectedPlanInfo.PlanPackage = UserRoleLevel.PERSONAL_BASIC;

							if (BasicYearlyButtonText.Contains(_upgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.UPGRADE;
							}
							if (BasicYearlyButtonText.Contains(_downgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.DOWNGRADE;
							}

							if (BasicYearlyButtonText.Contains(_switchToAnnualPlanText) ||
								BasicYearlyButtonText.Contains(_switchToMonthlyPlanText) ||
								ProMonthlyButtonText.Contains(_switchPlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.SWITCH;
							}

							mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
							generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
							{
								DataContext = mainDialogViewModel,
								Owner = Application.Current.MainWindow
							};

							generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

							GPAPlanBillingConfirmChangePlanViewModel dialogPlanBillingConfirm2 = new(_navigationService, this)
							{
								CloseAction = () => generalDialog.Close(),
							};
							mainDialogViewModel.NavigateToDialog(dialogPlanBillingConfirm2);
							generalDialog.ShowDialog();
							break;
						// Professional monthly: one-month expiry, with the confirm type taken from
						// the Professional monthly caption.
						case PlanPackageType.PERSONAL_PROFESSIONAL_MONTHLY:
							SelectedPlanInfo.PlanType = PlanType.MONTHLY_DISPLAY;
							SelectedPlanInfo.TotalAmount = ProTotalAmountMonth;
							SelectedPlanInfo.TotalSignatures = ProTotalSignaturesMonth;
							SelectedPlanInfo.PlanPackage = UserRoleLevel.PERSONAL_PROFESSIONAL;
							expireDate = now.AddMonths(1);
							if (ProMonthlyButtonText.Contains(_upgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.UPGRADE;
							}
							if (ProMonthlyButtonText.Contains(_downgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.DOWNGRADE;
							}

							if (ProMonthlyButtonText.Contains(_switchToAnnualPlanText) ||
								ProMonthlyButtonText.Contains(_switchToMonthlyPlanText) ||
								ProMonthlyButtonText.Contains(_switchPlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.SWITCH;
							}

							mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
							generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
							{
								DataContext = mainDialogViewModel,
								Owner = Application.Current.MainWindow
							};

							generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

							GPAPlanBillingConfirmChangePlanViewModel dialogPlanBillingConfirm3 = new(_navigationService, this)
							{
								CloseAction = () => generalDialog.Close(),
							};
							mainDialogViewModel.NavigateToDialog(dialogPlanBillingConfirm3);
							generalDialog.ShowDialog();
							break;
						// Professional annual: one-year expiry, with the confirm type taken from
						// the Professional annual caption.
						case PlanPackageType.PERSONAL_PROFESSIONAL_YEARLY:
							SelectedPlanInfo.PlanType = PlanType.ANNUALLY_DISPLAY;
							SelectedPlanInfo.TotalAmount = ProTotalAmountYear;
							SelectedPlanInfo.TotalSignatures = ProTotalSignaturesYear;
							SelectedPlanInfo.PlanPackage = UserRoleLevel.PERSONAL_PROFESSIONAL;
							if (ProYearlyButtonText.Contains(_upgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.UPGRADE;
							}
							if (ProYearlyButtonText.Contains(_downgradePlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.DOWNGRADE;
							}

							if (ProYearlyButtonText.Contains(_switchToAnnualPlanText) ||
								ProYearlyButtonText.Contains(_switchToMonthlyPlanText) ||
								ProMonthlyButtonText.Contains(_switchPlanText))
							{
								SelectedPlanInfo.PlanConfirmType = PlanConfirmType.SWITCH;
							}

							mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
							generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
							{
								DataContext = mainDialogViewModel,
								Owner = Application.Current.MainWindow
							};

							generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

							GPAPlanBillingConfirmChangePlanViewModel dialogPlanBillingConfirm4 = new(_navigationService, this)
							{
								CloseAction = () => generalDialog.Close(),
							};
							mainDialogViewModel.NavigateToDialog(dialogPlanBillingConfirm4);
							generalDialog.ShowDialog();
							break;
						// Pay-as-you-sign takes the monthly or yearly figures from the current
						// IsYearly, keeps the current start date and always confirms as SWITCH.
						case PlanPackageType.PERSONAL_PAY_AS_YOU_SIGN:
							SelectedPlanInfo.TotalAmount = IsYearly ? PayAsSignTotalAmountYear : PayAsSignTotalAmountMonth;
							SelectedPlanInfo.TotalSignatures = IsYearly ? PayAsSignTotalSignaturesYear : PayAsSignTotalSignaturesMonth;
							SelectedPlanInfo.PlanPackage = UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
							SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
							SelectedPlanInfo.ExpirationDate = GPALanguageService.Instance.GetValue("NoLimit");
							SelectedPlanInfo.PlanConfirmType = PlanConfirmType.SWITCH;
							expireDate = now;

							mainDialogViewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);
							generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
							{
								DataContext = mainDialogViewModel,
								Owner = Application.Current.MainWindow
							};

							generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

							GPAPlanBillingConfirmChangePlanViewModel dialogPlanBillingConfirm5 = new(_navigationService, this)
							{
								CloseAction = () => generalDialog.Close(),
							};
							mainDialogViewModel.NavigateToDialog(dialogPlanBillingConfirm5);
							generalDialog.ShowDialog();
							break;
						default:
							// Reached for parsed members that have no case here. Only the
							// expiration date below is still updated.
							Logger.Error($"[COMMAND] UNHANDLED PLAN {type}");
							break;
					}
					// Formats the expiry chosen above as date/month/year with slashes, for example
					// one year from now for an annual package.
					SelectedPlanInfo.ExpirationDate = GPADateTimeHelper.Format(
						expireDate,
						DateTimePattern.DateMonthYear,
						DateTimeDelimiter.Slash
					);
				}
				else
				{
					Logger.Warn($"[COMMAND] CANNOT PARSE  PARAMETER '{planName}' TO [{nameof(GPAAuthEnum.UserRoleLevel)}]");
					return;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including one thrown while a dialog is open, is logged and the
				// command returns normally.
				Logger.Error(ex);
			}
		}

		private void UpdateText()
		{
			// Fills all twelve price and signature strings from the GetDescription text of each
			// PlanPricingPersonal member. Runs in both constructors and on every IsYearly change.
			BasicTotalAmountMonth = PlanPricingPersonal.BASIC_MONTHLY_TOTAL_AMOUNT.GetDescription();
			BasicTotalAmountYear = PlanPricingPersonal.BASIC_YEARLY_TOTAL_AMOUNT.GetDescription();
			BasicTotalSignaturesMonth = PlanPricingPersonal.BASIC_MONTHLY_TOTAL_SIGNATURES.GetDescription();
			BasicTotalSignaturesYear = PlanPricingPersonal.BASIC_YEARLY_TOTAL_SIGNATURES.GetDescription();
			ProTotalAmountMonth = PlanPricingPersonal.PRO_MONTHLY_TOTAL_AMOUNT.GetDescription();
			ProTotalAmountYear = PlanPricingPersonal.PRO_YEARLY_TOTAL_AMOUNT.GetDescription();
			ProTotalSignaturesMonth = PlanPricingPersonal.PRO_MONTHLY_TOTAL_SIGNATURES.GetDescription();
			ProTotalSignaturesYear = PlanPricingPersonal.PRO_YEARLY_TOTAL_SIGNATURES.GetDescription();
			PayAsSignTotalAmountMonth = PlanPricingPersonal.PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT.GetDescription();
			PayAsSignTotalAmountYear = PlanPricingPersonal.PAY_AS_SIGN_YEARLY_TOTAL_AMOUNT.GetDescription();
			PayAsSignTotalSignaturesMonth = PlanPricingPersonal.PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES.GetDescription();
			PayAsSignTotalSignaturesYear = PlanPricingPersonal.PAY_AS_SIGN_YEARLY_TOTAL_SIGNATURES.GetDescription();
		}

		private string GetPlanButtonTextBak(UserRoleLevel targetPackage, PlanType targetType)
		{
			// Pay-as-you-sign accounts see the switch text on every normal plan button, and the
			// pay-as-you-sign button shows the current-plan text.
			if (IsPayAsSignPlanTarget)
			{
				PayAsSignButtonText = _currentPlanText;
				return _switchPlanText;
			}
			else
			{
				PayAsSignButtonText = _switchPlanText;
				GPAPlanInfoModel currentPlan = PlanBillingSharedDataModel?.PlanInfo;
				if (currentPlan is null)
				{
					// Without a current plan every caption is the upgrade text.
					return _upgradePlanText;
				}
				// A missing period is treated as MONTHLY.
				var currentType = currentPlan.PlanType ?? PlanType.MONTHLY;
				var currentRole = currentPlan.PlanPackage;

				var currentRoleRank = GetRoleRank(currentRole);
				var targetRoleRank = GetRoleRank(targetPackage);

				// Current: Basic Monthly
				if (currentRole == UserRoleLevel.PERSONAL_BASIC && currentType == PlanType.MONTHLY)
				{
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.MONTHLY) return _currentPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.MONTHLY) return _upgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.ANNUALLY) return _switchToAnnualPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.ANNUALLY) return _upgradePlanText;
				}

				// Current: Basic Yearly
				if (currentRole == UserRoleLevel.PERSONAL_BASIC && currentType == PlanType.ANNUALLY)
				{
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.MONTHLY) return _switchToMonthlyPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.MONTHLY) return _downgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.ANNUALLY) return _currentPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.ANNUALLY) return _upgradePlanText;
				}

				// Current: Pro Monthly
				if (currentRole == UserRoleLevel.PERSONAL_PROFESSIONAL && currentType == PlanType.MONTHLY)
				{
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.MONTHLY) return _downgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.MONTHLY) return _currentPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.ANNUALLY) return _upgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.ANNUALLY) return _switchToAnnualPlanText;
				}

				// Current: Pro Yearly
				if (currentRole == UserRoleLevel.PERSONAL_PROFESSIONAL && currentType == PlanType.ANNUALLY)
				{
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.MONTHLY) return _downgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.MONTHLY) return _switchToMonthlyPlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_BASIC && targetType == PlanType.ANNUALLY) return _downgradePlanText;
					if (targetPackage == UserRoleLevel.PERSONAL_PROFESSIONAL && targetType == PlanType.ANNUALLY) return _currentPlanText;
				}

				// Fallback
				return _upgradePlanText;
			}
		}

		private string GetPlanButtonText(UserRoleLevel targetPackage, PlanType targetType)
		{
			// Same pay-as-you-sign shortcut as GetPlanButtonTextBak. The assignment raises a
			// PayAsSignButtonText change only when the text differs.
			if (IsPayAsSignPlanTarget)
			{
				PayAsSignButtonText = _currentPlanText;
				return _switchPlanText;
			}
			else
			{
				PayAsSignButtonText = _switchPlanText;
				GPAPlanInfoModel currentPlan = PlanBillingSharedDataModel?.PlanInfo;
				if (currentPlan is null)
					return _upgradePlanText;

				// A missing period is treated as MONTHLY, so a plan with no period counts as
				// monthly when compared with a button's period.
				var currentType = currentPlan.PlanType ?? PlanType.MONTHLY;
				var currentRole = currentPlan.PlanPackage;

				var currentRoleRank = GetRoleRrank(currentRole);
				var targetRoleRank = GetRoleRrank(targetPackage);

				// Rules, in order: same package and period gives current; same package with
				// another period gives a switch text; otherwise rank decides. Example: current Pro
				// Monthly, target Basic Annually: packages differ and rank 1 is below 2, so the
				// downgrade text.
				bool sameRole = currentRole == targetPackage;
				bool samePeriod = currentType == targetType;

				if (sameRole && samePeriod)
					return _currentPlanText;

				if (sameRole && !samePeriod)
				{
					// Any target period other than ANNUALLY gets the switch-to-monthly text.
					return targetType == PlanType.ANNUALLY
						? _switchToAnnualPlanText
						: _switchToMonthlyPlanText;
				}

				// 角色升级 / 降级
				if (targetRoleRank > currentRoleRank)
					return _upgradePlanText;

				if (targetRoleRank < currentRoleRank)
					return _downgradePlanText;

				// fallback
				return _upgradePlanText;
			}
		}

		private void OnLanguageChanged(object sender, EventArgs e)
		{
			try
			{
				// Only the cached texts are refreshed here; no change notification is raised for
				// the captions.
				_currentPlanText = GPALanguageService.Instance.GetValue("PlanBillingsCurrentPlan");
				_upgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsUpgradePlan");
				_downgradePlanText = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
				_switchToAnnualPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToAnnualPlan");
				_switchToMonthlyPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchToMonthlyPlan");
				_switchPlanText = GPALanguageService.Instance.GetValue("PlanBillingsSwitchPlan");
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		partial void OnIsYearlyChanged(bool value)
		{
			// Generated hook that runs after IsYearly changes. It reloads prices, recomputes the
			// monthly-view flag and re-raises every caption, so bindings re-read them and
			// GetPlanButtonText runs again.
			UpdateText();
			IsShowNormalMonthPlan = !value && !IsPayAsSignPlan;
			OnPropertyChanged(nameof(BasicMonthlyButtonText));
			OnPropertyChanged(nameof(BasicYearlyButtonText));
			OnPropertyChanged(nameof(ProMonthlyButtonText));
			OnPropertyChanged(nameof(ProYearlyButtonText));
			OnPropertyChanged(nameof(PayAsSignButtonText));

		}

		partial void OnIsPayAsSignPlanChanged(bool value)
		{
			// Pay-as-you-sign always hides the normal monthly plans. Otherwise they show only in
			// the monthly view.
			if (value)
			{
				IsShowNormalMonthPlan = false;
			}
			else
			{
				IsShowNormalMonthPlan = !IsYearly;
			}
			// Captions depend on the current plan state, so each one is re-raised for bindings to
			// fetch again.
			OnPropertyChanged(nameof(BasicMonthlyButtonText));
			OnPropertyChanged(nameof(BasicYearlyButtonText));
			OnPropertyChanged(nameof(ProMonthlyButtonText));
			OnPropertyChanged(nameof(ProYearlyButtonText));
			OnPropertyChanged(nameof(PayAsSignButtonText));
		}

		/// <summary>
		/// 内部权限排序
		/// </summary>
		/// <param name="role"></param>
		/// <returns></returns>
		private static int GetRoleRrank(UserRoleLevel role)
		{
			// Basic ranks 1 and Professional 2. Every other role, pay-as-you-sign included, ranks
			// 0, the lowest, which GetPlanButtonText compares by.
			return role switch
			{
				UserRoleLevel.PERSONAL_BASIC => 1,
				UserRoleLevel.PERSONAL_PROFESSIONAL => 2,

				_ => 0
			};
		}

		/// <summary>
		/// 产品级权限排序
		/// </summary>
		private static int GetRoleRank(UserRoleLevel role)
		{
			// Same mapping as GetRoleRrank: Basic 1, Professional 2, everything else 0.
			return role switch
			{
				UserRoleLevel.PERSONAL_BASIC => 1,
				UserRoleLevel.PERSONAL_PROFESSIONAL => 2,
				_ => 0
			};
		}

	}
}
