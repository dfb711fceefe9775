/*
 * Part of the main certificate view model that holds the navigation commands for Settings, Plan
 * and Billing (v1 and v2) and Notifications, the text refresh for the notification and plan
 * tooltips, and the TrustedSIC pipe and time-out handling. Each Navigate* command awaits the
 * application action guard and runs its plain command only when the guard does not return BLOCKED.
 * The full-screen commands set FullScreenViewModel, push a BackToViewArgs pointing back to this
 * view model onto BackStack, and set IsShowingFullScreen. Notifications instead replaces
 * CurrentScreenCert and clears the full-screen state. Pipe requests are handled one at a time
 * through _semaphore.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Services;
using ValleVia.ViewModels.General;
using ValleVia.Helpers;
using ValleVia.Extensions;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling;
using ValleVia.ViewModels.Controls.Setting;
using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Views.Controls.Certificate;
using System.Windows;
using ValleVia.ViewModels.Controls.PlanBillingV2.Main;
using ValleVia.Models.Controls.TrustedSIC;
using CommunityToolkit.Mvvm.Messaging;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPAMainCertViewModel
{
    // Navigation Settings

    [RelayCommand]
    public void Settings()
    {
        try
        {
            // CloseAction runs before the navigation-service check, so it fires even when the
            // method returns early.
            CloseAction?.Invoke();

            if (_navigationService is null)
            {
                return;
            }

            // Settings is not selected through SetActiveNavigationItem, so these three active
            // flags are cleared by hand.
            IsActiveNaviItemGetway = false;
            IsActiveNaviItemTrustedSIC = false;
            IsActiveNaviItemSettings = false;
            AppModelBase.IsBackButtonVisible = true;
            AppModelBase.TitleTextMargin = new Thickness(3, 0, 0, 0);

            // A new list of 20 members replaces any earlier one on every call. The filtered
            // collection must be reset to it before ApplyFilterMember runs, or the filter would
            // work on the old members.
            SettingSharedDataModel.ManageMembers = GPAHelper.MemberGenerator.GenerateMembers(20);
            SettingSharedDataModel.FilteredManageMembers.ResetWith(SettingSharedDataModel.ManageMembers);
            SettingSharedDataModel.ApplyFilterMember();

            // The settings view model reads the auth data through the shared model, so this
            // assignment has to come before the constructor call.
            SettingSharedDataModel.AuthSharedData = AuthSharedDataModel;

            var viewModel = new GPAMainSettingViewModel(_navigationService, SettingSharedDataModel,
                this);

            FullScreenViewModel = viewModel;

            // One back entry is pushed per call, so opening Settings twice adds two entries that
            // both lead back to this view model.
            BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));
            IsShowingFullScreen = true;

            CurrentScreenCert = null;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    [RelayCommand]
    private async Task NavigateSettings()
    {
        try
        {
            // On BLOCKED, CanExecuteApplicationActionAsync has already restored the last active
            // navigation item, so the method only has to return. Any other result goes on to
            // navigation.
            var guardResult =
                await CanExecuteApplicationActionAsync(GPAGUIEnum.ApplicationAction.NAVIGATE);
            if (guardResult == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
            {
                return;
            }

            SettingsCommand.Execute(null);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }


    /// <summary>
    /// Execute PlanAndBilling
    /// </summary>
    [RelayCommand]
    public void PlanAndBilling()
    {
        try
        {
            // These resets and CloseAction happen before the null check. Even when the method
            // returns early, the gateway flag is off and the embedded screen is cleared.
            IsActiveNaviItemGetway = false;
            CurrentScreenCert = null;
            CloseAction?.Invoke();

            if (_navigationService is null || AuthSharedDataModel is null)
            {
                return;
            }

            AppModelBase.IsBackButtonVisible = true;
            AppModelBase.TitleTextMargin = new Thickness(3, 0, 0, 0);

            // Generate billing information
            PlanBillingSharedDataModel.Billings = GPAHelper.BillingGenerator.GenerateBillings(25);
            // The filtered list is reset to the 25 generated billings before UpdatePagingBillings,
            // which then pages from that fresh list.
            PlanBillingSharedDataModel.FilteredBillings.ResetWith(PlanBillingSharedDataModel.Billings);
            PlanBillingSharedDataModel.UpdatePagingBillings();

            // A missing role level becomes the enum's default value instead of throwing.
            var useRoleLevel = AuthSharedDataModel.CurrentAccount.UserRoleLevel.GetValueOrDefault();

            // The account's plan info is copied in only when no plan is selected in the
            // invoice-paid info, so an existing selection keeps the PlanInfo already held.
            if (PlanBillingSharedDataModel.InvoicePaidInfoModel.SelectedPlanInfo == null)
            {
                PlanBillingSharedDataModel.PlanInfo = AuthSharedDataModel.CurrentAccount.PlanBillingSharedDataModel.PlanInfo;
            }

            var userType = AuthSharedDataModel.CurrentAccount?.EnterpriseUserType;

            // True only for personal pay-as-you-sign, or for enterprise pay-as-you-sign when the
            // user is the owner. For example, an enterprise pay-as-you-sign admin gets false here
            // and skips the recalculation, though OnLanguageChanged treats that admin as
            // pay-as-you-sign.
            var canAccessPlanBillingAsYouSign =
                useRoleLevel == GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN ||
                (useRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN &&
                 userType == GPAAuthEnum.EnterpriseUserType.OWNER);

            if (canAccessPlanBillingAsYouSign)
            {
                // The argument is false here, while RefreshPlanQuota passes true.
                CalculatorAmountAndSigPayAsSign(false);
            }

            PlanBillingSharedDataModel.PlanUsage = AuthSharedDataModel.CurrentAccount.PlanBillingSharedDataModel.PlanUsage;

            // Get information bank
            PlanBillingSharedDataModel.BankInfos = GPALanguagesHelper.Instance.BankInformations;

            // Get bank selected
            PlanBillingSharedDataModel.SelectedBank = PlanBillingSharedDataModel.BankInfos.FirstOrDefault();

            // Get payment methods
            var paymentMethods = GPALanguagesHelper.Instance.PaymentMethods;

            PlanBillingSharedDataModel.PaymentMethods = paymentMethods;

            // Get first payment methods
            PlanBillingSharedDataModel.SelectedPaymentMethod = paymentMethods.FirstOrDefault();

            // Controller for PlanAndBilling (model and design)
            var viewModel = new GPAMainPlanBillingViewModel(_navigationService, PlanBillingSharedDataModel,
                AuthSharedDataModel,
                this);

            FullScreenViewModel = viewModel;

            BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));
            IsShowingFullScreen = true;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    [RelayCommand]
    private async Task NavigatePlanAndBilling()
    {
        try
        {
            var guardResult =
                await CanExecuteApplicationActionAsync(GPAGUIEnum.ApplicationAction.NAVIGATE);
            if (guardResult == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
            {
                return;
            }

            PlanAndBillingCommand.Execute(null);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// Execute PlanAndBilling V2
    /// </summary>
    [RelayCommand]
    public void PlanAndBillingV2()
    {
        try
        {
            IsActiveNaviItemGetway = false;
            IsActiveNaviItemTrustedSIC = false;
            CurrentScreenCert = null;
            CloseAction?.Invoke();

            if (_navigationService is null || AuthSharedDataModel is null)
            {
                return;
            }

            AppModelBase.IsBackButtonVisible = true;
            AppModelBase.TitleTextMargin = new Thickness(3, 0, 0, 0);

            // If the account has no V2 model, only an error is logged, and the view model is built
            // with whatever PlanBillingSharedDataV2Model this instance already holds.
            if (AuthSharedDataModel.CurrentAccount is not null &&
                AuthSharedDataModel.CurrentAccount.PlanBillingSharedDataV2Model is not null)
            {
                PlanBillingSharedDataV2Model = AuthSharedDataModel.CurrentAccount.PlanBillingSharedDataV2Model;
            }
            else
            {
                Logger.Error("PLAN BILLING DATA SHARED V2 MODEL IS NULL");
            }

            var viewModel = new GPAPlanPricingMainV2ViewModel(
                _navigationService,
                PlanBillingSharedDataV2Model,
                AuthSharedDataModel,
                this);

            FullScreenViewModel = viewModel;

            BackStack.Push(new GPABaseViewModel.BackToViewArgs(_navigationService, this));
            IsShowingFullScreen = true;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    [RelayCommand]
    private async Task NavigatePlanAndBillingV2()
    {
        try
        {
            var guardResult =
                await CanExecuteApplicationActionAsync(GPAGUIEnum.ApplicationAction.NAVIGATE);
            if (guardResult == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
            {
                return;
            }

            PlanAndBillingV2Command.Execute(null);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    [RelayCommand]
    public async Task Cancel()
    {
        // The close action runs first, then the method waits for the loading indicator to close.
        CloseAction?.Invoke();
        await Helpers.GPAHelper.CloseLoadingAsync();
    }

    [RelayCommand]
    private void Notifications()
    {
        // Without a navigation service or shared data the command does nothing. It has no
        // try/catch of its own; when it runs through NavigateNotifications, exceptions are logged
        // there.
        if (_navigationService != null && SharedDataModel != null)
        {
            var notifySystemSetting = GetNotifySetting("SYS NOTIFY");
            var notifyCertSetting = GetNotifySetting("SYS NOTIFY CERT");
            var notifyPaymentsSetting = GetNotifySetting("SYS NOTIFY PAYMENTS");

            // Notifications count as allowed when any one of the three INI flags is true.
            var isAllowNotificationsCompleted = notifySystemSetting || notifyCertSetting || notifyPaymentsSetting;

            // The notifications screen is shown as the embedded screen. Clearing
            // FullScreenViewModel and IsShowingFullScreen stops a full-screen view from covering
            // it.
            CurrentScreenCert = new GPANotificationsViewModel(isAllowNotificationsCompleted, _navigationService, this);

            SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.NOTIFY);

            FullScreenViewModel = null;
            IsShowingFullScreen = false;
        }
    }

    [RelayCommand]
    private async Task NavigateNotifications()
    {
        try
        {
            var guardResult =
                await CanExecuteApplicationActionAsync(GPAGUIEnum.ApplicationAction.NAVIGATE);
            if (guardResult == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
            {
                return;
            }

            NotificationsCommand.Execute(null);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// Command sync balance quota
    /// </summary>
    [RelayCommand]
    private void SyncPlanQuota()
    {
        try
        {
            // Broadcasts a SYNC_PLAN_QUOTA message with an empty object payload through the
            // weak-reference messenger. Whichever recipients are registered do the actual sync.
            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(
                GPAMVVMEnum.MessageType.SYNC_PLAN_QUOTA,
                new object()));
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }


    #region Helper Methods

    /// <summary>
    /// After a quota sync: the plan tooltips are rebuilt from the synced values, a pay-as-you-sign
    /// balance is recounted into signatures left first, and the pane flags follow the pane again.
    /// </summary>
    public void RefreshPlanQuota()
    {
        // The first pass sets IsShowRemainingBalance from the account role. When the balance is
        // shown, the amounts are recalculated and the tooltips rebuilt again so they carry the new
        // values.
        OnLanguageChanged(this, EventArgs.Empty);
        if (IsShowRemainingBalance)
        {
            CalculatorAmountAndSigPayAsSign(true);
            OnLanguageChanged(this, EventArgs.Empty);
        }

        // Re-running the pane handler brings the pane-dependent flags back in line with the
        // current IsPaneOpen value.
        OnIsPaneOpenChanged(IsPaneOpen);
    }

    /// <summary>
    /// Initializes the text for the view model.
    /// </summary>
    private void InitializeText()
    {
        try
        {
            var notifySystemSetting = GetNotifySetting("SYS NOTIFY");
            var notifyCertSetting = GetNotifySetting("SYS NOTIFY CERT");
            var notifyPaymentsSetting = GetNotifySetting("SYS NOTIFY PAYMENTS");

            var isAllowNotificationsCompleted =
                notifySystemSetting || notifyCertSetting ||
                notifyPaymentsSetting;

            if (isAllowNotificationsCompleted)
            {
                AppModelBase.IsShowValueBadgeNotify = true;
                SymbolIconNotifications = "Alert24";
                // With 3 notifications this gives "3 " followed by the localized "Notifications"
                // text.
                TooltipNotifications =
                    $"{GPANotificationsService.Instance.Notifications.Count} {GPALanguagesHelper.Instance.Text["Notifications"]}";
            }
            else
            {
                AppModelBase.IsShowValueBadgeNotify = false;
                SymbolIconNotifications = "AlertSnooze24";
                // A missing localized text falls back to an empty tooltip.
                TooltipNotifications = GPALanguagesHelper.Instance.Text["NotificationsOff"] ?? "";
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    public bool GetNotifySetting(string key)
    {
        var value = GPAIniService.Instance.GetValue("APP", key);
        // Returns true only when the INI value parses as the boolean true (bool.TryParse accepts
        // "true" in any letter case). A missing, empty or unparsable value, or "false", gives
        // false.
        if (bool.TryParse(value, out var result) && result)
        {
            return true;
        }

        return false;
    }

    private void OnNotificationsCollectionChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The count is rebuilt on every collection change, then a property-change notification is
        // raised explicitly.
        TooltipNotifications =
            $"{GPANotificationsService.Instance.Notifications.Count} {GPALanguagesHelper.Instance.Text["Notifications"]}";
        OnPropertyChanged(nameof(TooltipNotifications));
    }

    #endregion

    #region Message - MVVM pattern

    #endregion

    #region OnLanguageChanged Events

    /// <summary>
    /// Forces initialization of text, step description, and information in the given view model.
    /// </summary>
    private void OnLanguageChanged(object sender, EventArgs e)
    {
        // View MainCert
        InitializeText();

        var userRoleLevel = AuthSharedDataModel?.CurrentAccount?.UserRoleLevel;
        var enterpriseUserType = AuthSharedDataModel?.CurrentAccount?.EnterpriseUserType;

        // && binds tighter than ||, so this is true for personal pay-as-you-sign, or for
        // enterprise pay-as-you-sign with owner, user or admin. Trace for an enterprise
        // pay-as-you-sign admin: the first term is false, the owner-or-user term is false, the
        // admin term is true, so the result is true.
        var planUseType = userRoleLevel is GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN ||
                          (userRoleLevel is GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN &&
                           enterpriseUserType is GPAAuthEnum.EnterpriseUserType.OWNER or GPAAuthEnum.EnterpriseUserType.USER ||
                           (userRoleLevel == GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN &&
                            enterpriseUserType == GPAAuthEnum.EnterpriseUserType.ADMIN));

        IsShowRemainingBalance = planUseType;
        // Remaining days show only with the pane open and a plan that is not pay-as-you-sign.
        IsShowRemainingDay = IsPaneOpen && !planUseType;

        // When SharedDataModel is null, the balance is formatted as 0.
        TooltipPlanOnlyBalance =
            $"{GPALanguageService.Instance.GetValue("Balance")} {Helpers.GPAHelper.FormatCommaNumbers(SharedDataModel?.BalanceLeft ?? 0)} {GPALanguagesHelper.Instance.Text["VND"]}";

        if (planUseType)
        {
            IsShowRemainingDayValueWithPane = false;
            // The N0 format groups digits by the current culture, for example 1500000 becomes
            // "1,500,000" under en-US. A null SharedDataModel leaves the value empty here.
            TooltipPlanAndSignatures =
                $"{GPALanguageService.Instance.GetValue("Balance")} {SharedDataModel?.BalanceLeft:N0} {GPALanguagesHelper.Instance.Text["VND"]}\n" +
                $"{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
        }
        else
        {
            // With the pane closed, the remaining-day value is shown with the pane instead.
            IsShowRemainingDayValueWithPane = !IsPaneOpen;
            TooltipPlanAndSignatures =
                $"{GPALanguageService.Instance.GetValue("RemainingDays")} {SharedDataModel?.DaysRemaining}\n" +
                $"{GPALanguageService.Instance.GetValue("RemainingSgnatures")} {SharedDataModel?.SignaturesLeft}";
        }
    }

    #endregion

    #region PipeServer

    /// <summary>
    /// Pipe server message received
    /// </summary>
    /// <param name="clientId"></param>
    /// <param name="request"></param>
    private async Task PipeServer_MessageReceived(Guid clientId, string request)
    {
        // Requests wait here so that only one is handled at a time. A later client's request
        // starts only after the earlier one has released the semaphore.
        await _semaphore.WaitAsync();
        try
        {
            Logger.Info($"[PipeServer] Request from {clientId}");

            await TrustedSICAppApiGetDataToBeSignByPipeAsync(clientId, request);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            // The hint is not awaited, so the semaphore is released right away and the next request
            // is not held up behind the error display.
            GPAHelper.ShowHintSystemtray(GPALanguageService.Instance.GetValue("ErrorOpeningNewDocument"), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
        }
        finally
        {
            // The release sits in finally, so a failed request cannot leave later requests waiting
            // forever.
            _semaphore.Release();
        }
    }

    #endregion

    #region TrustedSIC v2
    
    /// <summary>
    /// Cancels the signing session for the guard, the sign-info screen and the time-out.
    /// </summary>
    public async Task<bool> CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason cancelReason)
    {
        // The result of PerformTrustedSICCancelAsync is passed through unchanged.
        return await PerformTrustedSICCancelAsync(cancelReason);
    }

    public async Task ReturnTrustedSICToManagementAsync()
    {
        try
        {
            if (SharedDataModel?.TrustedSICShareDataModel is null)
            {
                return;
            }
            
            // The state is set before TrustedSICCommand runs, so the command sees
            // WEBVIEW_MANAGEMENT.
            SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState =
                GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT;

            // The command parameter is a one-element object array whose only element is null.
            await TrustedSICCommand.ExecuteAsync(new object[1]);

            RestoreLastActiveNavigationItem();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
    /// <summary>
    /// Check application guard
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    private async Task<GPAGUIEnum.ApplicationGuardResult> CanExecuteApplicationActionAsync(
        GPAGUIEnum.ApplicationAction action)
    {
        // Without a navigation service the action is blocked at once, without asking the guard
        // service or restoring a navigation item.
        if (_navigationService is null)
        {
            return GPAGUIEnum.ApplicationGuardResult.BLOCKED;
        }

        var result =
            await GPAApplicationActionGuardService.Instance.CanExecuteAsync(action, _navigationService);

        if (result == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
        {
            // A blocked action puts the navigation highlight back on the last active item.
            RestoreLastActiveNavigationItem();
        }

        return result;
    }
    
    private void StartTrustedSICTimeout()
    {
        GPATrustedSICSharedDataModel? trustedSICData =
            SharedDataModel?.TrustedSICShareDataModel;

        if (trustedSICData is null)
        {
            return;
        }

        // Each start creates a new session id and start time in the shared data before the
        // time-out service is started with that data and the handler below.
        trustedSICData.TrustedSICSessionId = Guid.NewGuid();
        trustedSICData.TrustedSICSessionStartedTime = DateTime.Now;

        _trustedSICTimeoutService.Start(trustedSICData,
            HandleTrustedSICTimeoutAsync);
    }

    /// <summary>
    /// Handle TrustedSIC timeout
    /// </summary>
    private async Task HandleTrustedSICTimeoutAsync()
    {
        try
        {
            var trustedSICData = SharedDataModel?.TrustedSICShareDataModel;
            if (trustedSICData is null)
            {
                return;
            }

            var canceled =
                await CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason.TIMEOUT);

            // Only a cancellation that reports true leads back to the management screen. Otherwise
            // the handler stops here.
            if (!canceled)
            {
                return;
            }

            await ReturnTrustedSICToManagementAsync();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    #endregion
}
