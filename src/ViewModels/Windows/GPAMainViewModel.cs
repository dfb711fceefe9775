/*
 * Runs the main window's shell: it holds the screen on show, mirrors the navigation service's
 * screen into CurrentViewModel, and tracks whether a dialog overlay or the loading view covers the
 * window. Screens move forward through NavigateTo and messenger messages. They move back through
 * Back, which pops GPABaseViewModel.BackStack and resets payment, policy or certificate state on
 * the screen it lands on. Switching account first loads the user's profiles from the workflow API
 * into the shared auth model's personal and enterprise lists, then shows them in a modal dialog.
 * Receive handles invitation answers, tray actions, signing requests and plan purchases, and
 * re-enables the window in its finally block.
 */
using ValleVia.API;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.PlanBilling;
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using ValleVia.ViewModels.Controls.PlanBilling.Invitation;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using ValleVia.ViewModels.Controls.Setting;
using ValleVia.ViewModels.Controls.TrustedSIC;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.Main;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.General.ChooseAccountType;
using ValleVia.Views.Dialogs;
using ValleVia.WebSocket.Payload.Request.Gov;
using ValleVia.WebSocket.Payload.Response.Gov;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Hardcodet.Wpf.TaskbarNotification;
using Windows.Security.Credentials.UI;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.VCSP.VcspUtils;
using static ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;
using static ValleVia.Constants.GPAAPIConstants.TrustedBillingsEndpoints;
using ValleVia.Views.Controls.Auth.Login;
using static ValleVia.Enums.GPAPlanBillingV2Enum;

namespace ValleVia.ViewModels.Windows
{
    public partial class GPAMainViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// Created once, on first use of the type, and shared by every caller through the static
        /// getter; nothing can replace it, since the property has no setter.
        /// </summary>
        public static GPAAppSettingViewModel SharedAppSettingViewModel { get; } = new();
        /// <summary>
        /// Resolved once in the constructor as a keyed service. When App.ServiceProvider is null
        /// the property stays null despite the null-forgiving default, so every use below reads it
        /// with ?. and skips the cached login lookup in that case.
        /// </summary>
        public GPAISelectionCacheService CacheServiceMainLoginClass { get; private set; } = null!;

        /// <summary>
        /// One log4net logger for the class, named after the type found through reflection when the
        /// instance is built.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// The screen bound to the main window. The toolkit generates CurrentViewModel from this
        /// field, and its change hook copies each new value into the static SharedCurrentViewModel.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel _currentViewModel = null!;

        /// <summary>
        /// Auth state shared with the login screen and the account dialogs. It holds the personal
        /// and enterprise lists that GetAccountProfilesAsync fills, and the current and cached
        /// accounts that Back and the plan purchase handlers move between each other.
        /// </summary>
        [ObservableProperty]
        private GPAAuthSharedDataModel _sharedControlAuthhDataModel = null!;

        /// <summary>
        /// Data for the switch-account dialog. It is built on the first SwitchAccount call and
        /// reused afterwards, and CREATE_COMPANY messages can add to its enterprise list only once
        /// it exists.
        /// </summary>
        [ObservableProperty]
        private GPADialogAuthharedDataModel _dialogAuthharedDataModel = null!;

        /// <summary>
        /// Icon name for the switch-role button, read once in the constructor from the description
        /// of the SWITCH_ROLE enum value.
        /// </summary>
        [ObservableProperty]
        private string _switchRoleSVGLogoName = null!;

        [ObservableProperty]
        private GPALoadingViewModel currentLoading = null!;

        /// <summary>
        /// Assigned by every constructor call, so with more than one instance it holds the tray of
        /// the one built last. GetSystemTrayVMInstance throws while it is still null.
        /// </summary>
        public static GPASystemtrayViewModel SharedSystemtray { get; private set; } = null!;
        public GPASystemtrayViewModel SystemtrayViewModel { get; }

        /// <summary>
        /// Static mirror of CurrentViewModel, updated by the change hook, so code without a
        /// reference to this instance can still read which screen is showing.
        /// </summary>
        public static GPABaseViewModel SharedCurrentViewModel { get; private set; } = null!;
        public Action? CloseAction { get; set; }
        public GPANavigationService NavigationService { get; } = null!;

        /// <summary>
        /// Optional. When present, its OverlayChanged event drives IsDialogOverlayVisible through
        /// the dispatcher; when null, the constructor subscribes to nothing.
        /// </summary>
        private readonly GPAIDialogStackService? _dialogStackService;

        [ObservableProperty]
        private bool _isDialogOverlayVisible;

        [ObservableProperty]
        private bool _isLoadingVisible;

        /// <summary>
        /// True while either cover is up: a dialog overlay true with loading false gives true, and
        /// both false gives false. It has no backing field, so the two change hooks below raise its
        /// notification by hand whenever either flag changes.
        /// </summary>
        public bool IsOverlayVisible => IsDialogOverlayVisible || IsLoadingVisible;

        /// <summary>
        /// The shell: the tray, the dialog overlay, the navigation service's screen mirrored
        /// here, and the login screen first, cached under "MainLoginClass".
        /// </summary>
        public GPAMainViewModel(GPAAuthSharedDataModel sharedDataModel, GPANavigationService navigationService, GPAIDialogStackService? dialogStackService)
        {
            SharedControlAuthhDataModel = sharedDataModel;
            NavigationService = navigationService;
            _dialogStackService = dialogStackService;
            SwitchRoleSVGLogoName = GPAGUIEnum.SvgIconName.SWITCH_ROLE.GetDescription();
            SystemtrayViewModel = new GPASystemtrayViewModel();
            SharedSystemtray = SystemtrayViewModel;
            CacheServiceMainLoginClass = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>(GPAConstants.Cache.KEY_VM_MAIN_LOGIN_CLASS)!;
            NavigationService.PropertyChanged += OnServicesInitialized;
            if (_dialogStackService is not null)
                _dialogStackService.OverlayChanged += OnHideOverlayRequested;
            IsActive = true;

            var loginViewModel = new GPAMainLoginViewModel(NavigationService, sharedDataModel, this);
            NavigateTo(loginViewModel);
        }

        /// <summary>
        /// Runs after the generated setter has stored a changed value, so the static mirror and the
        /// instance property never disagree once a change has gone through.
        /// </summary>
        partial void OnCurrentViewModelChanged(GPABaseViewModel value)
        {
            SharedCurrentViewModel = value;
        }

        partial void OnIsDialogOverlayVisibleChanged(bool value)
            => OnPropertyChanged(nameof(IsOverlayVisible));

        partial void OnIsLoadingVisibleChanged(bool value)
            => OnPropertyChanged(nameof(IsOverlayVisible));

        /// <summary>
        /// Setting the flag through the dispatcher makes the change and its bindings run on the UI
        /// thread, whatever thread raised the event. Invoke blocks the raising thread until the UI
        /// thread has applied it.
        /// </summary>
        private void OnHideOverlayRequested(bool show)
            => Application.Current.Dispatcher.Invoke(() => this.IsDialogOverlayVisible = show);

        private void OnHideLoadingViewRequested(bool show)
            => Application.Current.Dispatcher.Invoke(() => this.IsLoadingVisible = show);

        /// <summary>
        /// Keeps CurrentViewModel equal to the navigation service's current screen whenever the
        /// service reports that property changed; other property names are ignored. The generated
        /// setter skips equal values, so after NavigateTo has already set the same screen, this
        /// raises no second change notification.
        /// </summary>
        private void OnServicesInitialized(object? s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GPANavigationService.CurrentViewModel))
                CurrentViewModel = NavigationService.CurrentViewModel;
        }

        /// <summary>
        /// Sets the local screen first and then tells the navigation service, so the window
        /// switches even when NavigationService is null. The service's own change notification then
        /// arrives carrying the same value.
        /// </summary>
        public void NavigateTo(GPABaseViewModel newViewModel)
        {
            CurrentViewModel = newViewModel;
            NavigationService?.NavigateTo(newViewModel);
        }

        /// <summary>
        /// Set by the enterprise purchase messages. When Back returns to the certificate screen
        /// while it is true, it reopens the switch-account dialog without a close button, empties
        /// the back stack and then resets the flag.
        /// </summary>
        [ObservableProperty]
        private bool _needSwitchRoleForBackWhenBuyPlan;

        /// <summary>
        /// The generated SwitchAccountCommand does not start again while a run is in progress. The
        /// task stays unfinished until the modal dialog below closes, so the command stays blocked
        /// for as long as the dialog is open.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        public async Task SwitchAccount(object obj)
        {
            try
            {
                // Both are needed to build the dialog view models below; without them the command
                // returns at once and shows nothing.
                if (NavigationService is null || SharedControlAuthhDataModel is null)
                {
                    return;
                }

                /* CHECK ENTERPRISE INVITE */
                try
                {
                    // The pending-invitation check is best effort. It uses the login view model
                    // cached under "MainLoginClass", and any exception is logged, after which the
                    // switch goes on to load profiles. A true result pushes enterprise entries to
                    // the notifications first.
                    var mainLoginVMCache = CacheServiceMainLoginClass?.Get<GPAMainLoginViewModel>("MainLoginClass");
                    if (mainLoginVMCache is not null)
                    {
                        var isCheckPendingInviteList = await mainLoginVMCache.GetPendingInvitationList(string.Empty, true);
                        if (isCheckPendingInviteList)
                        {
                            await GPAHelper.CheckAndPushEnterpriseToNotifications();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"CHECK ENTERPRISE INVITE FAILED CAUSE\n{ex}");
                }

                // Fills the shared personal and enterprise lists. On failure no dialog opens and
                // this hint is shown, which can come on top of a hint GetAccountProfilesAsync has
                // already shown for the same failure.
                var isGetProfiles = await GetAccountProfilesAsync();
                if (!isGetProfiles)
                {
                    Logger.Error($"CAN'T LIST OF PROFILES");

                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"] ?? "", BalloonIcon.Error);
                    return;
                }

                // The dialog shell opens in swap-role mode and hosts the choose-account view model
                // pushed into it below. The general dialog is built with the app's dialog stack
                // service and owned by the main window, so it stays in front of it.
                var mainDialogVM = new GPAMainDigalogViewModel(NavigationService, GPAGUIEnum.DialogAction.SWAP_ROLE);
                var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = Application.Current.MainWindow
                };

                // A bool argument sets whether the title bar shows the close button; any other
                // argument, null included, shows it. Back passes false when a purchase asked for a
                // role switch, so the dialog then has no close button.
                if (obj is bool isShowClose)
                {
                    generalDialog.TitleBar.ShowClose = isShowClose;
                }
                else
                {
                    generalDialog.TitleBar.ShowClose = true;
                }

                // Shared
                DialogAuthharedDataModel ??= new GPADialogAuthharedDataModel()
                {
                    PersonalAccounts = SharedControlAuthhDataModel.PersonalAccounts,
                    EnterpriseAccounts = SharedControlAuthhDataModel.EnterpriseAccounts,
                    SelectedAccount = SharedControlAuthhDataModel.CurrentAccount
                };


                // The dialog data model above is created only when it is still null. On later
                // opens, its lists and SelectedAccount are not reassigned here, so SelectedAccount
                // keeps the account that was current on the first open. The choose-account view
                // model gets both models and closes the dialog through CloseAction.
                var switchAccountVM = new GPAChooseAccountTypeViewModel(NavigationService, DialogAuthharedDataModel, SharedControlAuthhDataModel)
                {
                    CloseAction = () => generalDialog.Close()
                };
                // The view model goes into the shell before ShowDialog, because ShowDialog does
                // not return until the dialog has closed.
                mainDialogVM.NavigateToDialog(switchAccountVM);

                // Blocks in a nested message loop until CloseAction or the title bar closes the
                // dialog; only then does the command's task complete.
                generalDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors from building or showing the dialog are only logged; the profile load
                // shows its own hints.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Pops one back-stack entry. If that screen is already showing, the screen is refreshed in
        /// place; otherwise the shell switches to it and clears payment, policy or account state
        /// that belongs to the screen being left. The title is set by screen type in both cases.
        /// </summary>
        [RelayCommand]
        public void Back()
        {
            // With an empty stack nothing changes except the back button check at the end. Each
            // entry carries the screen to return to and the navigation service that should show
            // it.
            if (GPABaseViewModel.BackStack.TryPop(out var backArgs))
            {
                // The target is already on screen, so no navigation happens. For the certificate
                // screen this leaves full-screen mode and reloads the gateway or the details view.
                if (CurrentViewModel == backArgs.ViewModelToBack)
                {
                    if (CurrentViewModel is GPAMainCertViewModel certVM)
                    {
                        // The message goes out with this instance as payload before the
                        // certificate view model's full-screen content is cleared.
                        WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.BACK_TO_MAIN_CERT, this));
                        certVM.FullScreenViewModel = null;
                        certVM.IsShowingFullScreen = false;
                        // With the gateway item visible, that item becomes the only active
                        // navigation entry and the gateway command runs again with the stored URL
                        // and false as its second element. Otherwise the details command reloads
                        // the certificate details.
                        if (certVM.IsVisibilityNaviItemGetway)
                        {
                            certVM.IsActiveNaviItemGetway = true;
                            certVM.IsActiveNaviItemCert = false;
                            certVM.IsActiveNaviItemNotify = false;
                            certVM.IsActiveNaviItemHistory = false;
                            certVM.IsActiveNaviItemLogout = false;
                            certVM.IsActiveNaviItemSettings = false;
                            certVM.IsActiveNaviItemTrustedSIC = false;
                            certVM.GuardedGetwayCommand.Execute(new object[] { certVM.GetwayUrl, false });
                        }
                        else
                        {
                            certVM.DetailsCertificateCommand.Execute(null);
                        }
                        // A left margin of 10 and the title text restore the certificate screen's
                        // header.
                        certVM.AppModelBase.TitleTextMargin = new Thickness(10, 0, 0, 0);
                        AppModelBase.WindowTitle = "Certificates";
                    }

                    if (CurrentViewModel is GPAMainSettingViewModel)
                    {
                        AppModelBase.WindowTitle = "Settings";
                    }

                    // Both the plan billing view model and the V2 plan pricing one share this
                    // title.
                    if (CurrentViewModel is GPAMainPlanBillingViewModel || CurrentViewModel is GPAPlanPricingMainV2ViewModel)
                    {
                        AppModelBase.WindowTitle = "Plans And Billing";
                    }

                    // When the cached account is marked as having no plan, coming back to the
                    // login screen runs the login command at once with no argument.
                    if (CurrentViewModel is GPAMainLoginViewModel loginVM
                        && loginVM.SharedDataModel?.CacheAccount?.PlanNotAvailable == true)
                    {
                        loginVM.LoginCommand.Execute(null);
                    }
                }
                else
                {
                    // The target is assigned before the type checks below, so each check tests the
                    // screen being returned to. The navigation service is told last.
                    CurrentViewModel = backArgs.ViewModelToBack;

                    if (CurrentViewModel is GPAMainCertViewModel)
                    {
                        AppModelBase.WindowTitle = "Certificates";
                    }

                    if (CurrentViewModel is GPAMainSettingViewModel)
                    {
                        AppModelBase.WindowTitle = "Settings";
                    }

                    if (CurrentViewModel is GPAMainPlanBillingViewModel || CurrentViewModel is GPAPlanPricingMainV2ViewModel)
                    {
                        AppModelBase.WindowTitle = "Plans And Billing";
                    }

                    // A package info screen that still hosts a payment child has that payment
                    // cancelled through the child's cancel command. The enterprise package and
                    // both invitation package screens below get the same treatment.
                    if (CurrentViewModel is GPAPlanBillingPersonalPackageInfoViewModel personalPackageVM
                        && personalPackageVM.ChildViewModel is GPAPlanBillingPersonalPaymentViewModel personalPaymentVM)
                    {
                        personalPaymentVM.CancelCommand.Execute(null);
                    }

                    if (CurrentViewModel is GPAPlanBillingEnterprisePackageInfoViewModel enterprisePackageVM
                        && enterprisePackageVM.ChildViewModel is GPAPlanBillingEnterprisePaymentViewModel enterprisePaymentVM)
                    {
                        enterprisePaymentVM.CancelCommand.Execute(null);
                    }

                    if (CurrentViewModel is GPAPlanBillingPersonalInvitationPackageInfoViewModel personalInvitationPackageVM
                        && personalInvitationPackageVM.ChildViewModel is GPAPlanBillingPersonalInvitationPaymentViewModel personalInvitationPaymentVM)
                    {
                        personalInvitationPaymentVM.CancelCommand.Execute(null);
                    }

                    if (CurrentViewModel is GPAPlanBillingEnterpriseInvitationPackageInfoViewModel enterpriseInvitationPackageVM
                        && enterpriseInvitationPackageVM.ChildViewModel is GPAPlanBillingEnterpriseInvitationPaymentViewModel enterpriseInvitationPaymentVM)
                    {
                        enterpriseInvitationPaymentVM.CancelCommand.Execute(null);
                    }

                    // The swap-role button comes back on the certificate screen; the V2 plan
                    // pricing screen gets the same further down.
                    if (CurrentViewModel is GPAMainCertViewModel)
                    {
                        CurrentViewModel.AppModelBase.IsSwapRoleButtonVisible = true;
                    }

                    // Going back to login leaves the account views. Both account lists are
                    // emptied, the current account is moved into CacheAccount and then cleared,
                    // and the Windows Hello login flag is turned off. GetAccountProfilesAsync
                    // falls back to CacheAccount's name and number when CurrentAccount has none,
                    // which covers this state.
                    if (CurrentViewModel is GPAMainLoginViewModel mainLoginVM)
                    {
                        SharedControlAuthhDataModel?.PersonalAccounts.Clear();
                        SharedControlAuthhDataModel?.EnterpriseAccounts.Clear();
                        if (SharedControlAuthhDataModel is not null)
                        {
                            SharedControlAuthhDataModel.CacheAccount = SharedControlAuthhDataModel.CurrentAccount;
                            SharedControlAuthhDataModel.CurrentAccount = null;
                            SharedControlAuthhDataModel.IsLoginWithWindowHello = false;
                        }

                        // A cached account without a plan triggers the login at once and empties
                        // the back stack, so the last line of this method hides the back button.
                        if (mainLoginVM.SharedDataModel?.CacheAccount?.PlanNotAvailable == true)
                        {
                            mainLoginVM.LoginCommand.Execute(null);
                            GPABaseViewModel.BackStack.Clear();
                        }
                    }

                    // Coming back to a plan selection screen unticks the policy box and cancels
                    // any payment it holds, so the next purchase starts without the earlier
                    // choices.
                    if (CurrentViewModel is GPAPlanPricingPersonalSelectedV2ViewModel personalSelectedVM)
                    {
                        personalSelectedVM.CheckedPolicy = false;
                        personalSelectedVM.PlanPricingPaymentVM?.CancelCommand.Execute(null);
                    }

                    if (CurrentViewModel is GPAPlanPricingEnterpriseSelectedV2ViewModel enterpriseSelectedVM)
                    {
                        enterpriseSelectedVM.CheckedPolicy = false;
                        enterpriseSelectedVM.PlanPricingPaymentVM?.CancelCommand.Execute(null);
                    }

                    if (CurrentViewModel is GPAPlanPricingMainV2ViewModel)
                    {
                        AppModelBase.IsSwapRoleButtonVisible = true;
                    }

                    // A plan pricing screen held in full-screen mode is disposed before the
                    // details view reloads. If a purchase asked for a role switch on return, the
                    // switch-account dialog opens with no close button and the back stack is
                    // cleared; the flag is reset either way.
                    if (CurrentViewModel is GPAMainCertViewModel mainCertVM)
                    {
                        if (mainCertVM.FullScreenViewModel is GPAPlanPricingMainV2ViewModel planPricingMainVM)
                        {
                            planPricingMainVM.Dispose();
                        }
                        mainCertVM.DetailsCertificateCommand.Execute(null);
                        if (NeedSwitchRoleForBackWhenBuyPlan)
                        {
                            SwitchAccountCommand.Execute(false);
                            GPABaseViewModel.BackStack.Clear();
                        }
                        NeedSwitchRoleForBackWhenBuyPlan = false;
                    }

                    // The entry's own navigation service shows the target. It can be a different
                    // service from this instance's NavigationService, and the call is skipped when
                    // it is null.
                    backArgs.NavigationService?.NavigateTo(backArgs.ViewModelToBack);
                }
            }

            // Runs after every call, the empty-stack case included: one entry left gives 1 > 0 and
            // keeps the button, while none hides it.
            AppModelBase.IsBackButtonVisible = GPABaseViewModel.BackStack.Count > 0;
        }

        /// <summary>
        /// Loads the signed-in user's profiles and appends one GPAAccountInfoModel per profile to
        /// the shared personal or enterprise list, then drops repeated account ids and moves
        /// logged-in accounts first. It returns false on an API failure, an empty list or any
        /// exception, with a tray hint in most cases. The loading view opened first is closed by
        /// the finally block on every path.
        /// </summary>
        public async Task<bool> GetAccountProfilesAsync()
        {
            await GPAHelper.ShowLoadingAsync();

            try
            {
                var resp = await GPAAPIManagement.Workflow.Instance.GetAccountProfilesAsync();
                if (!resp.IsSuccess)
                {
                    // No hint is shown when the response reports an expired refresh token; any
                    // other failure shows the generic system error.
                    if (!resp.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(
                            GPALanguagesHelper.Instance.Text["MsgSystemError"],
                            Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    }
                    return false;
                }

                // Validate null
                if (resp.AccountEnterprisesData is null || resp.AccountEnterprisesData.Count == 0)
                {
                    // An empty list is treated the same as a missing one, so a user with no
                    // profiles gets false and SwitchAccount opens no dialog.
                    Logger.Error($"LIST PROFILES IS NULL OR EMPTY");

                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"],
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    return false;
                }

                // Filter
                foreach (var obj in resp.AccountEnterprisesData)
                {
                    // The lists are not cleared first: models are appended to whatever the lists
                    // already hold, and repeats are removed by account id after the loop. Name and
                    // number come from CurrentAccount, or from CacheAccount when the current value
                    // is null or empty. The industry maps FINANCE and INSURANCE to TC_BH,
                    // HEALTHCARE and EDUCATION to YT_GD, and any other value to TC_BH.
                    GPAAccountInfoModel model = new()
                    {
                        AccountId = obj.ProfileId,
                        IsSharedWithVNeID = SharedControlAuthhDataModel?.CurrentAccount?.IsSharedWithVNeID,
                        PersonalName = string.IsNullOrEmpty(SharedControlAuthhDataModel?.CurrentAccount?.PersonalName)
                            ? SharedControlAuthhDataModel?.CacheAccount?.PersonalName
                            : SharedControlAuthhDataModel?.CurrentAccount?.PersonalName,
                        PersonalNumber = string.IsNullOrEmpty(SharedControlAuthhDataModel?.CurrentAccount?.PersonalNumber)
                            ? SharedControlAuthhDataModel?.CacheAccount?.PersonalNumber
                            : SharedControlAuthhDataModel?.CurrentAccount?.PersonalNumber,
                        IsLogged = obj.IsActive,
                        TaxCode = obj.TaxCode,
                        CompanyName = obj.EnterpriseName,
                        ContactAddress = obj.ContactAddress,
                        ContactEmail = obj.ContactEmail,
                        InvoiceAddress = obj.InvoiceAddress,
                        InvoiceEmail = obj.InvoiceEmail,
                        
                        EnterpriseIndustry = obj.IndustryTypeConvertedEnum switch
                        {
                            IndustryType.FINANCE or IndustryType.INSURANCE => GPAAuthEnum.EnterpriseIndustry.TC_BH,
                            IndustryType.HEALTHCARE or IndustryType.EDUCATION => GPAAuthEnum.EnterpriseIndustry.YT_GD,
                            _ => GPAAuthEnum.EnterpriseIndustry.TC_BH
                        }
                    };

                    // Parse User Role
                    var userRole = GPAHelper.ToEnum<ProfileRoleType>(obj.Role.ToUpper(), ProfileRoleType.UNKNOWN);

                    // Not found service plan
                    if (obj.ServicePlan.Id <= 0)
                    {
                        // A plan id of zero or less means no plan, so the profile gets only a
                        // role. The role string was upper-cased before parsing, so a null Role
                        // throws into the catch below and the whole load returns false. Text that
                        // does not match falls back to UNKNOWN, the default passed to ToEnum.
                        switch (userRole)
                        {
                            case ProfileRoleType.OWNER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.OWNER;
                                Logger.Warn($"{model.CompanyName} NOT FOUND SERVICE PLAN");
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            case ProfileRoleType.USER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                Logger.Warn($"{model.CompanyName} NOT FOUND SERVICE PLAN");
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            // An UNKNOWN role aborts the whole load. The catch below shows the
                            // failure hint, and models already added for earlier profiles stay in
                            // the lists.
                            case ProfileRoleType.UNKNOWN:
                                throw new ArgumentException("INVALID USER ROLE");
                            default:
                                // Any other parsed role is personal when the profile lacks an
                                // enterprise id or name, for example EnterpriseId 0 or an empty
                                // name. Otherwise the profile becomes an enterprise USER.
                                if (obj.EnterpriseId == 0
                                    || string.IsNullOrEmpty(obj.EnterpriseName))
                                {
                                    model.UserRole = GPAAuthEnum.UserRole.PERSONAL;
                                    Logger.Warn($"{model.PersonalName} NOT FOUND SERVICE PLAN");
                                    SharedControlAuthhDataModel?.PersonalAccounts.Add(model);
                                }
                                else
                                {
                                    model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                    model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                    Logger.Warn($"{model.CompanyName} NOT FOUND SERVICE PLAN");
                                    SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // SERVICE PLAN INFO
                        model.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus
                            = obj.ServicePlan.StatusConverted;
                        // The price is formatted with comma separators into PlanBillingCycle; a
                        // null price becomes the default value of its type before formatting.
                        model.PlanBillingSharedDataV2Model.PlanInfo.PlanBillingCycle
                            = GPAHelper.FormatCommaNumbers(obj.ServicePlan.Billing.Price ?? default);
                        var billingCycle = obj.ServicePlan.Billing.BillingCycle;
                        // An empty cycle leaves Mode at the model's initial value. MONTHLY and
                        // YEARLY map across, and any other text becomes UNKNOWN.
                        if (!string.IsNullOrEmpty(billingCycle))
                        {
                            var billingCycleType = GPAHelper.ToEnum<PlanBillingCycleType>(billingCycle, PlanBillingCycleType.UNKNOWN);
                            switch (billingCycleType)
                            {
                                case PlanBillingCycleType.MONTHLY:
                                    model.PlanBillingSharedDataV2Model.PlanInfo.Mode = BillingMode.MONTHLY;
                                    break;
                                case PlanBillingCycleType.YEARLY:
                                    model.PlanBillingSharedDataV2Model.PlanInfo.Mode = BillingMode.YEARLY;
                                    break;
                                default:
                                    model.PlanBillingSharedDataV2Model.PlanInfo.Mode = BillingMode.UNKNOWN;
                                    break;
                            }
                        }
                        // Each date is parsed as an ISO date-time and reformatted for display with
                        // dashes. When parsing gives no value, that field is left as it was, so a
                        // bad date does not fail the load. The same holds for the expiration and
                        // next payment dates below.
                        var startDateTime = GPADateTimeHelper.Parse(obj.ServicePlan.StartDate,
                            GPAHelperEnum.DateTimePattern.IsoDateTime,
                            GPAHelperEnum.DateTimeDelimiter.Dash);
                        if (startDateTime.HasValue)
                        {
                            model.PlanBillingSharedDataV2Model.PlanInfo.StartDate
                                = GPADateTimeHelper.Format(startDateTime.Value,
                                    GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                    GPAHelperEnum.DateTimeDelimiter.Dash);
                        }
                        var expirationDateTime = GPADateTimeHelper.Parse(obj.ServicePlan.EndDate,
                            GPAHelperEnum.DateTimePattern.IsoDateTime,
                            GPAHelperEnum.DateTimeDelimiter.Dash);
                        if (expirationDateTime.HasValue)
                        {
                            model.PlanBillingSharedDataV2Model.PlanInfo.ExpirationDate
                                = GPADateTimeHelper.Format(expirationDateTime.Value,
                                    GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                    GPAHelperEnum.DateTimeDelimiter.Dash);
                        }
                        // The next payment date comes from the billing block rather than from the
                        // plan's own dates.
                        var paymentNextDateTime = GPADateTimeHelper.Parse(obj.ServicePlan.Billing.NextBillingDate,
                            GPAHelperEnum.DateTimePattern.IsoDateTime,
                            GPAHelperEnum.DateTimeDelimiter.Dash);
                        if (paymentNextDateTime.HasValue)
                        {
                            model.PlanBillingSharedDataV2Model.PlanInfo.NextPaymentDate
                                = GPADateTimeHelper.Format(paymentNextDateTime.Value,
                                    GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                    GPAHelperEnum.DateTimeDelimiter.Dash);
                        }


                        // SERVICE PLAN ROLE
                        var displayRolePackage = obj.ServicePlan.PaymentType;
                        // The package is read from PaymentType. When that is null or empty, none
                        // of the branches below runs, so this profile is added to neither list.
                        if (!string.IsNullOrEmpty(displayRolePackage))
                        {
                            // Package text that does not match parses to UNKNOWN, which becomes
                            // UNKNOWN_ROLE for enterprise profiles. A matched value with no case
                            // of its own falls to the pay-as-you-sign level.
                            var displayRolePackageType = GPAHelper.ToEnum<PlanPackageDisplay>(displayRolePackage, PlanPackageDisplay.UNKNOWN);
                            switch (userRole)
                            {
                                // OWNER and USER share one level table and differ only in
                                // EnterpriseUserType: a USER profile with STANDARD, for example,
                                // becomes ENTERPRISE_MEDIUM.
                                case ProfileRoleType.OWNER:
                                    model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                    model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.OWNER;
                                    switch (displayRolePackageType)
                                    {
                                        case PlanPackageDisplay.BASIC:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                            break;
                                        case PlanPackageDisplay.STANDARD:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                            break;
                                        case PlanPackageDisplay.PROFESSIONAL:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                            break;
                                        case PlanPackageDisplay.ENTERPRISE:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                            break;
                                        case PlanPackageDisplay.UNKNOWN:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                            break;
                                        default:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                    break;
                                case ProfileRoleType.USER:
                                    model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                    model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                    switch (displayRolePackageType)
                                    {
                                        case PlanPackageDisplay.BASIC:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                            break;
                                        case PlanPackageDisplay.STANDARD:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                            break;
                                        case PlanPackageDisplay.PROFESSIONAL:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                            break;
                                        case PlanPackageDisplay.ENTERPRISE:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                            break;
                                        case PlanPackageDisplay.UNKNOWN:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                            break;
                                        default:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                    break;
                                default:
                                    // Other roles are split by enterprise data as in the no-plan
                                    // case, but here a profile with enterprise data is marked
                                    // ADMIN.
                                    if (obj.EnterpriseId == 0
                                    || string.IsNullOrEmpty(obj.EnterpriseName))
                                    {
                                        model.UserRole = GPAAuthEnum.UserRole.PERSONAL;
                                        // Personal profiles have two named levels: BASIC and
                                        // PROFESSIONAL map directly, and every other package,
                                        // STANDARD and UNKNOWN included, becomes
                                        // PERSONAL_PAY_AS_YOU_SIGN.
                                        switch (displayRolePackageType)
                                        {
                                            case PlanPackageDisplay.BASIC:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC;
                                                break;
                                            case PlanPackageDisplay.PROFESSIONAL:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL;
                                                break;
                                            default:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                                                break;
                                        }
                                        SharedControlAuthhDataModel?.PersonalAccounts.Add(model);
                                    }
                                    else
                                    {
                                        model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                        model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.ADMIN;
                                        switch (displayRolePackageType)
                                        {
                                            case PlanPackageDisplay.BASIC:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                                break;
                                            case PlanPackageDisplay.STANDARD:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                                break;
                                            case PlanPackageDisplay.PROFESSIONAL:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                                break;
                                            case PlanPackageDisplay.ENTERPRISE:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                                break;
                                            case PlanPackageDisplay.UNKNOWN:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                                break;
                                            default:
                                                model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                                break;
                                        }
                                        SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                    }
                                    break;
                            }
                        }
                    }
                }

                // FILTER DUPLICATE
                var personalAccounts = SharedControlAuthhDataModel?.PersonalAccounts;
                // RemoveDuplicatesBy keys on AccountId, with a null id mapped to -1, so every
                // model without an id shares one key. The list is then rebuilt ordered by IsLogged
                // descending. LINQ ordering is stable, so [A off, B on, C off] becomes [B, A, C].
                // Clearing and re-adding keeps the same collection object in place.
                if (personalAccounts is not null)
                {
                    personalAccounts.RemoveDuplicatesBy(a => a.AccountId ?? -1);
                    var displayedPersonalAccounts = personalAccounts.OrderByDescending(a => a.IsLogged).ToList();
                    personalAccounts.Clear();
                    foreach (var item in displayedPersonalAccounts)
                    {
                        personalAccounts.Add(item);
                    }
                }

                // The same deduplication and logged-in-first ordering is applied to the enterprise
                // accounts.
                var enterpriseAccounts = SharedControlAuthhDataModel?.EnterpriseAccounts;
                if (enterpriseAccounts is not null)
                {
                    enterpriseAccounts.RemoveDuplicatesBy(a => a.AccountId ?? -1);
                    var displayedEnterpriseAccounts = enterpriseAccounts.OrderByDescending(a => a.IsLogged).ToList();
                    enterpriseAccounts.Clear();
                    foreach (var item in displayedEnterpriseAccounts)
                    {
                        enterpriseAccounts.Add(item);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, the UNKNOWN role one included, ends with the load-failure hint
                // and false; the lists keep whatever was added before the throw.
                Logger.Error(ex);

                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }
            finally
            {
                // Runs on every exit, so each ShowLoadingAsync at the start is matched by a close.
                await GPAHelper.CloseLoadingAsync();
            }
        }
        /// <summary>
        /// Builds the same two account lists, but decides each profile's plan, status and start
        /// date through the TrustedBillings API. It looks up the customer by tax code or personal
        /// number, then fetches that customer's current plan. Profiles are handled one at a time,
        /// with two requests each when a customer id is found, so three such profiles make six
        /// sequential requests. A failed current-plan call stops the whole load with false.
        /// </summary>
        public async Task<bool> GetAccountProfilesAsyncBak()
        {
            await GPAHelper.ShowLoadingAsync();

            try
            {
                var resp = await GPAAPIManagement.Workflow.Instance.GetAccountProfilesAsync();
                if (!resp.IsSuccess)
                {
                    if (!resp.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(
                            GPALanguagesHelper.Instance.Text["MsgSystemError"],
                            Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    }
                    return false;
                }

                // Validate null
                if (resp.AccountEnterprisesData is null || resp.AccountEnterprisesData.Count == 0)
                {
                    Logger.Error($"LIST PROFILES IS NULL OR EMPTY");

                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"],
                        Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                    return false;
                }

                // Filter
                foreach (var obj in resp.AccountEnterprisesData)
                {
                    // Name and number come only from CurrentAccount here, so they are null when no
                    // account is current.
                    GPAAccountInfoModel model = new()
                    {
                        AccountId = obj.ProfileId,
                        IsSharedWithVNeID = SharedControlAuthhDataModel?.CurrentAccount?.IsSharedWithVNeID,
                        PersonalName = SharedControlAuthhDataModel?.CurrentAccount?.PersonalName,
                        PersonalNumber = SharedControlAuthhDataModel?.CurrentAccount?.PersonalNumber,
                        IsLogged = obj.IsActive,
                        TaxCode = obj.TaxCode,
                        CompanyName = obj.EnterpriseName,
                        ContactAddress = obj.ContactAddress,
                        ContactEmail = obj.ContactEmail,
                        InvoiceAddress = obj.InvoiceAddress,
                        InvoiceEmail = obj.InvoiceEmail
                    };

                    // Parse User Role
                    var userRole = GPAHelper.ToEnum<ProfileRoleType>(obj.Role.ToUpper(), ProfileRoleType.UNKNOWN);

                    // A fresh response object holds the result while the checks below run; its
                    // GetPlanResultEnum records their outcome until a real current-plan response
                    // replaces it.
                    var trustedBillingsPcm = new GPATrustedBillingCurrentPlanDataResp();

                    var taxCode = string.Empty;
                    var idNumber = string.Empty;

                    // Enterprise-role models are looked up by tax code and all others by personal
                    // number. A missing value marks ISSUE_FOUND, but the customer request below is
                    // still sent, with empty strings.
                    if (model.IsEnterpriseRole)
                    {
                        taxCode = model.TaxCode ?? string.Empty;

                        // Validate ENTERPRISE TAX
                        if (string.IsNullOrEmpty(taxCode))
                        {
                            trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.ISSUE_FOUND;
                        }
                    }
                    else
                    {
                        idNumber = model.PersonalNumber ?? string.Empty;

                        // Validate PERSONAL ID NUMBER
                        if (string.IsNullOrEmpty(idNumber))
                        {
                            trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.ISSUE_FOUND;
                        }
                    }

                    // The customer lookup runs for every profile. A null or failed reply sets
                    // ISSUE_FOUND, which the data check after it can overwrite with
                    // PLAN_NOT_FOUND.
                    var trustedBillingsCurstomerInfo = await GPAAPIManagement.TrustedBillings.Instance.GetCustomerAysnc(taxCode, idNumber);

                    if (trustedBillingsCurstomerInfo is null || !trustedBillingsCurstomerInfo.IsSuccess)
                    {
                        trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.ISSUE_FOUND;
                    }

                    var trustedBillingsCustomerId = string.Empty;
                    var trustedBillingCustomerData = trustedBillingsCurstomerInfo?.Data;
                    // The presence check reads CustomerId while the value passed on is the Id
                    // field. Either one missing ends as PLAN_NOT_FOUND, and no plan request is
                    // made.
                    if (trustedBillingCustomerData is null
                        || string.IsNullOrEmpty(trustedBillingCustomerData.CustomerId))
                    {
                        trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                    }
                    else
                    {
                        trustedBillingsCustomerId = trustedBillingCustomerData?.Id ?? string.Empty;

                        if (string.IsNullOrEmpty(trustedBillingsCustomerId))
                        {
                            trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                        }
                    }

                    if (!string.IsNullOrEmpty(trustedBillingsCustomerId))
                    {
                        // The placeholder is replaced by the real response. A null reply, a
                        // failure or missing Data returns false for the whole load; models already
                        // added stay in the lists, and the finally block closes the loading view.
                        trustedBillingsPcm = await GPAAPIManagement.TrustedBillings.Instance.GetCurrentPlanAysnc(trustedBillingsCustomerId);
                        if (trustedBillingsPcm is null)
                        {
                            Logger.Error($"CAN'T GET TB CURRENT PLAN CAUSE RESP IS NULL");
                            return false;
                        }
                        if (!trustedBillingsPcm.IsSuccess || trustedBillingsPcm.Data is null)
                        {
                            Logger.Error($"CAN'T GET TB CURRENT PLAN");
                            return false;
                        }

                        // Only the first plan entry is read, so an empty Data list makes this
                        // index throw into the catch. A plan without quotas counts as not found,
                        // and any quota makes it found.
                        var quotas = trustedBillingsPcm.Data[0].BillQuotas ?? [];
                        if (quotas is null || quotas.Count == 0)
                        {
                            Logger.Warn($"NOT FOUND BILL QUOTAS");
                            trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_NOT_FOUND;
                        }
                        else
                        {
                            trustedBillingsPcm.GetPlanResultEnum = GPAAPIEnum.GetPlanResult.PLAN_FOUND;
                        }
                    }

                    // Any result other than PLAN_FOUND gives the profile a role only and moves on
                    // to the next profile. Here every role other than OWNER, USER and UNKNOWN
                    // becomes personal, whatever the enterprise data.
                    if (trustedBillingsPcm.GetPlanResultEnum != GPAAPIEnum.GetPlanResult.PLAN_FOUND)
                    {
                        // Parse User Role
                        switch (userRole)
                        {
                            case ProfileRoleType.OWNER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.OWNER;
                                Logger.Warn($"{model.CompanyName} NOT FOUND SERVICE PLAN");
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            case ProfileRoleType.USER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                Logger.Warn($"{model.CompanyName} NOT FOUND SERVICE PLAN");
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            case ProfileRoleType.UNKNOWN:
                                // As in GetAccountProfilesAsync, an UNKNOWN role aborts the whole
                                // load through the catch.
                                throw new ArgumentException("INVALID USER ROLE");
                            default:
                                model.UserRole = GPAAuthEnum.UserRole.PERSONAL;
                                Logger.Warn($"{model.PersonalName} NOT FOUND SERVICE PLAN");
                                SharedControlAuthhDataModel?.PersonalAccounts.Add(model);
                                break;
                        }
                        continue;
                    }

                    // SERVICE PLAN STATUS
                    var planStatus = GPAHelper.ToEnum<GPAAPIConstants.TrustedBillingsEndpoints.PlanStatus>(trustedBillingsPcm?.Data?[0].Status,
                        GPAAPIConstants.TrustedBillingsEndpoints.PlanStatus.UNKNOWN);
                    // Status text from the first plan entry maps ACTIVE to ACTIVE and INACTIVE to
                    // DEACTIVE; anything else, a missing status included, becomes UNKNOWN.
                    switch (planStatus)
                    {
                        case GPAAPIConstants.TrustedBillingsEndpoints.PlanStatus.ACTIVE:
                            model.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = GPAPlanBillingV2Enum.PlanStatus.ACTIVE;
                            break;
                        case GPAAPIConstants.TrustedBillingsEndpoints.PlanStatus.INACTIVE:
                            model.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = GPAPlanBillingV2Enum.PlanStatus.DEACTIVE;
                            break;
                        default:
                            model.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = GPAPlanBillingV2Enum.PlanStatus.UNKNOWN;
                            break;
                    }

                    // The start date is taken from the first quota, which the quota check above
                    // has shown to exist for a found plan; it is left unset when parsing fails.
                    var startDateTime = GPADateTimeHelper.Parse(trustedBillingsPcm?.Data?[0].BillQuotas?[0].StartDate,
                        GPAHelperEnum.DateTimePattern.IsoDateTime,
                        GPAHelperEnum.DateTimeDelimiter.Dash);
                    if (startDateTime.HasValue)
                    {
                        model.PlanBillingSharedDataV2Model.PlanInfo.StartDate
                            = GPADateTimeHelper.Format(startDateTime.Value,
                                GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                GPAHelperEnum.DateTimeDelimiter.Dash);
                    }

                    // SERVICE PLAN ROLE
                    var displayRolePackage = obj.ServicePlan.DisplayName;
                    // The package comes from the profile's ServicePlan.DisplayName here. The level
                    // tables match those in GetAccountProfilesAsync, and an empty name again
                    // leaves the profile in neither list.
                    if (!string.IsNullOrEmpty(displayRolePackage))
                    {
                        var displayRolePackageType = GPAHelper.ToEnum<PlanPackageDisplay>(displayRolePackage, PlanPackageDisplay.UNKNOWN);
                        switch (userRole)
                        {
                            case ProfileRoleType.OWNER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.OWNER;
                                switch (displayRolePackageType)
                                {
                                    case PlanPackageDisplay.BASIC:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                        break;
                                    case PlanPackageDisplay.STANDARD:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                        break;
                                    case PlanPackageDisplay.PROFESSIONAL:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                        break;
                                    case PlanPackageDisplay.ENTERPRISE:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                        break;
                                    case PlanPackageDisplay.UNKNOWN:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                        break;
                                    default:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                        break;
                                }
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            case ProfileRoleType.USER:
                                model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                switch (displayRolePackageType)
                                {
                                    case PlanPackageDisplay.BASIC:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                        break;
                                    case PlanPackageDisplay.STANDARD:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                        break;
                                    case PlanPackageDisplay.PROFESSIONAL:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                        break;
                                    case PlanPackageDisplay.ENTERPRISE:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                        break;
                                    case PlanPackageDisplay.UNKNOWN:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                        break;
                                    default:
                                        model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                        break;
                                }
                                SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                break;
                            default:
                                // Other roles with enterprise data become enterprise USER in this
                                // method.
                                if (obj.EnterpriseId == 0
                                || string.IsNullOrEmpty(obj.EnterpriseName))
                                {
                                    model.UserRole = GPAAuthEnum.UserRole.PERSONAL;
                                    switch (displayRolePackageType)
                                    {
                                        case PlanPackageDisplay.BASIC:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC;
                                            break;
                                        case PlanPackageDisplay.PROFESSIONAL:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL;
                                            break;
                                        default:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedControlAuthhDataModel?.PersonalAccounts.Add(model);
                                }
                                else
                                {
                                    model.UserRole = GPAAuthEnum.UserRole.ENTERPRISE;
                                    model.EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER;
                                    switch (displayRolePackageType)
                                    {
                                        case PlanPackageDisplay.BASIC:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                            break;
                                        case PlanPackageDisplay.STANDARD:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                            break;
                                        case PlanPackageDisplay.PROFESSIONAL:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                            break;
                                        case PlanPackageDisplay.ENTERPRISE:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                            break;
                                        case PlanPackageDisplay.UNKNOWN:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
                                            break;
                                        default:
                                            model.UserRoleLevel = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedControlAuthhDataModel?.EnterpriseAccounts.Add(model);
                                }
                                break;
                        }
                    }
                }

                // FILTER DUPLICATE
                var personalAccounts = SharedControlAuthhDataModel?.PersonalAccounts;
                if (personalAccounts is not null)
                {
                    // Same deduplication by account id and logged-in-first stable ordering as in
                    // GetAccountProfilesAsync.
                    personalAccounts.RemoveDuplicatesBy(a => a.AccountId ?? -1);
                    var displayedPersonalAccounts = personalAccounts.OrderByDescending(a => a.IsLogged).ToList();
                    personalAccounts.Clear();
                    foreach (var item in displayedPersonalAccounts)
                    {
                        personalAccounts.Add(item);
                    }
                }

                var enterpriseAccounts = SharedControlAuthhDataModel?.EnterpriseAccounts;
                if (enterpriseAccounts is not null)
                {
                    enterpriseAccounts.RemoveDuplicatesBy(a => a.AccountId ?? -1);
                    var displayedEnterpriseAccounts = enterpriseAccounts.OrderByDescending(a => a.IsLogged).ToList();
                    enterpriseAccounts.Clear();
                    foreach (var item in displayedEnterpriseAccounts)
                    {
                        enterpriseAccounts.Add(item);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, including the index and role failures above, end with the
                // load-failure hint and false; partial results stay in the lists.
                Logger.Error(ex);

                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"],
                    Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return false;
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Handles messages sent through the toolkit messenger. It is async void, so it cannot hand
        /// a failure back to the sender. The outer catch therefore logs and closes the loading
        /// view, and the outer finally re-enables the window after every message, early returns
        /// included. Message types without a case are ignored.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                switch (messageViewModelService.MessageType)
                {
                    // Declining sends a REJECT action with the selected invitation's token. The
                    // call is skipped when the navigation service or the shared auth model is
                    // missing, and failures show the plan-data hint and close the loading view.
                    case GPAMVVMEnum.MessageType.REJECT_ENTERPIRSE_INVITATION:
                        // Decline invitation
                        {
                            try
                            {
                                var payload = messageViewModelService.Payload;
                                if (payload is GPADialogAuthharedDataModel dialogAuthharedData)
                                {
                                    /* Validate object is null */
                                    /* Decline invitation */
                                    Logger.Debug($"DECLINE ENTERPRISE INVITAION BY " + dialogAuthharedData.SelectedEnterpriseInvitation?.InvitedBy);
                                    if (this.NavigationService is not null 
                                        && this.SharedControlAuthhDataModel is not null)
                                    {
                                        await GPAAPIManagement.Workflow.Instance.ActionInvitation(new()
                                        {
                                            InvitationActionType = RequestActionInvitationType.REJECT,
                                            InvitationToken = dialogAuthharedData.SelectedEnterpriseInvitation?.InviteTokenHash
                                        });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);

                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                await GPAHelper.CloseLoadingAsync();
                            }
                        }
                        break;
                    case GPAMVVMEnum.MessageType.ACCEPT_ENTERPIRSE_INVITATION:
                        // Accept invitation
                        {
                            var payload = messageViewModelService.Payload;
                            if (payload is GPADialogAuthharedDataModel dialogAuthharedData)
                            {
                                // The loading view opened here is left to the login reload that runs
                                // next; it is closed here only when there is no login view to reload.
                                await GPAHelper.ShowLoadingAsync();
                                Logger.Debug($"ACCEPTED ENTERPRISE INVITAION " + dialogAuthharedData.SelectedEnterpriseInvitation?.InvitedBy);
                                // The ACCEPT action is sent with true as its second argument, and
                                // its reply is not read before the reload decision.
                                await GPAAPIManagement.Workflow.Instance.ActionInvitation(new()
                                {
                                    InvitationActionType = RequestActionInvitationType.ACCEPT,
                                    InvitationToken = dialogAuthharedData.SelectedEnterpriseInvitation?.InviteTokenHash
                                }, true);
                                // On a reload the cached login view model logs in again, with a
                                // new empty account model as the command argument.
                                if (dialogAuthharedData.IsReloadWhenAcceptInvite)
                                {
                                    var mainLoginVMCache = CacheServiceMainLoginClass?.Get<GPAMainLoginViewModel>("MainLoginClass");
                                    if (mainLoginVMCache is not null)
                                    {
                                        mainLoginVMCache.LoginCommand.Execute(new GPAAccountInfoModel());
                                    }
                                    else
                                    {
                                        await GPAHelper.CloseLoadingAsync();
                                    }
                                }
                                // The main window is brought forward whether or not a reload ran.
                                GPAHelper.WindowFocus(true);
                            }
                            break;
                        }
                    case GPAMVVMEnum.MessageType.CREATE_COMPANY:
                        // Add Company
                        {
                            var payload = messageViewModelService.Payload;
                            // A new company arrives as an auth model whose CurrentAccount is the
                            // created enterprise. It goes to the top of the dialog's enterprise
                            // list, and nothing happens when SwitchAccount has not yet created the
                            // dialog data model.
                            if (payload is GPAAuthSharedDataModel authSharedDataModel)
                            {
                                if (authSharedDataModel is not null)
                                {
                                    if (authSharedDataModel.CurrentAccount is not null)
                                    {
                                        DialogAuthharedDataModel?.EnterpriseAccounts?.Insert(0, authSharedDataModel.CurrentAccount);
                                    }
                                }
                            }
                        }
                        break;
                    case GPAMVVMEnum.MessageType.SYSTEM_TRAY_SHOW_DASHBOARD:
                        // Focus window
                        {
                            GPAHelper.WindowFocus(true);
                        }
                        break;
                    case GPAMVVMEnum.MessageType.LOGOUT_BY_SYSTEM_TRAY:
                        // Logout
                        {
                            var payload = messageViewModelService.Payload;
                            if (payload is GPAAuthSharedDataModel authSharedDataModel)
                            {
                                // Perform logout
                                if (authSharedDataModel is not null)
                                {
                                    // Tray logout shows a new login view model through the
                                    // navigation service alone. CurrentViewModel follows through
                                    // the service's change notification handled in
                                    // OnServicesInitialized. The window is focused even when the
                                    // payload is not an auth model.
                                    NavigationService?.NavigateTo(new GPAMainLoginViewModel(NavigationService, authSharedDataModel, this));
                                }
                            }
                            GPAHelper.WindowFocus(true);
                        }
                        break;
                    // The request kept on the login screen, sent once sign-in has finished.
                    case GPAMVVMEnum.MessageType.ACCOUNT_NO_PERMISSION:
                    case GPAMVVMEnum.MessageType.GOV_SIGN:
                        // Sign PDF
                        {
                            // After sign-in only a request still waiting for it goes on, not one kept from before.
                            if (messageViewModelService.MessageType == GPAMVVMEnum.MessageType.ACCOUNT_NO_PERMISSION && !AppModelBase.NeedToSignGov)
                                break;
                            // The payload must be a gov websocket request, and its FunctionId
                            // picks the action. Only files-on-window signing is carried out; the
                            // other listed ids show a not-supported warning, and unlisted ids are
                            // ignored.
                            var payload = messageViewModelService.Payload;
                            if (payload is GPAWebSocketGovBaseReq authSharedDataModel)
                            {
                                switch (authSharedDataModel.FunctionId)
                                {
                                    case (int)WebSocketGovFunctionType.SIGN_URL:
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportURL"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                        break;

                                    case (int)WebSocketGovFunctionType.SIGN_XML:
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportXML"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                        break;

                                    case (int)WebSocketGovFunctionType.SIGN_FILES_ON_WINDOW:
                                        // On the login screen the request is kept and signed
                                        // after sign-in; once signed in it goes to the
                                        // certificate screen.
                                        if (this.CurrentViewModel is GPAMainLoginViewModel)
                                        {
                                            // On the login screen, Windows Hello availability
                                            // decides how the request is held. When Hello is
                                            // available, the request is stored in AppModelBase
                                            // with NeedToSignGov set and the user is asked to sign
                                            // in, whether or not Hello login is enabled with a
                                            // saved refresh token.
                                            var CheckWinHelloAvailability = await UserConsentVerifier.CheckAvailabilityAsync();
                                            Logger.Warn($"CHECK WIN HELLO FOR SIGN GOV {CheckWinHelloAvailability}");
                                            if (CheckWinHelloAvailability == UserConsentVerifierAvailability.Available)
                                            {
                                                var CheckEnableWindowHello = GPAHelper.StringToBool(GPAIniService.Instance.GetValue("APP", "WINDOW_HELLO"));
                                                var refreshToken = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken;
                                                if (CheckEnableWindowHello && !string.IsNullOrEmpty(refreshToken))
                                                {
                                                    Application.Current.Dispatcher.Invoke(() => GPAHelper.WindowFocus(true));

                                                    this.AppModelBase.NeedToSignGov = true;
                                                    this.AppModelBase.WebSocketGovBaseReq = authSharedDataModel;
                                                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignLoginRequired"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                                }
                                                else
                                                {
                                                    Application.Current.Dispatcher.Invoke(() => GPAHelper.WindowFocus(true));

                                                    this.AppModelBase.NeedToSignGov = true;
                                                    this.AppModelBase.WebSocketGovBaseReq = authSharedDataModel;
                                                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignLoginRequired"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                                }
                                            }
                                            else
                                            {
                                                // When Hello is not available, the WINDOW_HELLO
                                                // setting in the APP section is turned off and saved
                                                // and the user is asked to sign in. This branch does
                                                // not store the request in AppModelBase.
                                                Application.Current.Dispatcher.Invoke(() => GPAHelper.WindowFocus(true));
                                                GPAIniService.Instance.SetValue("APP", "WINDOW_HELLO", GPAHelper.BoolToString(false));
                                                GPAIniService.Instance.SaveAsync();
                                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignLoginRequired"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                            }
                                        }
                                        else
                                        {
                                            // Signed in: the certificate screen signs it through the gateway.
                                            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_EVENT_APP_SIGN_INITIAL, authSharedDataModel));
                                        }
                                        break;
                                    case (int)WebSocketGovFunctionType.SIGN_FILES_VGCA_USB:
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportOffice"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                        break;

                                    case (int)WebSocketGovFunctionType.SIGN_FILES_VNPT_CERTS_SOFT:
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSignNotSupportCMS"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    case GPAMVVMEnum.MessageType.BUY_NEW_PLAN_PERSONAL:
                        // Go to buy new plan
                        {
                            try
                            {
                                if (this.NavigationService is not null)
                                {
                                    var payload = messageViewModelService.Payload;
                                    if (payload is GPAAccountInfoModel accMD)
                                    {
                                        // NAVI TO BUY NEW PLAN
                                        await GPAHelper.ShowLoadingAsync();

                                        // SwitchAccountAsync is called with the chosen profile id,
                                        // or -1 when the account has none, and its reply is not
                                        // inspected. On the login screen the login command then
                                        // runs with this message type as its argument.
                                        var workflowResp = await GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new()
                                        {
                                            ProfileId = accMD.AccountId ?? -1
                                        });

                                        if (this.CurrentViewModel is GPAMainLoginViewModel mainLoginVM)
                                        {
                                           mainLoginVM.LoginCommand.Execute(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_PERSONAL);
                                        }

                                        // The window stays disabled while plan data loads.
                                        // EnableWindow here runs only after a successful
                                        // navigation; on every other path the outer finally
                                        // re-enables it.
                                        GPAHelper.DiableWindow();

                                        var planBillingSharedDataV2Model = new GPAPlanBillingSharedDataV2Model()
                                        {
                                            PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.NEW,
                                        };

                                        var planBillingMainViewModel = new GPAPlanPricingPersonalV2ViewModel(NavigationService, this, planBillingSharedDataV2Model);
                                        // A false PrepareData result leaves the current screen in
                                        // place, with no hint from this method.
                                        var isPrepareBuyPersonalPlanData = await planBillingMainViewModel.PrepareData();
                                        if (isPrepareBuyPersonalPlanData)
                                        {
                                            AppModelBase.IsBackButtonVisible = true;
                                            // The screen being left is pushed so Back can return
                                            // to it, with this instance used when CurrentViewModel
                                            // is null. The cached account then becomes current
                                            // again, and the plan view receives the shared auth
                                            // model before it is shown.
                                            GPABaseViewModel.BackStack.Push(new(NavigationService, CurrentViewModel ?? this));

                                            if (SharedControlAuthhDataModel is not null)
                                            {
                                                SharedControlAuthhDataModel.CurrentAccount = SharedControlAuthhDataModel.CacheAccount;
                                            }
                                            if (planBillingMainViewModel.PlanBillingSharedDataV2Model is not null)
                                            {
                                                planBillingMainViewModel.PlanBillingSharedDataV2Model.AuthSharedDataModel = this.SharedControlAuthhDataModel;
                                            }
                                            NavigationService.NavigateTo(planBillingMainViewModel);

                                            GPAHelper.EnableWindow();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);

                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                await GPAHelper.CloseLoadingAsync();
                            }
                        }
                        break;
                    case GPAMVVMEnum.MessageType.BUY_NEW_PLAN_ENTERPRISE:
                        // Go to buy new plan
                        {
                            try
                            {
                                if (this.NavigationService is not null)
                                {
                                    // NeedShowSwitchRole and the industry come from the payload.
                                    // With another payload type they stay false and NONE, no
                                    // switch call is made, and the plan screen is still prepared
                                    // with those values.
                                    var needSwitchRole = false;
                                    var enterpriseIndustryType = GPAAuthEnum.EnterpriseIndustry.NONE;
                                    var payload = messageViewModelService.Payload;
                                    if (payload is GPAPlanBillingSharedDataV2Model modelpbs)
                                    {
                                        needSwitchRole = modelpbs.NeedShowSwitchRole ?? false;
                                        enterpriseIndustryType = modelpbs.EnterpriseIndustry;

                                        // The switch uses the payload's current account id, or -1
                                        // when any link in that chain is null.
                                        var workflowResp = await GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new()
                                        {
                                            ProfileId = modelpbs.AuthSharedDataModel?.CurrentAccount?.AccountId ?? -1
                                        });

                                        if (this.CurrentViewModel is GPAMainLoginViewModel mainLoginVM)
                                        {
                                            mainLoginVM.LoginCommand.Execute(GPAMVVMEnum.MessageType.BUY_NEW_PLAN_ENTERPRISE);
                                        }
                                    }
                                    // Stored before loading, so that Back, on returning to the
                                    // certificate screen, can reopen the switch-account dialog.
                                    this.NeedSwitchRoleForBackWhenBuyPlan = needSwitchRole;

                                    // NAVI TO BUY NEW PLAN
                                    await GPAHelper.ShowLoadingAsync();

                                    // The loading view and the disabled window start only after
                                    // the switch call and the login command have run.
                                    GPAHelper.DiableWindow();

                                    var planBillingSharedDataV2ModelEnterprise = new GPAPlanBillingSharedDataV2Model()
                                    {
                                        PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.NEW,
                                        EnterpriseIndustry = enterpriseIndustryType,
                                    };

                                    var planBillingMainViewModel = new GPAPlanPricingEnterpriseV2ViewModel(NavigationService, this, planBillingSharedDataV2ModelEnterprise);
                                    var isPrepareBuyPersonalPlanData = await planBillingMainViewModel.PrepareData();
                                    if (isPrepareBuyPersonalPlanData)
                                    {
                                        AppModelBase.IsBackButtonVisible = true;
                                        // As in the personal case, the screen left behind is
                                        // pushed for Back, and the cached account becomes current
                                        // before the plan view is shown with the shared auth
                                        // model.
                                        GPABaseViewModel.BackStack.Push(new(NavigationService!, CurrentViewModel ?? this));

                                        if (SharedControlAuthhDataModel is not null)
                                        {
                                            SharedControlAuthhDataModel.CurrentAccount = SharedControlAuthhDataModel.CacheAccount;
                                        }
                                        if (planBillingMainViewModel.PlanBillingSharedDataV2Model is not null)
                                        {
                                            planBillingMainViewModel.PlanBillingSharedDataV2Model.AuthSharedDataModel = this.SharedControlAuthhDataModel;
                                        }
                                        NavigationService.NavigateTo(planBillingMainViewModel);

                                        GPAHelper.EnableWindow();
                                    }
                                    else
                                    {
                                        // When plan data cannot be prepared, both the current and
                                        // the cached account are cleared; the catch below does the
                                        // same on an exception.
                                        if (SharedControlAuthhDataModel is not null)
                                        {
                                            SharedControlAuthhDataModel.CurrentAccount = null;
                                            SharedControlAuthhDataModel.CacheAccount = null;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (SharedControlAuthhDataModel is not null)
                                {
                                    SharedControlAuthhDataModel.CurrentAccount = null;
                                    SharedControlAuthhDataModel.CacheAccount = null;
                                }

                                Logger.Error(ex);

                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                await GPAHelper.CloseLoadingAsync();
                            }
                        }
                        break;

                    case GPAMVVMEnum.MessageType.CREATE_COMPANY_AND_BUY_NEW_PLAN_ENTERPRISE:
                        // Go to buy new plan
                        {
                            try
                            {
                                if (this.NavigationService is not null)
                                {
                                    var payload = messageViewModelService.Payload;
                                    if (payload is GPAPlanBillingSharedDataV2Model modelpbs)
                                    {
                                        // An UNKNOWN plan action stops the flow with a hint before
                                        // any request is sent.
                                        if (modelpbs.PlanActionShowType == GPAPlanBillingV2Enum.PlanActionShowType.UNKNOWN)
                                        {
                                            Logger.Error($"PLAN ACTION TYPE IS UNKNOWN");
                                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                            return;
                                        }

                                        // A missing industry defaults to TC_BH and is written back
                                        // into the payload, which becomes the plan view's shared
                                        // data below.
                                        if (modelpbs.EnterpriseIndustry == GPAAuthEnum.EnterpriseIndustry.NONE)
                                        {
                                            Logger.Error($"ENTERPRISSE INDUSTRY IS NONE -> USE TC BH");
                                            modelpbs.EnterpriseIndustry = GPAAuthEnum.EnterpriseIndustry.TC_BH;
                                        }

                                        // NAVI TO BUY NEW PLAN
                                        await GPAHelper.ShowLoadingAsync();
                                        GPAHelper.DiableWindow();

                                        if (messageViewModelService.MessageType == GPAMVVMEnum.MessageType.CREATE_COMPANY_AND_BUY_NEW_PLAN_ENTERPRISE)
                                        {
                                            // Creating a company needs the citizen id from the
                                            // signed-in user info to equal the owner id on the tax
                                            // form. All three checks run so that each failure is
                                            // logged. Two empty ids compare equal, but the empty
                                            // checks still reject them. A payload without a
                                            // create-company request throws here and ends in the
                                            // catch's hint.
                                            var IdNumberUserInfo = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid ?? string.Empty;
                                            var IdNumberTaxForm = modelpbs.WorkflowCreateCompanyDataReq!.OwnerIdNumber ?? string.Empty;
                                            var ValidateIdNum = true;
                                            if (string.IsNullOrEmpty(IdNumberUserInfo))
                                            { 
                                                Logger.Error($"CAN'T ADD COMPANY CAUSE ID NUM USER INFO NULL");
                                                ValidateIdNum = false;
                                            }
                                            if (string.IsNullOrEmpty(IdNumberTaxForm))
                                            {
                                                Logger.Error($"CAN'T ADD COMPANY CAUSE ID NUM FORM TAX NULL");
                                                ValidateIdNum = false;
                                            }
                                            if (!IdNumberUserInfo.Equals(IdNumberTaxForm))
                                            {
                                                Logger.Error($"CAN'T ADD COMPANY  CAUSE ID NUM USER INFO vs ID NUM FORM TAX NOT MATCHED");
                                                ValidateIdNum = false;
                                            }
                                            if (!ValidateIdNum)
                                            {
                                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxCanNotAddCompanyCauseNotOwner"], BalloonIcon.Error, 10000);
                                                return;
                                            }

                                            // A null reply or a failed one returns without
                                            // navigating; when the failure reports an expired
                                            // refresh token, no hint is shown.
                                            var createCompanyResp = await GPAAPIManagement.Workflow.Instance.CreateCompany(modelpbs.WorkflowCreateCompanyDataReq!);
                                            if (createCompanyResp == null)
                                            {
                                                Logger.Error($"CREATE COMPANY RESP IS NULLL");
                                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxCreateCompanyFailed"], BalloonIcon.Error);
                                                return;
                                            }
                                            if (!createCompanyResp.IsSuccess)
                                            {
                                                if (!createCompanyResp.IsExpiredRefreshToken)
                                                {
                                                    var ErrorMsg = createCompanyResp.Message ?? GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"];
                                                    var errorCode = createCompanyResp.ErrorCode;

                                                    if (!string.IsNullOrEmpty(errorCode))
                                                    {
                                                        // The listed configuration error codes show the
                                                        // server's message, or the invitation-failure text
                                                        // when it has none, with 10000 passed as for the
                                                        // owner hint. Other codes and a missing code show
                                                        // the generic create-company failure.
                                                        switch (errorCode)
                                                        {
                                                            case ERROR_CODE_NOT_CONFIG_DATA_ERROR:
                                                            case ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE:
                                                            case ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE_I:
                                                                GPAHelper.ShowHintSystemtray(ErrorMsg, BalloonIcon.Error, 10000);
                                                                break;
                                                            default:
                                                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxCreateCompanyFailed"], BalloonIcon.Error);
                                                                break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxCreateCompanyFailed"], BalloonIcon.Error);
                                                    }
                                                }
                                                return;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // After creation, SwitchAccountAsync is called with
                                                    // the new profile id. Any exception from it is
                                                    // discarded, and the plan screen is prepared
                                                    // regardless.
                                                    var workflowResp = await GPAAPIManagement.Workflow.Instance.SwitchAccountAsync(new()
                                                    {
                                                        ProfileId = createCompanyResp.ProfileId
                                                    });

                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }

                                        // The payload itself becomes the plan view's shared data.
                                        // A failed PrepareData returns without navigating and
                                        // without setting the switch-role flag.
                                        var planBillingMainViewModel = new GPAPlanPricingEnterpriseV2ViewModel(NavigationService, this, modelpbs);
                                        var isPrepareBuyPersonalPlanData = await planBillingMainViewModel.PrepareData();
                                        if (!isPrepareBuyPersonalPlanData)
                                        {
                                            return;
                                        }

                                        AppModelBase.IsBackButtonVisible = true;
                                        GPABaseViewModel.BackStack.Push(new(NavigationService!, CurrentViewModel ?? this));

                                        // The plan view gets a new auth model built from the
                                        // company form instead of the shared one. Company fields
                                        // come from the request, the legal representative is first
                                        // and last name joined by a space (first name A and last
                                        // name B give "A B"), and the buyer is the payload's
                                        // current personal account.
                                        var enterPriseModel = new GPAAuthSharedDataModel
                                        {
                                            CurrentAccount = new GPAAccountInfoModel
                                            {
                                                UserRole = GPAAuthEnum.UserRole.ENTERPRISE,
                                                TaxCode = modelpbs.WorkflowCreateCompanyDataReq!.TaxCode,
                                                CompanyName = modelpbs.WorkflowCreateCompanyDataReq.EnterpriseName,
                                                InvoiceAddress = modelpbs.WorkflowCreateCompanyDataReq.InvoiceAddress,
                                                InvoiceEmail = modelpbs.WorkflowCreateCompanyDataReq.InvoiceEmail,
                                                ContactAddress = modelpbs.WorkflowCreateCompanyDataReq.ContactAddress,
                                                ContactEmail = modelpbs.WorkflowCreateCompanyDataReq.ContactEmail,
                                                LegalRepresentativeName = modelpbs.WorkflowCreateCompanyDataReq.UserFirstName + " " + modelpbs.WorkflowCreateCompanyDataReq.UserLastName,
                                                PhoneNumber = modelpbs.WorkflowCreateCompanyDataReq.MobileNumber,
                                                PersonalName = modelpbs.AuthSharedDataModel?.CurrentAccount?.PersonalName,
                                                PersonalNumber = modelpbs.AuthSharedDataModel?.CurrentAccount?.PersonalNumber,
                                                BuyerFullName = modelpbs.AuthSharedDataModel?.CurrentAccount?.PersonalName,
                                                BuyerIdNumber = modelpbs.AuthSharedDataModel?.CurrentAccount?.PersonalNumber
                                            }
                                        };
                                        if (planBillingMainViewModel.PlanBillingSharedDataV2Model is not null)
                                        {
                                            planBillingMainViewModel.PlanBillingSharedDataV2Model.AuthSharedDataModel = enterPriseModel;
                                        }
                                        NavigationService.NavigateTo(planBillingMainViewModel);

                                        GPAHelper.EnableWindow();
                                    }
                                    else
                                    {
                                        Logger.Error($"BUY_NEW_PLAN_ENTERPRISE INVALID OBJECT DATA");
                                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                    }
                                }
                                // Reached after navigation, or when the payload has the wrong type
                                // or there is no navigation service. Every early return above
                                // skips it, so a rejected or failed creation does not make Back
                                // ask for a role switch.
                                this.NeedSwitchRoleForBackWhenBuyPlan = true;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);

                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadPlanDataFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                                await GPAHelper.CloseLoadingAsync();
                            }
                            finally
                            {
                                // Re-enables the window for this case even after the returns
                                // above; the outer finally does it again.
                                GPAHelper.EnableWindow();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a case, including from the accept and gov branches,
                // which have no catch of their own, is logged here and the loading view is closed.
                Logger.Error(ex);
                await GPAHelper.CloseLoadingAsync();
            }
            finally
            {
                GPAHelper.EnableWindow();
            }
        }

        /// <summary>
        /// Returns the tray of the GPAMainViewModel built last, and throws ArgumentException when
        /// no instance has been constructed yet.
        /// </summary>
        public static GPASystemtrayViewModel GetSystemTrayVMInstance()
        {
            if (SharedSystemtray is null)
            {
                throw new ArgumentException("INVALID GPASystemtrayViewModel");
            }

            return SharedSystemtray;
        }

        /// <summary>
        /// Hides the base GetInstance and reads the instance from the main window's DataContext.
        /// The as-cast with the null-forgiving operator yields null when DataContext is null or of
        /// another type.
        /// </summary>
        public static new GPAMainViewModel GetInstance()
        {
            return (Application.Current.MainWindow.DataContext as GPAMainViewModel)!;
        }
    }
}
