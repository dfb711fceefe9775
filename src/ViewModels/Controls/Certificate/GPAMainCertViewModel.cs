/*
 * Holds the state behind the main certificate screen: the shared auth, setting, plan-billing and
 * certificate data models, the current and full-screen child view models, the navigation highlight
 * flags, and the TrustedSIC signing objects. Opening or closing the pane decides whether the
 * remaining balance or the remaining days are shown, based on the signed-in account's role.
 * Navigation goes through LastActiveNaviItem, which ignores LOGOUT and SETTINGS, stores the item
 * and then sets the flags through ApplyActiveNavigationState. ApplicationGuardState is read from
 * the shared TrustedSIC state each time it is asked for, and the two TrustedSIC flags are derived
 * from it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.Enums.GPAGUIEnum;
using ValleVia.Interfaces;
using ValleVia.Models;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth;
using ValleVia.ViewModels.Controls.Setting;
using ValleVia.ViewModels.Controls.TrustedSIC;
using ValleVia.Views.Controls.Certificate;
using ValleVia.Views.Controls.PlanBilling;
using log4net;
using System.CodeDom.Compiler;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using Wpf.Ui.Controls;
using MessageBox = System.Windows.MessageBox;
using ValleVia.Enums;
using ValleVia.Helpers;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>, GPAITrustedSICGuardContext
{
    readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainCertViewModel)));
    public readonly GPANavigationService _navigationService;

    [ObservableProperty]
    public GPABaseViewModel _parentViewModel;

    [ObservableProperty]
    public GPAAuthSharedDataModel _authSharedDataModel;

    [ObservableProperty]
    private GPASettingSharedDataModel _settingSharedDataModel;

    [ObservableProperty]
    private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

    [ObservableProperty]
    private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

    [ObservableProperty]
    private GPACertSharedDataModel _sharedDataModel;

    [ObservableProperty]
    private bool _isPaneOpen;

    /// <summary>
    /// Runs after IsPaneOpen changes. Pay-as-you-sign accounts (personal, or enterprise with OWNER,
    /// USER or ADMIN) show only the balance, and only while the pane is open. Every other account,
    /// including a null account or shared model, shows the days inside the open pane and outside it
    /// when closed. For example, a subscription account with a closed pane gets IsShowRemainingDay
    /// false and IsShowRemainingDayValueWithPane true.
    /// </summary>
    partial void OnIsPaneOpenChanged(bool value)
    {
        // The two enterprise arms together accept OWNER, USER and ADMIN; any other enterprise user
        // type falls to the days branch.
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                    GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN }
                or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN, EnterpriseUserType: 
                    GPAAuthEnum.EnterpriseUserType.OWNER or GPAAuthEnum.EnterpriseUserType.USER }
                or {UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN, EnterpriseUserType: 
                GPAAuthEnum.EnterpriseUserType.ADMIN}))
        {
            IsShowRemainingBalance = value;
            IsShowRemainingDay = false;
            IsShowRemainingDayValueWithPane = false;
        }
        else
        {
            IsShowRemainingBalance = false;
            IsShowRemainingDay = value;
            IsShowRemainingDayValueWithPane = !value;
        }
    }

    /// <summary>
    /// Recounts the signatures that a pay-as-you-sign balance buys, at 3000 a signature; with
    /// isUpdateSignaturesLeft the signatures left on the screen follow the new count.
    /// </summary>
    public void CalculatorAmountAndSigPayAsSign(bool isUpdateSignaturesLeft)
    {
        // Without a shared model there is nothing to recount, so both signature counts keep their
        // old values.
        if (SharedDataModel is null)
            return;

        SharedDataModel.PayAsSignSignaturesLeft = GPAHelper.CalculateSigRound(SharedDataModel.BalanceLeft, 3000);
        // When the flag is false, SignaturesLeft stays as it was and may differ from
        // PayAsSignSignaturesLeft.
        if (isUpdateSignaturesLeft)
            SharedDataModel.SignaturesLeft = (int)SharedDataModel.PayAsSignSignaturesLeft;
    }

    [ObservableProperty]
    private GPABaseViewModel _currentScreenCert;

    [ObservableProperty]
    private GPABaseViewModel _fullScreenViewModel;

    [ObservableProperty]
    private bool _isShowingFullScreen;

    [ObservableProperty]
    private bool _isShowRemainingBalance;

    [ObservableProperty]
    private bool _isShowRemainingDay;

    [ObservableProperty]
    private bool _isShowRemainingDayValueWithPane;

    [ObservableProperty]
    private string _tooltipPlanAndSignatures;

    [ObservableProperty]
    private string _tooltipPlanOnlyBalance;

    [ObservableProperty]
    private string _tooltipNotifications;

    [ObservableProperty]
    private string _symbolIconNotifications;

    /// <summary>
    /// The navigation flags are hand-written properties over SetProperty, so
    /// ApplyActiveNavigationState can write their backing fields directly by property name and
    /// still raise change notifications.
    /// </summary>
    private bool _isActiveNaviItemCert;
    public bool IsActiveNaviItemCert
    {
        get => _isActiveNaviItemCert;
        set => SetProperty(ref _isActiveNaviItemCert, value);
    }

    private bool _isActiveNaviItemHistory;
    public bool IsActiveNaviItemHistory
    {
        get => _isActiveNaviItemHistory;
        set => SetProperty(ref _isActiveNaviItemHistory, value);
    }
    private bool _isActiveNaviItemSettings;
    public bool IsActiveNaviItemSettings
    {
        get => _isActiveNaviItemSettings;
        set => SetProperty(ref _isActiveNaviItemSettings, value);
    }
    private bool _isActiveNaviItemLogout;
    public bool IsActiveNaviItemLogout
    {
        get => _isActiveNaviItemLogout;
        set => SetProperty(ref _isActiveNaviItemLogout, value);
    }

    private bool _isActiveNaviItemGetway;
    public bool IsActiveNaviItemGetway
    {
        get => _isActiveNaviItemGetway;
        set => SetProperty(ref _isActiveNaviItemGetway, value);
    }
    private bool _isActiveNaviItemNotify;
    public bool IsActiveNaviItemNotify
    {
        get => _isActiveNaviItemNotify;
        set => SetProperty(ref _isActiveNaviItemNotify, value);
    }

    private bool _isActiveNaviItemTrustedSIC;
    public bool IsActiveNaviItemTrustedSIC
    {
        get => _isActiveNaviItemTrustedSIC;
        set => SetProperty(ref _isActiveNaviItemTrustedSIC, value);
    }

    [ObservableProperty]
    private bool _isVisibilityNaviItemGetway;

    /// <summary>
    /// A portal signing hides the TrustedSIC item while the gateway item shows; it comes back
    /// when the gateway item goes.
    /// </summary>
    partial void OnIsVisibilityNaviItemGetwayChanged(bool value)
    {
        // Only the false case acts; showing the gateway item leaves TrustedSIC visibility
        // unchanged here.
        if (!value) IsVisibilityNaviItemTrustedSIC = true;
    }

    [ObservableProperty]
    private string _getwayUrl;
    private GPAGetwayWebviewViewModel _getwayWebviewVM;

    /// <summary>
    /// Each of the three semaphores starts at one free slot with a maximum of one, so each admits a
    /// single holder at a time. Separate objects keep cancel, request and general work from
    /// blocking one another.
    /// </summary>
    private readonly SemaphoreSlim _trustedSICCancelLock = new(1, 1);
    private readonly SemaphoreSlim _trustedSICRequestLock = new(1, 1);
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly GPATrustedSICSessionTimeoutService _trustedSICTimeoutService;

    [ObservableProperty]
    private bool _isVisibilityNaviItemTrustedSIC;

    [ObservableProperty]
    private string _trustedSICUrl;
    private GPATrustedSICWebviewViewModel _trustedSICWebviewVM;
    private GPATrustedSICSignInfoViewModel? _trustedSICSignInfoVM;
    private GPATrustedSICSignWaitingViewModel? _trustedSICSignWaitingVM;
    private GPATrustedSICSignResultViewModel? _trustedSICSignResultVM;

    /// <summary>
    /// A null value means no page has been recorded yet; applying it turns every navigation flag
    /// off.
    /// </summary>
    private NavigationViewAction? _lastActiveNaviItem;
    /// <summary>
    /// The null-conditional chain makes a missing shared model or TrustedSIC model yield NONE. No
    /// change notification is raised for this value, so readers see it only when they ask.
    /// </summary>
    public ApplicationGuardState ApplicationGuardState => SharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState switch
    {
        TrustedSICCurrentState.SIGNING_INFO => ApplicationGuardState.TRUSTED_SIC_CANCELABLE,
        TrustedSICCurrentState.WEBVIEW_AUTHORIZE => ApplicationGuardState.TRUSTED_SIC_CANCELABLE,
        TrustedSICCurrentState.SIGNING_WAITING => ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE,
        _ => ApplicationGuardState.NONE,
    };
    /// <summary>
    /// Both guarded states count as active, so SIGNING_WAITING gives true here but false for
    /// CanCancelTrustedSICSigning.
    /// </summary>
    public bool HasActiveTrustedSICSigning => ApplicationGuardState != ApplicationGuardState.NONE;
    public bool CanCancelTrustedSICSigning => ApplicationGuardState == ApplicationGuardState.TRUSTED_SIC_CANCELABLE;
    public NavigationViewAction? LastActiveNaviItem
    {
        get => _lastActiveNaviItem;
        set
        {
            // LOGOUT and SETTINGS are dropped, so the remembered item always stays on a content
            // page and the current highlight is left as it was.
            if (value is NavigationViewAction.LOGOUT or NavigationViewAction.SETTINGS)
            {
                return;
            }

            SetProperty(ref _lastActiveNaviItem, value);
            // This runs even when SetProperty saw no change, which re-syncs the flags after they
            // were cleared. For example, setting HISTORY leaves only IsActiveNaviItemHistory true.
            ApplyActiveNavigationState(value);
        }
    }

    public Action CloseAction { get; set; }

    /// <summary>
    /// Repeats the property's filter, then goes through the property so that both the stored item
    /// and the flags update.
    /// </summary>
    private void SetActiveNavigationItem(NavigationViewAction navigationItem)
    {
        if (navigationItem is NavigationViewAction.LOGOUT or NavigationViewAction.SETTINGS)
        {
            return;
        }

        LastActiveNaviItem = navigationItem;
    }

    /// <summary>
    /// Re-applies the stored item without changing it, for example after ClearActiveNavigationState
    /// has turned all flags off.
    /// </summary>
    private void RestoreLastActiveNavigationItem()
    {
        ApplyActiveNavigationState(LastActiveNaviItem);
    }

    /// <summary>
    /// Sets at most one flag true: the one matching CERTIFICATE, HISTORY, GETWAY, NOTIFY or
    /// TRUSTED_SIC. For null or any other value, all flags are false. SetProperty raises
    /// notifications only for flags whose value actually flips.
    /// </summary>
    private void ApplyActiveNavigationState(NavigationViewAction? navigationItem)
    {
        SetProperty(ref _isActiveNaviItemCert, navigationItem == NavigationViewAction.CERTIFICATE, nameof(IsActiveNaviItemCert));
        SetProperty(ref _isActiveNaviItemHistory, navigationItem == NavigationViewAction.HISTORY, nameof(IsActiveNaviItemHistory));
        SetProperty(ref _isActiveNaviItemGetway, navigationItem == NavigationViewAction.GETWAY, nameof(IsActiveNaviItemGetway));
        SetProperty(ref _isActiveNaviItemNotify, navigationItem == NavigationViewAction.NOTIFY, nameof(IsActiveNaviItemNotify));
        SetProperty(ref _isActiveNaviItemTrustedSIC, navigationItem == NavigationViewAction.TRUSTED_SIC, nameof(IsActiveNaviItemTrustedSIC));
        // Logout and Settings are never left highlighted by a stored item, since neither can be
        // stored.
        SetProperty(ref _isActiveNaviItemLogout, false, nameof(IsActiveNaviItemLogout));
        SetProperty(ref _isActiveNaviItemSettings, false, nameof(IsActiveNaviItemSettings));
    }

    /// <summary>
    /// Turns all seven flags off but keeps _lastActiveNaviItem, so RestoreLastActiveNavigationItem
    /// can bring back the highlight.
    /// </summary>
    private void ClearActiveNavigationState()
    {
        SetProperty(ref _isActiveNaviItemCert, false, nameof(IsActiveNaviItemCert));
        SetProperty(ref _isActiveNaviItemHistory, false, nameof(IsActiveNaviItemHistory));
        SetProperty(ref _isActiveNaviItemGetway, false, nameof(IsActiveNaviItemGetway));
        SetProperty(ref _isActiveNaviItemNotify, false, nameof(IsActiveNaviItemNotify));
        SetProperty(ref _isActiveNaviItemTrustedSIC, false, nameof(IsActiveNaviItemTrustedSIC));
        SetProperty(ref _isActiveNaviItemLogout, false, nameof(IsActiveNaviItemLogout));
        SetProperty(ref _isActiveNaviItemSettings, false, nameof(IsActiveNaviItemSettings));
    }
}
