/*
 * Runs the tray icon's menu and the single-instance link between launches. The constructor takes
 * the TaskbarIcon from application resources, makes this object the context menu's DataContext,
 * syncs the theme and language flags from their services' events, and then starts a named-pipe
 * listener. Menu commands open modal dialogs, send messenger messages or show balloons. Logout and
 * exit first ask the action guard, which can block them or require the trusted SIC flow to be
 * dealt with before they go ahead. A second launch calls SendIPCMessageToMainProcess, and when the
 * listener reads an APP_IS_RUNNING line it focuses the existing window on the UI thread.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.VCSP;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Auth.Logout;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Dialogs.Setting;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using ValleVia.Views.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Newtonsoft.Json;
using Wpf.Ui.Controls;
using ValleVia.Constants;


namespace ValleVia.ViewModels.Windows;

public partial class GPASystemtrayViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
{
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASystemtrayViewModel)));
    private const string SYSTEM_TRAY_RESOURCE_KEY = "AppTray";
    private const string CONTEXT_MENU_RESOURCE_KEY = "GPATrayContextMenu";

    /// <summary>
    /// The listener in StartPipeServer and the client in SendIPCMessageToMainProcess both use this
    /// name. If either side changes it, a second launch can no longer reach the running one.
    /// </summary>
    private const string PIPE_NAME = "GPAAppSingleInstancePipe";
    /// <summary>
    /// Static, so StopPipeServer can cancel the listener without an instance. It holds the source
    /// set by the latest StartPipeServer call, and StopPipeServer cancels it and then clears it.
    /// </summary>
    private static CancellationTokenSource? _pipeServerToken;

    #region PROPERTIES

    [ObservableProperty] private GPAAuthSharedDataModel? _authSharedDataModel;
    /// <summary>
    /// The three theme flags each raise change notifications for the other two, so menu check marks
    /// bound to any of them refresh together. The appearance commands always leave exactly one of
    /// the three true. OnThemeKindChanged sets each flag by comparing against the reported theme.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsDarkTheme), nameof(IsSystemTheme))]
    private bool _isLightTheme;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsLightTheme), nameof(IsSystemTheme))]
    private bool _isDarkTheme = true;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsDarkTheme), nameof(IsLightTheme))]
    private bool _isSystemTheme;
    /// <summary>
    /// Holds "en-US" until InitializeTrayIcon reads a non-empty LANG value from the ini file or a
    /// culture-change event arrives.
    /// </summary>
    [ObservableProperty] private string _selectedLanguage = "en-US";
    /// <summary>
    /// These flags control which menu items are visible. VisibilityHandleForCheckUpdate switches
    /// the first three together. Logout starts hidden and nothing in this class changes it.
    /// </summary>
    [ObservableProperty] private bool _isShowDashboard = true;
    [ObservableProperty] private bool _isShowAbout = true;
    [ObservableProperty] private bool _isShowCheckForUdpate = true;
    [ObservableProperty] private bool _isShowLogout = false;

    #endregion

    #region FIELDS

    private readonly GPANavigationService _navigationService = new GPANavigationService();
    private readonly TaskbarIcon _notifyIcon;
    /// <summary>
    /// A semaphore with a count of 1, so ShowCustomBalloon calls run one at a time. Without it, two
    /// close-pause-show sequences could interleave, and the second close could hide a balloon just
    /// shown.
    /// </summary>
    private readonly SemaphoreSlim _balloonLock = new(1, 1);

    #endregion

    /// <summary>
    /// Must run while Application.Current and its resources exist. IsActive is set to true before
    /// the event subscriptions. Receive relies on it to get messenger messages.
    /// </summary>
    public GPASystemtrayViewModel()
    {
        IsActive = true;

        // A missing resource, or one that is not a TaskbarIcon, throws here. Every command uses
        // this readonly field, so a bad setup fails at construction rather than later.
        _notifyIcon = System.Windows.Application.Current.Resources[SYSTEM_TRAY_RESOURCE_KEY] as TaskbarIcon ?? throw new ArgumentNullException(nameof(_notifyIcon));

        // Runs before the service subscriptions, so the ini language is applied first. Later
        // culture events then override it.
        InitializeTrayIcon();
        GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
        GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
        // The theme is set before the window, so before these subscriptions: the tray takes the
        // one in force.
        if (GPAThemeManagerService.CurrentThemeKind is GPAGUIEnum.ThemeKind themeKind)
            OnThemeKindChanged(themeKind);
        // Started last, after the icon and menu are set up, because an incoming message leads to
        // focusing the window.
        StartPipeServer();
    }

    #region INITIALIZE FUNCTIONS
    /// <summary>
    /// If the menu resource is absent, the icon gets no menu and double-click does nothing. The
    /// language comes from the APP section's LANG key. A null or empty value keeps the current
    /// SelectedLanguage.
    /// </summary>
    private void InitializeTrayIcon()
    {
        if (System.Windows.Application.Current.Resources[CONTEXT_MENU_RESOURCE_KEY] is ContextMenu menu)
        {
            // Lets the menu's bindings resolve to this object's commands and theme, language and
            // visibility flags.
            menu.DataContext = this;
            _notifyIcon.ContextMenu = menu;
            // Double-clicking the icon does the same as the Dashboard menu item.
            _notifyIcon.DoubleClickCommand = DashboardCommand;
        }

        string? cultureNameFromIni = GPAIniService.Instance.GetValue("APP", "LANG");

        if (!string.IsNullOrEmpty(cultureNameFromIni))
        {
            Logger.Debug($"CULTURE NAME INI {cultureNameFromIni}");
            SelectedLanguage = cultureNameFromIni;
        }
    }

    /// <summary>
    /// Errors are logged and not rethrown, so a caller shutting down can carry on. The
    /// null-conditional call tolerates a missing icon.
    /// </summary>
    public void DestroyTrayIcon()
    {
        try { _notifyIcon?.Dispose(); }
        catch (Exception ex) { Logger.Error(ex); }
    }
    #endregion

    #region COMMANDS

    /// <summary>
    /// Uses the icon's built-in balloon with the model's title, message and icon. This path does
    /// not use the lock or the custom control.
    /// </summary>
    [RelayCommand]
    public void ShowDefaultBalloon(GPASystemTrayDataModel data)
    {
        _notifyIcon.ShowBalloonTip(data.BalloonTitle, data.BalloonMessage, data.BalloonType);
    }

    /// <summary>
    /// Callers queue on the lock. Each call closes any open balloon, pauses 200 ms, and then shows
    /// a new custom control with a scroll animation and the model's BalloonWaitTime timeout. The
    /// lock is held only until the balloon is shown, not for as long as it stays on screen, and the
    /// finally block releases it even if showing throws.
    /// </summary>
    [RelayCommand]
    public async Task ShowCustomBalloon(GPASystemTrayDataModel data)
    {
        await _balloonLock.WaitAsync();

        try
        {
            // A hint's own action (e.g. opening a saved file's folder) closes it.
            data.CloseAction ??= () => _notifyIcon.CloseBalloon();
            // A new control is built for each call, with the data model as its DataContext.
            GPABalloonMessageUControl balloon = new GPABalloonMessageUControl() { DataContext = data };
            // The 200 ms pause separates closing the previous balloon from showing the next one.
            _notifyIcon.CloseBalloon();
            await Task.Delay(200);
            _notifyIcon.ShowCustomBalloon(balloon, System.Windows.Controls.Primitives.PopupAnimation.Scroll, data.BalloonWaitTime);
        }
        finally
        {
            _balloonLock.Release();
        }
    }

    /// <summary>
    /// Only sends a SYSTEM_TRAY_SHOW_DASHBOARD message; whichever recipient handles it shows the
    /// dashboard. Send errors are logged.
    /// </summary>
    [RelayCommand]
    public void Dashboard()
    {
        try
        {
            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.SYSTEM_TRAY_SHOW_DASHBOARD, new object()));
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Builds a host dialog view model with no action and a general dialog owned by the main
    /// window, 600 wide with its height sized to content. It then navigates to the about view
    /// model, whose CloseAction closes that dialog. ShowDialog blocks until the dialog is closed.
    /// </summary>
    [RelayCommand]
    public void About()
    {
        try
        {
            GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.NONE);

            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = viewModel,
                Owner = System.Windows.Application.Current.MainWindow,
                SizeToContent = SizeToContent.Height,
                Width = 600
            };

            generalDialog.TitleBar.ShowClose = true;
            generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

            GPAAboutSettingDialogViewModel subDialogViewModel = new GPAAboutSettingDialogViewModel(_navigationService, new GPASettingSharedDataModel())
            {
                CloseAction = () => generalDialog.Close()
            };

            // Navigation comes before ShowDialog, so the content is in place when the modal opens.
            viewModel.NavigateToDialog(subDialogViewModel);
            generalDialog.ShowDialog();
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    
    /// <summary>
    /// Disables the window, checks silently, then pauses 1 second. With no update it shows a 5000
    /// ms hint and re-enables the window. With an update it hands over to CheckForUpdateAsync and
    /// does not re-enable the window on that path. Any exception re-enables it.
    /// </summary>
    [RelayCommand]
    public async Task CheckForUpdate()
    {
        try
        {
            GPAHelper.DiableWindow();

            bool needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsyncWithoutDialog();
            await Task.Delay(1000);

            if (!needUpdate)
            {
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"], BalloonIcon.Info, 5000);

                GPAHelper.EnableWindow();
                return;
            }

            await GPAUpdateAppHelper.Instance.CheckForUpdateAsync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.EnableWindow();
        }
    }

    /// <summary>
    /// Same flow as CheckForUpdate, but gated by the guard. BLOCKED returns before the window is
    /// disabled. ALLOWED_AFTER_CANCEL_TRUSTED_SIC first returns the trusted SIC flow to management
    /// and then carries on with the check.
    /// </summary>
    [RelayCommand]
    public async Task CheckForUpdateBak()
    {
        try
        {
            GPAGUIEnum.ApplicationGuardResult guardResult = await GPAApplicationActionGuardService.Instance.CanExecuteAsync(GPAGUIEnum.ApplicationAction.CHECK_FOR_UPDATE, _navigationService);

            if (guardResult is GPAGUIEnum.ApplicationGuardResult.BLOCKED) return;
            if (guardResult is GPAGUIEnum.ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC)
            {
                await ReturnTrustedSICToManagementIfNeededAsync();
            }
            
            GPAHelper.DiableWindow();

            bool needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsyncWithoutDialog();
            await Task.Delay(1000);

            if (!needUpdate)
            {
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"], BalloonIcon.Info, 5000);

                GPAHelper.EnableWindow();
                return;
            }

            await GPAUpdateAppHelper.Instance.CheckForUpdateAsync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.EnableWindow();
        }
    }

    /// <summary>
    /// Runs without the guard. The OnCloseResult lambda writes the dialog's result into a local
    /// variable that starts at NONE. Closing the dialog without a result therefore sends nothing,
    /// and only CONFIRM sends LOGOUT_BY_SYSTEM_TRAY.
    /// </summary>
    [RelayCommand]
    public void Logout()
    {
        try
        {
            GPADialogActionCertSharedDataModel certSharedData = new GPADialogActionCertSharedDataModel()
            {
                DialogTitle = "GoPaperless Agent"
            };

            GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(certSharedData, _navigationService, GPAGUIEnum.DialogAction.NONE)
            {
                DialogModelBase = { WindowTitle = certSharedData.DialogTitle }
            };
            
            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = viewModel,
                Owner = System.Windows.Application.Current.MainWindow
            };
            
                GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;

                // When no auth data has been set, an empty model is passed so the dialog can still
                // be built.
                GPAMainLogoutViewModel subDialogViewModel = new GPAMainLogoutViewModel(_navigationService, AuthSharedDataModel ?? new GPAAuthSharedDataModel())
                {
                    CloseAction = () => generalDialog.Close(),
                    OnCloseResult = (r) => { dialogResultType = r; },
                    IsLogoutBySystemTray = true,
                };

                viewModel.NavigateToDialog(subDialogViewModel);
                generalDialog.ShowDialog();

                // Read only after ShowDialog returns, which is when the dialog has closed and the
                // result has been captured.
                if (dialogResultType == GPAGUIEnum.DialogResultType.CONFIRM)
                {
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT_BY_SYSTEM_TRAY, new object()));
                }
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        } 
        finally
        {

        }
    }

    /// <summary>
    /// Runs the guard first. BLOCKED does nothing and ALLOWED shows the confirm dialog.
    /// ALLOWED_AFTER_CANCEL_TRUSTED_SIC logs out without a dialog, and the bool it returns is not
    /// checked. Any other guard value matches no case and does nothing.
    /// </summary>
    [RelayCommand]
    public async Task LogoutBak()
    {
        try
        {
            GPAGUIEnum.ApplicationGuardResult guardResult = await GPAApplicationActionGuardService.Instance.CanExecuteAsync(GPAGUIEnum.ApplicationAction.LOGOUT, _navigationService);

            switch (guardResult)
            {
                case GPAGUIEnum.ApplicationGuardResult.BLOCKED:
                    break;

                case GPAGUIEnum.ApplicationGuardResult.ALLOWED:
                    ShowNormalLogoutDialog();
                    break;

                case GPAGUIEnum.ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC:
                    await LogoutWithoutConfirmAsync();
                    break;
            }
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Shows the topmost quit dialog directly, without asking the guard.
    /// </summary>
    [RelayCommand]
    public void ExitApplicationBak()
    {
        try
        {
            GPADialogActionCertSharedDataModel certSharedData = new GPADialogActionCertSharedDataModel()
            {
                DialogTitle = "GoPaperless Agent"
            };

            GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(certSharedData, _navigationService, GPAGUIEnum.DialogAction.NONE)
            {
                DialogModelBase = { WindowTitle = certSharedData.DialogTitle }
            };

            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = viewModel,
                Owner = System.Windows.Application.Current.MainWindow,
                Topmost = true
            };


            GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;

                GPAQuitAppViewModel subDialogViewModel = new GPAQuitAppViewModel(_navigationService)
                {
                    CloseAction = () => generalDialog.Close(),
                    OnCloseResult = (r) => { dialogResultType = r; }
                };

                viewModel.NavigateToDialog(subDialogViewModel);
                generalDialog.ShowDialog();
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        } 
        finally
        {

        }
    }

    /// <summary>
    /// Runs the guard first. ALLOWED shows the quit dialog. In the trusted SIC case the method
    /// waits up to 10 seconds for the deep-link callback. If none arrives, exit is abandoned and,
    /// when the current view is the certificate view, its trusted SIC flow is returned to
    /// management. If the callback arrives, the app quits without a form.
    /// </summary>
    [RelayCommand]
    public async Task ExitApplication()
    {
        try
        {
            GPAGUIEnum.ApplicationGuardResult guardResult = await GPAApplicationActionGuardService.Instance.CanExecuteAsync(GPAGUIEnum.ApplicationAction.EXIT_APPLICATION, _navigationService);

            switch (guardResult)
            {
                case GPAGUIEnum.ApplicationGuardResult.BLOCKED:
                    break;

                case GPAGUIEnum.ApplicationGuardResult.ALLOWED:
                    ShowNormalExitDialog();
                    break;

                case GPAGUIEnum.ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC:
                {
                    Logger.Debug($"WAIT TRUSTED SIC DEEPLINK CALLBACK BEFORE EXIT");

                    // TimeSpan.FromSeconds(10) gives the callback 10 seconds; false means it did
                    // not arrive in that time.
                    bool callbackReceived = await GPADeepLinkService.WaitTrustedSICExitCallbackAsync(TimeSpan.FromSeconds(10));

                    if (!callbackReceived)
                    {
                        Logger.Debug($"EXIT APPLICATION ABORTED - TRUSTED SIC DEEPLINK CALLBACK NOT RECEIVED");

                        GPABaseViewModel? currentViewModel = GPAMainViewModel.SharedCurrentViewModel;

                        if (currentViewModel is GPAMainCertViewModel certVM)
                        {
                            await certVM.ReturnTrustedSICToManagementAsync();
                        }

                        break;
                    }

                    Logger.Debug($"TRUSTED SIC DEEPLINK CALLBACK RECEIVED - CONTINUE EXIT APPLICATION");
                    await ExitApplicationWithoutConfirmAsync();

                    break;
                }
            }
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Turns the system watcher off only if system mode was on, so it stops replacing the fixed
    /// theme. It then applies dark and sets the flags so only IsDarkTheme is true.
    /// </summary>
    [RelayCommand]
    public void DarkAppearance()
    {
        if (IsSystemTheme) GPAThemeManagerService.DisableSystemThemeWatcher();
        GPAThemeManagerService.SetDarkTheme();
        IsDarkTheme = true;
        IsLightTheme = false;
        IsSystemTheme = false;
    }

    /// <summary>
    /// Mirror of DarkAppearance for the light theme.
    /// </summary>
    [RelayCommand]
    public void LightAppearance()
    {
        if (IsSystemTheme) GPAThemeManagerService.DisableSystemThemeWatcher();
        GPAThemeManagerService.SetLightTheme();
        IsDarkTheme = false;
        IsLightTheme = true;
        IsSystemTheme = false;
    }

    [RelayCommand]
    public void SystemAppearance()
    {
        // The watcher applies the system's theme now and follows its later changes.
        GPAThemeManagerService.EnableSystemThemeWatcher();
        IsDarkTheme = false;
        IsLightTheme = false;
        IsSystemTheme = true;
    }

    /// <summary>
    /// The parameter is declared nullable but is passed on with the null-forgiving operator, so a
    /// null value reaches the language service unchanged. SelectedLanguage updates the menu's check
    /// mark.
    /// </summary>
    [RelayCommand]
    public void ChangeLanguage(string? cultureCode)
    {
        GPALanguageService.Instance.ChangeLanguage(cultureCode!);
        SelectedLanguage = cultureCode!;
    }

    [RelayCommand]
    public void SampleInfoBalloon()
    {
    }

    /// <summary>
    /// Goes through ShowCustomBalloon, so it waits behind any balloon call in progress. No title or
    /// wait time is set, so the model's defaults apply.
    /// </summary>
    [RelayCommand]
    public async Task SampleWarnBalloon()
    {
        await ShowCustomBalloon(new GPASystemTrayDataModel()
        {
            BalloonMessage = "This is a system notification displayed in the system tray",
            BalloonType = BalloonIcon.Warning
        });
    }

    [RelayCommand]
    public async Task SampleSuccessBalloon()
    {
        await ShowCustomBalloon(new GPASystemTrayDataModel()
        {
            BalloonMessage = "This is a system notification displayed in the system tray",
            BalloonType = BalloonIcon.Info
        });
    }

    [RelayCommand]
    public async Task SampleErrorBalloon()
    {
        await ShowCustomBalloon(new GPASystemTrayDataModel
        {
            BalloonMessage = "This is a system notification displayed in the system tray",
            BalloonType = BalloonIcon.Error
        });
    }

    /// <summary>
    /// Builds two sample invitations and shows them in the invitation dialog owned by the main
    /// window.
    /// </summary>
    [RelayCommand]
    public void SampleEnterpriseInvitation()
    {
        try
        {
            GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.ENTERPRISE_INVITATION);
            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = viewModel,
                Owner = System.Windows.Application.Current.MainWindow
            };

            GPADialogAuthharedDataModel sharedData = new GPADialogAuthharedDataModel() 
            { 
                EnterpriseInvitations = new ObservableCollection<GPAEnterpriseInvitationModel>() 
                { 
                    new GPAEnterpriseInvitationModel() { CompanyName = "EXAMPLE ENTERPRISE ONE", EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.ADMIN, InvitedBy = "admin@invites.example" },
                    new GPAEnterpriseInvitationModel() { CompanyName = "CÔNG TY TNHH XXX", EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER, InvitedBy = "user@invites.example", },
                } 
            };

            // With exactly one invitation, the close button is hidden and that invitation is
            // preselected with its check mark. With the two built here, the close button is shown
            // and nothing is preselected.
            if (sharedData.EnterpriseInvitations.Count == 1)
            {
                generalDialog.TitleBar.ShowClose = false;
                sharedData.SelectedEnterpriseInvitation = sharedData.EnterpriseInvitations.FirstOrDefault();
                if (sharedData.SelectedEnterpriseInvitation is null) return;
                sharedData.SelectedEnterpriseInvitation.IsShowCheckMarkSelectedInvitation = true;
            }
            else generalDialog.TitleBar.ShowClose = true;

            GPAEnterpriseInvitationViewModel subDialogViewModel = new GPAEnterpriseInvitationViewModel(_navigationService, sharedData)
            {
                CloseAction = () => generalDialog.Close()
            };

            viewModel.NavigateToDialog(subDialogViewModel);
            generalDialog.ShowDialog();
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    [RelayCommand]
    public void SampleByNewPlan()
    {
        try
        {
        } 
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Loads the VCSP config and logs its certStorage as indented JSON. A load error is logged and
    /// the method returns.
    /// </summary>
    [RelayCommand]
    public void DevTest()
    {
        try
        {
            VcspUtils.Config? config = null;

            try 
            { 
                config = GPAVCSPHelper.Instance.LoadConfig(); 
                // A null certStorage is replaced by a plain object, which Newtonsoft writes as {}.
                if (config != null) Logger.Debug(JsonConvert.SerializeObject(config.certStorage ?? new object(), Newtonsoft.Json.Formatting.Indented));
            }
            catch (Exception ex) 
            { 
                Logger.Error(ex); 
                return; 
            }
        } 
        finally
        {

        }
    }

    #endregion

    #region CALLBACK

    /// <summary>
    /// Runs for theme events and once from the constructor with the current theme. Each flag is set
    /// by equality with the reported theme.
    /// </summary>
    private void OnThemeKindChanged(GPAGUIEnum.ThemeKind theme)
    {
        IsDarkTheme = theme == GPAGUIEnum.ThemeKind.DARK;
        IsLightTheme = theme == GPAGUIEnum.ThemeKind.LIGHT;
        IsSystemTheme = theme == GPAGUIEnum.ThemeKind.SYSTEM;
    }

    private void OnCultureNameChanged(string cultureName)
    {
        SelectedLanguage = cultureName;
    }

    /// <summary>
    /// Handles only APP_IS_RUNNING, and only logs a warning for it. Every other message type is
    /// ignored.
    /// </summary>
    public void Receive(GPAMessageViewModelService messageViewModelService)
    {
        switch (messageViewModelService.MessageType)
        {
            case GPAMVVMEnum.MessageType.APP_IS_RUNNING:

                Logger.Warn($"[{GPAMVVMEnum.MessageType.APP_IS_RUNNING}]");
                break;
        }
    }

    #endregion

    /// <summary>
    /// Runs an accept loop on the thread pool. Each pass creates an inbound, message-mode,
    /// asynchronous server instance, waits for a client, and hands the connection to its own task
    /// so the loop can open the next instance at once. Cancellation during the wait throws
    /// OperationCanceledException, which ends the loop. Other errors are logged and the loop goes
    /// round again.
    /// </summary>
    private void StartPipeServer()
    {
        _pipeServerToken = new CancellationTokenSource();
        CancellationToken token = _pipeServerToken.Token;

        Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // 5 is the maximum number of server instances that may exist at once for this
                    // name. Creating one beyond that throws an IOException, which is logged by the
                    // outer catch.
                    NamedPipeServerStream server = new(
                        PIPE_NAME,
                        PipeDirection.In,
                        5,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous);

                    await server.WaitForConnectionAsync(token);

                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // Disposing in the handler closes this connection's pipe once its
                            // single message has been dealt with.
                            using (server)
                            {
                                using StreamReader reader = new(server, Encoding.UTF8);

                                // Reads one line only, which matches the client writing a single
                                // line per connection.
                                string? message = await reader.ReadLineAsync();

                                // The line is compared with the enum member's name text. Null (a
                                // client that closed without writing) or any other text is
                                // ignored.
                                switch (message)
                                {
                                    case nameof(GPAMVVMEnum.MessageType.APP_IS_RUNNING):

                                        Logger.Warn($"[{message}]");

                                        // The handler runs on a pool thread, so the focus call is
                                        // marshalled to the UI thread with Invoke, which waits
                                        // until it has run.
                                        System.Windows.Application.Current.Dispatcher.Invoke(() => { GPAHelper.WindowFocus(fromSystemTray: true); });
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }, token);
    }

    /// <summary>
    /// Cancelling makes the pending WaitForConnectionAsync throw, which breaks the accept loop.
    /// Clearing the field makes a second call do nothing.
    /// </summary>
    public static void StopPipeServer()
    {
        _pipeServerToken?.Cancel();
        _pipeServerToken = null;
    }

    /// <summary>
    /// Connects to the local machine (".") with a 100 ms timeout. It returns true once the line is
    /// written and false on any exception, including when no server accepts within 100 ms. Sending
    /// "APP_IS_RUNNING" is what makes the receiving side focus its window.
    /// </summary>
    public static bool SendIPCMessageToMainProcess(string message)
    {
        try
        {
            using NamedPipeClientStream client = new NamedPipeClientStream(
                ".",
                PIPE_NAME,
                PipeDirection.Out);

            client.Connect(timeout: 100);

            using StreamWriter writer = new(client, Encoding.UTF8)
            {
                AutoFlush = true
            };

            // WriteLine adds the line ending that the server's ReadLineAsync waits for, and
            // AutoFlush sends it straight away.
            writer.WriteLine(message);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Looks up the localized already-running text and shows it as a warning balloon on the shared
    /// tray instance rather than this one. Nothing is shown when there is no shared instance.
    /// </summary>
    private void ShowAlreadyRunningNotify()
    {
        try
        {
            string? message = GPALanguageService.Instance.GetValue(GPALanguagesConstants.KEY_APP_IS_RUNNING);

            GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(new GPASystemTrayDataModel()
            {
                BalloonMessage = message,
                BalloonType = BalloonIcon.Warning,
            });
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    
    /// <summary>
    /// Shows or hides About, Dashboard and Check for update together. Logout visibility is not
    /// touched.
    /// </summary>
    public void VisibilityHandleForCheckUpdate(bool isVisibility)
    {
        try
        {
            IsShowAbout = isVisibility;
            IsShowDashboard = isVisibility;
            IsShowCheckForUdpate = isVisibility;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Check and return Trusted SIC flow to Management Certificate
    /// </summary>
    private async Task ReturnTrustedSICToManagementIfNeededAsync()
    {
        // Does nothing unless the current view model is the certificate view model.
        GPABaseViewModel? currentViewModel = GPAMainViewModel.SharedCurrentViewModel;

        if (currentViewModel is GPAMainCertViewModel certVM)
        {
            await certVM.ReturnTrustedSICToManagementAsync();
        }
    }

    /// <summary>
    /// Execute exit application without confirmation
    /// </summary>
    /// <returns>True if exit application is successful, false otherwise</returns>
    private async Task<bool> ExitApplicationWithoutConfirmAsync()
    {
        // A new quit view model runs the quit without a dialog, and its bool result is returned to
        // the caller.
        GPAQuitAppViewModel quitVM = new GPAQuitAppViewModel(_navigationService);
        return await quitVM.ExecuteQuitWithoutFormAsync();
    }

    /// <summary>
    /// Show normal exit dialog
    /// </summary>    
    private void ShowNormalExitDialog()
    {
        // Same topmost quit dialog as ExitApplicationBak, but without capturing a close result.
        GPADialogActionCertSharedDataModel certSharedData = new GPADialogActionCertSharedDataModel()
        {
            DialogTitle = "GoPaperless Agent"
        };

        GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(certSharedData, _navigationService, GPAGUIEnum.DialogAction.NONE)
        {
            DialogModelBase = { WindowTitle = certSharedData.DialogTitle }
        };

        GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
        {
            DataContext = viewModel,
            Owner = System.Windows.Application.Current.MainWindow,
            Topmost = true
        };

        GPAQuitAppViewModel subDialogViewModel = new GPAQuitAppViewModel(_navigationService)
        {
            CloseAction = () => generalDialog.Close()
        };

        viewModel.NavigateToDialog(subDialogViewModel);
        generalDialog.ShowDialog();
    }

    /// <summary>
    /// Show normal logout dialog (existing logic)
    /// </summary>  
    private void ShowNormalLogoutDialog()
    {
        // Same flow as Logout: the result stays NONE unless the dialog reports one, and only
        // CONFIRM sends LOGOUT_BY_SYSTEM_TRAY.
        GPADialogActionCertSharedDataModel certSharedData = new GPADialogActionCertSharedDataModel()
        {
            DialogTitle = "GoPaperless Agent"
        };

        GPAMainDigalogViewModel viewModel = new GPAMainDigalogViewModel(certSharedData, _navigationService, GPAGUIEnum.DialogAction.NONE)
        {
            DialogModelBase = { WindowTitle = certSharedData.DialogTitle }
        };

        GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
        {
            DataContext = viewModel,
            Owner = System.Windows.Application.Current.MainWindow
        };

        GPAGUIEnum.DialogResultType? dialogResultType = GPAGUIEnum.DialogResultType.NONE;

        GPAMainLogoutViewModel subDialogViewModel = new GPAMainLogoutViewModel(_navigationService, AuthSharedDataModel ?? new GPAAuthSharedDataModel())
        {
            CloseAction = () => generalDialog.Close(),
            OnCloseResult = (r) => { dialogResultType = r; },
            IsLogoutBySystemTray = true,
        };

        viewModel.NavigateToDialog(subDialogViewModel);
        generalDialog.ShowDialog();

        if (dialogResultType == GPAGUIEnum.DialogResultType.CONFIRM)
        {
            WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.LOGOUT_BY_SYSTEM_TRAY, new object()));
        }
    }

    /// <summary>
    /// Execute logout without showing confirmation dialog
    /// </summary>
    /// <returns>True if logout is successful, false otherwise</returns>
    private async Task<bool> LogoutWithoutConfirmAsync() 
    {   
        // Unlike the dialog path, which falls back to an empty model, this returns false without
        // logging out when no auth data is set.
        if (AuthSharedDataModel == null) return false;

        GPAMainLogoutViewModel logoutVM = new GPAMainLogoutViewModel(_navigationService, AuthSharedDataModel)
        {
            IsLogoutBySystemTray = true,
        };

        return await logoutVM.ExecuteLogoutWithoutFormAsync();
    }
}
