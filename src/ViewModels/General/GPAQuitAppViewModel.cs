/*
 * Shuts the application down, either from the quit dialog or without showing it. Quit and
 * ExecuteQuitWithoutFormAsync both run QuitCoreAsync, which works in a fixed order: an exit guard
 * that can veto, certificate unregistration, a server logout when online, saving ini state,
 * deleting a leftover installer, stopping the WebSocket server, closing processes and shutting
 * down WPF. CloseAction and OnCloseResult are callbacks set from outside, and each is invoked only
 * when set. QuitBak runs the same teardown with no guard check and no main-window release.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Configurations.OAuth;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System.Diagnostics;
using System.IO;
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.General;

public partial class GPAQuitAppViewModel : GPABaseDialogViewModel
{
    #region Services
    private readonly GPANavigationService _navigationService;
    #endregion

    #region Properties 
    /// <summary>
    /// Closes the hosting dialog when invoked; Quit calls it before teardown starts, so the dialog
    /// is gone even if exit is later blocked.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// Only Cancel reports a result through this callback; the quit paths never invoke it.
    /// </summary>
    public Action<DialogResultType>? OnCloseResult { set; get; }

    [ObservableProperty]
    private string usernameInput;
    #endregion

    #region Loggers
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAQuitAppViewModel)));
    #endregion


    #region Constructors
    public GPAQuitAppViewModel(GPANavigationService navigationService)
    {
        this._navigationService = navigationService;
    }
    #endregion

    #region Commands
    /// <summary>
    /// With AllowConcurrentExecutions set to false, the generated command stays disabled while a
    /// run is in progress, so repeated clicks cannot start a second teardown.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task QuitBak()
    {
        try
        {
            this.CloseAction?.Invoke();

            GPAVCSPHelper.Instance.UnregisterCertFromStore();

            // Logout is attempted only when online; offline, shutdown continues and the stored
            // session is left untouched.
            if (await GPAHelper.HasInternetAsync(false, 1))
            {
                string refreshTokenFormWinCredentials = GPACredentialManagerService.Instance.ReadString("GoPaperless.Agent.Session") ?? string.Empty;
                // A server logout needs two things: the session entry in the credential manager
                // and the refresh token in the loaded config must both be non-empty. If either is
                // missing, no logout call is made.
                if (!string.IsNullOrEmpty(refreshTokenFormWinCredentials))
                {
                    string? refreshToken = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken;

                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        await GPAOAuth2ReceiverV2.Instance.LogoutAsync(true, false);
                    }
                }
                else
                {
                    this.Logger.Debug($"NO NEED LOGOUT");
                }
            }

            //  UPDATE FILE INI CHO LẦN MỞ APP
            await GPAIniService.Instance.SaveWaitForQuitAppAsync();
            //  XÓA BỎ CÁC FILE CÀI ĐẶT KHÔNG THÀNH CÔNG
            GPAUpdateAppHelper.Instance.DeleteDownloadedFile(Path.Combine(GPAConstants.TEMP_PATH_APP, "GoPaperlessAgentInstaller.exe") ?? "");
            // STOP WEBSSOCKET SERVER
            WebSocket.Server.GPAWebsocketServer.Instance.Stop();
            //  Close all process
            GPAHelper.CloseAllProcess();
            //  Quit window
            System.Windows.Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task Quit()
    {
        try
        {
            this.CloseAction?.Invoke();
            // The boolean result is discarded here, so a blocked exit leaves the app running with
            // the dialog already closed.
            await this.QuitCoreAsync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    [RelayCommand]
    public void Cancel()
    {
        // CANCEL is reported before CloseAction runs.
        this.OnCloseResult?.Invoke(DialogResultType.CANCEL);
        this.CloseAction?.Invoke();
    }

    /// <summary>
    /// Quits without the dialog and returns QuitCoreAsync's result: false if the guard blocks or
    /// any step throws, true once Shutdown has been requested.
    /// </summary>
    public async Task<bool> ExecuteQuitWithoutFormAsync()
    {
        return await this.QuitCoreAsync();
    }

    private async Task<bool> QuitCoreAsync()
    {
        try
        {
            // Nothing has been torn down yet at this point, so a veto leaves the application fully
            // intact.
            bool canExit = await GPAApplicationActionGuardService.Instance.PrepareApplicationExitAsync();
            if (!canExit)
            {
                this.Logger.Debug("QUIT APPLICATION BLOCKED BY TRUSTED SIC");
                return false;
            }

            // This runs after the guard, so a blocked exit keeps the certificate registered.
            GPAVCSPHelper.Instance.UnregisterCertFromStore();

            if (await GPAHelper.HasInternetAsync(false, 1))
            {
                string refreshToken = GPACredentialManagerService.Instance.ReadString("GoPaperless.Agent.Session") ?? string.Empty;

                if (!string.IsNullOrEmpty(refreshToken))
                {
                    string? refreshTokenConfig = GPAVCSPHelper.Instance.LoadConfig()?.restAPI?.refreshToken;

                    if (!string.IsNullOrEmpty(refreshTokenConfig))
                    {
                        await GPAOAuth2ReceiverV2.Instance.LogoutAsync(true, false);
                    }
                }
                else
                {
                    this.Logger.Debug($"NO NEED LOGOUT");
                }
            }

            //  UPDATE FILE INI CHO LẦN MỞ APP
            await GPAIniService.Instance.SaveWaitForQuitAppAsync();
            //  XÓA BỎ CÁC FILE CÀI ĐẶT KHÔNG THÀNH CÔNG
            GPAUpdateAppHelper.Instance.DeleteDownloadedFile(Path.Combine(GPAConstants.TEMP_PATH_APP, "GoPaperlessAgentInstaller.exe"));
            // STOP WEBSSOCKET SERVER
            WebSocket.Server.GPAWebsocketServer.Instance.Stop();
            //  Close all process
            GPAHelper.CloseAllProcess();
            // The pattern match skips the call when MainWindow is null or is not a MainWindow. The
            // window is told to allow exit before Shutdown is requested.
            if (System.Windows.Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.AllowApplicationExit();
            }
            //  Quit window
            System.Windows.Application.Current.Shutdown();
            return true;
        }
        catch (Exception ex)
        {
            // Steps already completed before the exception stay done; the caller only sees false.
            Logger.Error(ex);
            return false;
        }
    }
    #endregion
}
