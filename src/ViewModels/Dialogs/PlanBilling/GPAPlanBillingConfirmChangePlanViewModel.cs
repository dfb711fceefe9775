/*
 * Backs the dialog that confirms a plan change from a billing package screen. The constructor
 * reads the parent package view model, either personal or enterprise. It copies that parent's
 * pay-as-sign flag and target amount, turns the amount into a rounded signature count at a fixed
 * rate, and fills the localized confirm, plan and downgrade texts. Confirm writes the chosen
 * signature count back to the parent's selected plan, navigates to the matching package info view
 * model, pushes the parent onto the shared back stack and closes the dialog; Cancel only closes
 * it. Texts are rebuilt when the language changes until Dispose detaches the handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValleVia.ViewModels.Dialogs.PlanBilling
{
    public partial class GPAPlanBillingConfirmChangePlanViewModel : GPABaseDialogViewModel
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and Confirm then returns without
        /// doing anything.
        /// </summary>
        private readonly GPANavigationService? _navigationService;

        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel = null!;

        [ObservableProperty]
        private GPABaseViewModel? _parentViewModel;

        /// <summary>
        /// Header text chosen by the selected plan's confirm type: upgrade, downgrade, or switch
        /// for any other type.
        /// </summary>
        [ObservableProperty]
        private string? _textConfirm;

        /// <summary>
        /// Label for the plan in the shared data model's PlanInfo, built as the package name
        /// followed by the billing cycle in parentheses, or the pay-as-sign label for any other
        /// package.
        /// </summary>
        [ObservableProperty]
        private string? _textTargetPlanToChange;

        /// <summary>
        /// Label for the selected plan, built the same way from SelectedPlanInfo; the third switch
        /// in the text setup methods sets it in every branch.
        /// </summary>
        [ObservableProperty]
        private string? _textPlanToChange;

        /// <summary>
        /// Set only for a downgrade: the shared plan's expiration date with a period appended.
        /// </summary>
        [ObservableProperty]
        private string? _textDowngradeActiveUntil;

        [ObservableProperty]
        private string? _textDowngradePackageName;

        /// <summary>
        /// Raw TotalAmount string from the parent's TargetPlanInfo, kept with its thousands
        /// separators.
        /// </summary>
        [ObservableProperty]
        private string? _totalAmountTarget;

        /// <summary>
        /// Signature count derived from TotalAmountTarget at DefaultAmountPerSignature; null when
        /// there is no target amount.
        /// </summary>
        [ObservableProperty]
        private int? _totalSignaturesCalculated;

        /// <summary>
        /// Sum of the selected amount option's signatures and the calculated count. Both parts fall
        /// back to 0, so a null SelectedAmount or a null count still gives a number and the result
        /// is never null. The change hooks below raise PropertyChanged for it, because it has no
        /// backing field of its own.
        /// </summary>
        public int? TotalSignaturesWithExtra => (int?)((SelectedAmount?.Signatures ?? 0)
                                                        + (TotalSignaturesCalculated ?? 0));

        /// <summary>
        /// True for upgrade and switch confirmations and false for a downgrade.
        /// </summary>
        [ObservableProperty]
        private bool? _isShowTextSubTitleUpSwitch = false;

        [ObservableProperty]
        private string _textPlanBillingsNotifySwitchAnotherToPayAsSign;

        [ObservableProperty]
        private bool? _isPayAsSignPlan = false;

        /// <summary>
        /// When true (the default), Confirm stores only the converted count; when false it stores
        /// the count plus the selected amount option's signatures.
        /// </summary>
        [ObservableProperty]
        private bool? _isSelectedConvertSignatureNotBuyMore = true;

        /// <summary>
        /// Fixed purchase amounts, all at the same per-signature rate; the constructor selects the
        /// first one.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPAAmountOption> _amountOptions =
        [
            new GPAAmountOption(100000, DefaultAmountPerSignature),
            new GPAAmountOption(200000, DefaultAmountPerSignature),
            new GPAAmountOption(500000, DefaultAmountPerSignature),
            new GPAAmountOption(1000000, DefaultAmountPerSignature),
        ];

        [ObservableProperty]
        private GPAAmountOption _selectedAmount;

        /// <summary>
        /// The same rate is used for the amount options and for converting the target amount in the
        /// constructor, so both signature counts rest on one price.
        /// </summary>
        private const long DefaultAmountPerSignature = 3000;
        /// <summary>
        /// Set by whoever shows the dialog; Confirm and Cancel call it to close, and a null value
        /// makes closing a no-op.
        /// </summary>
        public Action? CloseAction { get; set; }
        /// <summary>
        /// Errors from Confirm, the text setup, language changes and Dispose are logged here under
        /// a name derived from the type by the helper.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingConfirmChangePlanViewModel)));

        /// <summary>
        /// Leaves the navigation service and parent null, attaches no language handler and leaves
        /// SelectedAmount unset, so Confirm does nothing on an instance built this way.
        /// </summary>
        public GPAPlanBillingConfirmChangePlanViewModel()
        {
        }
        /// <summary>
        /// The parent must be a personal or an enterprise package view model for any state to be
        /// filled; any other parent type only gets the default amount selection and the language
        /// handler.
        /// </summary>
        public GPAPlanBillingConfirmChangePlanViewModel(GPANavigationService navigationService, GPABaseViewModel parentViewModel)
        {
            this._navigationService = navigationService;
            this.ParentViewModel = parentViewModel;

            // The personal branch copies the parent's pay-as-sign flag and target amount, then
            // builds the texts from the personal package names.
            if (ParentViewModel is GPAPlanBillingPersonalPackageViewModel personalPackageVM)
            {
                IsPayAsSignPlan = personalPackageVM.IsPayAsSignPlan;
                TotalAmountTarget = personalPackageVM.TargetPlanInfo?.TotalAmount;
                // TotalAmount may contain thousands separators; commas are stripped before
                // parsing, so "1,500,000" becomes 1500000 and, at 3000 per signature, rounds to
                // 500 signatures. A null TargetPlanInfo or TotalAmount leaves the count null.
                TotalSignaturesCalculated = TotalAmountTarget == null ? null : GPAHelper.CalculateSigRound(double.Parse(TotalAmountTarget.Replace(",", string.Empty)),
                                                                        DefaultAmountPerSignature);
                personalPlanIniText(personalPackageVM);
            }

            // The enterprise branch follows the same steps as the personal one, using the
            // enterprise package names for the texts.
            if (ParentViewModel is GPAPlanBillingEnterprisePackageViewModel enterprisePackageVM)
            {
                IsPayAsSignPlan = enterprisePackageVM.IsPayAsSignPlan;
                TotalAmountTarget = enterprisePackageVM.TargetPlanInfo?.TotalAmount;
                TotalSignaturesCalculated = TotalAmountTarget == null ? null : GPAHelper.CalculateSigRound(double.Parse(TotalAmountTarget.Replace(",", string.Empty)),
                                                                        DefaultAmountPerSignature);
                enterprisePlanIniText(enterprisePackageVM);
            }

            // The first of the four amount options becomes the default extra purchase, which also
            // raises the change hook for TotalSignaturesWithExtra.
            SelectedAmount = AmountOptions?.First() ?? null!;
            // The handler is attached to the singleton language service and is detached in
            // Dispose.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Keeps bindings to the computed total in step when the calculated count changes.
        /// </summary>
        partial void OnTotalSignaturesCalculatedChanged(int? value)
        {
            OnPropertyChanged(nameof(TotalSignaturesWithExtra));
        }

        /// <summary>
        /// A new amount option changes the extra signatures, so the computed total is raised again.
        /// </summary>
        partial void OnSelectedAmountChanged(GPAAmountOption value)
        {
            OnPropertyChanged(nameof(TotalSignaturesWithExtra));
        }

        /// <summary>
        /// Replacing the collection also raises the computed total's change notification.
        /// </summary>
        partial void OnAmountOptionsChanged(ObservableCollection<GPAAmountOption> value)
        {
            OnPropertyChanged(nameof(TotalSignaturesWithExtra));
        }

        /// <summary>
        /// Hands the user's choice back to the parent package view model and moves on to its info
        /// view; any exception is logged and swallowed, and the dialog stays open because
        /// CloseAction runs only after navigation.
        /// </summary>
        [RelayCommand]
        public void Confirm()
        {
            try
            {
                // Without both the navigation service and the parent there is nowhere to navigate,
                // so the command does nothing.
                if (_navigationService == null || ParentViewModel == null) return;
                GPABaseViewModel vm = null!;
                if (ParentViewModel is GPAPlanBillingPersonalPackageViewModel personalPackageVM)
                {
                    if (personalPackageVM.SelectedPlanInfo != null)
                    {
                        // Stored as text formatted with N0 in the current culture, for example
                        // 1500 becomes "1,500" in en-US. A null flag makes .Value throw, and the
                        // catch below logs it before any navigation happens.
                        personalPackageVM.SelectedPlanInfo.ConvertedSignatures = IsSelectedConvertSignatureNotBuyMore.Value
                                                                               ? TotalSignaturesCalculated?.ToString("N0")
                                                                               : TotalSignaturesWithExtra?.ToString("N0");
                    }
                    // The info view model receives the package view model's own parent as well as
                    // the package view model itself.
                    vm = new GPAPlanBillingPersonalPackageInfoViewModel(_navigationService
                            , personalPackageVM.ParentViewModel
                            , personalPackageVM);
                    // The type test always matches the instance just created; it gives typed
                    // access to set the pay-as-sign fields.
                    if (vm is GPAPlanBillingPersonalPackageInfoViewModel pvm)
                    {
                        // The notice text and the flag that shows the zero-amount switch notice
                        // are handed over only when the parent is on the pay-as-sign plan.
                        if (personalPackageVM.IsPayAsSignPlan)
                        {
                            pvm.IsShowSwitchPayAsSignToOtherGradeZeroAmount = IsSelectedConvertSignatureNotBuyMore;
                            pvm.TextNotifyInfoPayAsSignToOtherGradeZero = TextPlanBillingsNotifySwitchAnotherToPayAsSign;
                        }
                    }
                    // Navigate first, then push the package view model so going back returns to it
                    // rather than to this dialog, and close the dialog last.
                    _navigationService.NavigateTo(vm);
                    GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, personalPackageVM));
                    CloseAction?.Invoke();
                }


                // Same flow as the personal branch, except the notice text is always passed and
                // there is no zero-amount flag to set.
                if (ParentViewModel is GPAPlanBillingEnterprisePackageViewModel enterprisePackageVM)
                {
                    if (enterprisePackageVM.SelectedPlanInfo != null)
                    {
                        enterprisePackageVM.SelectedPlanInfo.ConvertedSignatures = IsSelectedConvertSignatureNotBuyMore.Value
                                                                                 ? TotalSignaturesCalculated?.ToString("N0")
                                                                                 : TotalSignaturesWithExtra?.ToString("N0");
                    }
                    vm = new GPAPlanBillingEnterprisePackageInfoViewModel(_navigationService
                                                                       , enterprisePackageVM.ParentViewModel
                                                                       , enterprisePackageVM);
                    if (vm is GPAPlanBillingEnterprisePackageInfoViewModel pvm)
                    {
                        // Passed whether or not the enterprise parent is on the pay-as-sign plan.
                        pvm.TextNotifyInfoPayAsSignToOtherGradeZero = TextPlanBillingsNotifySwitchAnotherToPayAsSign;
                    }
                    _navigationService.NavigateTo(vm);
                    GPABaseViewModel.BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, enterprisePackageVM));
                    CloseAction?.Invoke();

                }
            }
            catch (Exception ex)
            {
                // Failures end the command silently for the user; nothing is rolled back, so
                // ConvertedSignatures may already have been written.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Closes without touching the parent's selected plan or navigating.
        /// </summary>
        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Detaches the language handler; base.Dispose runs in finally so it happens even if
        /// cleanup above fails.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // The singleton's event holds a delegate to this instance, so without this it
                // would keep calling OnLanguageChanged after the dialog is gone.
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED CAUSE", ex);

            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Fills every localized text from the personal package view model. The constructor calls
        /// it, and it runs again on each language change. A null SelectedPlanInfo makes the first
        /// switch throw, so the catch logs it and only the notice text is set.
        /// </summary>
        private void personalPlanIniText(GPAPlanBillingPersonalPackageViewModel personalPackageVM)
        {
            try
            {
                // The target flag comes from the shared data model's PlanInfo and the current flag
                // from SelectedPlanInfo; either annual plan type counts as yearly, anything else
                // as monthly.
                var isTargetPlanCycleAnnualy = personalPackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY
                                               || personalPackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                var isCurrentPlanCycleAnnualy = personalPackageVM.SelectedPlanInfo?.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY
                                               || personalPackageVM.SelectedPlanInfo?.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                // Looked up each time so the notice that Confirm passes on follows the current
                // language.
                TextPlanBillingsNotifySwitchAnotherToPayAsSign = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign");
                // The confirm type decides the header key and whether the subtitle shows.
                switch (personalPackageVM.SelectedPlanInfo.PlanConfirmType)
                {
                    case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                        IsShowTextSubTitleUpSwitch = true;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsConfirmUpgrade");
                        break;
                    case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                        IsShowTextSubTitleUpSwitch = false;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
                        // Interpolating a null date gives just ".", since a null value formats as
                        // an empty string.
                        TextDowngradeActiveUntil = $"{personalPackageVM.PlanBillingSharedDataModel?.PlanInfo.ExpirationDate}.";
                        break;
                    default:
                        IsShowTextSubTitleUpSwitch = true;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsConfirmSwitch");
                        break;
                }
                // Builds the target label. For example PERSONAL_BASIC with PlanType ANNUALLY gives
                // the basic plan label, a space, then the yearly label in parentheses; a null
                // shared data model falls to the default.
                switch (personalPackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanPackage)
                {
                    case GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsBasicPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsBasicPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    case GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsProPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsProPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsProPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    // Any package other than basic or professional, including a null one, is shown
                    // with the pay-as-sign label.
                    default:
                        TextTargetPlanToChange = GPALanguageService.Instance.GetValue("PlanBillingsPayAsSignPlan") ?? string.Empty;
                        break;
                }

                // Sets the selected plan's label and the downgrade package name, which carries no
                // billing cycle.
                switch (personalPackageVM.SelectedPlanInfo.PlanPackage)
                {
                    case GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingsBasicPlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsBasicPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsBasicPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    case GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingsProPlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsProPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingsProPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    // The downgrade package name is not set here, so it keeps whatever value it
                    // held before.
                    default:
                        TextPlanToChange = GPALanguageService.Instance.GetValue("PlanBillingsPayAsSignPlan") ?? string.Empty;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Enterprise counterpart of the personal text setup, with four package tiers instead of
        /// two and their own resource keys; it has the same null behavior when SelectedPlanInfo is
        /// missing.
        /// </summary>
        private void enterprisePlanIniText(GPAPlanBillingEnterprisePackageViewModel enterprisePackageVM)
        {
            try
            {
                // Annual detection works as in the personal method: either annual plan type counts
                // as yearly.
                var isTargetPlanCycleAnnualy = enterprisePackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY
                                               || enterprisePackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                var isCurrentPlanCycleAnnualy = enterprisePackageVM.SelectedPlanInfo?.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY
                                               || enterprisePackageVM.SelectedPlanInfo?.PlanType == GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                TextPlanBillingsNotifySwitchAnotherToPayAsSign = GPALanguageService.Instance.GetValue("PlanBillingsNotifySwitchAnotherToPayAsSign");
                switch (enterprisePackageVM.SelectedPlanInfo.PlanConfirmType)
                {
                    case GPAPlanBillingEnum.PlanConfirmType.UPGRADE:
                        IsShowTextSubTitleUpSwitch = true;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsConfirmUpgrade");
                        break;
                    case GPAPlanBillingEnum.PlanConfirmType.DOWNGRADE:
                        IsShowTextSubTitleUpSwitch = false;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsDowngradePlan");
                        TextDowngradeActiveUntil = $"{enterprisePackageVM.PlanBillingSharedDataModel?.PlanInfo.ExpirationDate}.";
                        break;
                    default:
                        IsShowTextSubTitleUpSwitch = true;
                        TextConfirm = GPALanguageService.Instance.GetValue("PlanBillingsConfirmSwitch");
                        break;
                }
                // Maps the shared plan's tier to its label and cycle; any unlisted tier gets the
                // pay-as-sign label.
                switch (enterprisePackageVM.PlanBillingSharedDataModel?.PlanInfo.PlanPackage)
                {
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingSmallPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingSmallPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }

                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingMediumPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingMediumPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingMediumPlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }

                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }

                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE:
                        if (isTargetPlanCycleAnnualy)
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextTargetPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan")} " +
                                                          $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }

                        break;
                    default:
                        TextTargetPlanToChange = GPALanguageService.Instance.GetValue("PlanBillingsPayAsSignPlan") ?? string.Empty;
                        break;
                }

                // Every listed tier also sets the downgrade package name; the default branch
                // leaves that name unchanged.
                switch (enterprisePackageVM.SelectedPlanInfo.PlanPackage)
                {
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingSmallPlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingSmallPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingSmallPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingMediumPlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingMediumPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingMediumPlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingLargePlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingLargePlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingLargePlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    case GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE:
                        TextDowngradePackageName = GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan") ?? string.Empty;
                        if (isCurrentPlanCycleAnnualy)
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Yearly")})";
                        }
                        else
                        {
                            TextPlanToChange = $"{GPALanguageService.Instance.GetValue("PlanBillingExtraLargePlan")} " +
                                                      $"({GPALanguageService.Instance.GetValue("Monthly")})";
                        }
                        break;
                    default:
                        TextPlanToChange = GPALanguageService.Instance.GetValue("PlanBillingsPayAsSignPlan") ?? string.Empty;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the texts for the new language through the same setup method the constructor
        /// used.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // The parent is checked again on each call, since it is an observable property
                // that can be replaced.
                if (ParentViewModel is GPAPlanBillingPersonalPackageViewModel personalPackageVM)
                {
                    personalPlanIniText(personalPackageVM);
                }
                if (ParentViewModel is GPAPlanBillingEnterprisePackageViewModel enterprisePackageVM)
                {
                    enterprisePlanIniText(enterprisePackageVM);
                }
                // These four are raised explicitly even when the rebuilt text equals the old one,
                // whereas the generated setters raise only on a changed value.
                OnPropertyChanged(nameof(TextConfirm));
                OnPropertyChanged(nameof(TextPlanToChange));
                OnPropertyChanged(nameof(TextTargetPlanToChange));
                OnPropertyChanged(nameof(TextDowngradePackageName));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


    }
}
