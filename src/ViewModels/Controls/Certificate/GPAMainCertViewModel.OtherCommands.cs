/*
 * Partial of the main certificate view model that holds its navigation and utility commands:
 * opening certificate folders, switching to the Getway, TrustedSIC, settings, notifications and
 * plan-and-billing pages, signing follow-up, pane toggling and logout. Most navigation commands
 * follow the same path: check connectivity or the account's role, build a URL from
 * FullUrlAuthSharedDataModel plus a GPAUrlConstant path, store it in GetwayUrl, TrustedSICUrl or a
 * static field on GPAMainLoaderViewModel, select the matching NaviItems entry, set DisplayState,
 * record "CurrentPage" in GPASharedDataModel, then invoke a navigation delegate. Pay-as-you-sign
 * accounts are stopped by a dialog or sent back to menu item 1. IsPaneOpen drives the balance and
 * remaining-day flags. Its value at the moment a URL is built is also appended to that URL as
 * isPaneOpen.
 */
#pragma warning disable CS8618
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Functions.Paperless.GetPdfSplittedInfoRequest;
using ValleVia.Functions.Paperless.SigningBatchSigningSend;
using ValleVia.Services;
using Hardcodet.Wpf.TaskbarNotification;
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Constants;
using ValleVia.ContextHelpers;
using ValleVia.Enums;
using ValleVia.Functions.Paperless.GetCertificateRenewalInfoRequest;
using ValleVia.Functions.Paperless.GetPdfSplittedRequest;
using ValleVia.Functions.Paperless.GetValidityTimestampRequest;
using ValleVia.Functions.Paperless.SigningSend;
using ValleVia.Functions.Paperless.SigningSendSave;
using ValleVia.Functions.Paperless.SigningSign;
using ValleVia.Functions.Paperless.SigningValidateCanSignStatus;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Managers;
using ValleVia.Models.Auth;
using ValleVia.Models.Certificate;
using ValleVia.Models.Main;
using ValleVia.Models.Services.Localization;
using ValleVia.Utils;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.TrustedSIC;
using ValleVia.ViewModels.Controls.Webview2;
using ValleVia.ViewModels.DataModels.Credential;
using Microsoft.Extensions.DependencyInjection;
using NameParser;
using Newtonsoft.Json;
using NotifyIconWpf;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using ValroZoFileManager.MessagePipes;
using ValleVia.Messages.Certificate;
using ValleVia.Models.Db;
using ValleVia.ViewModels.Controls.Main;
using ValroZo.Helpers.Services.CheckInternetConnection;
using ValleVia.ViewModels.Controls.Loader;
using ValleVia.ViewModels.Controls.TrustedSICGuard;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPAMainCertViewModel : GPABaseViewModel,
    IRecipient<GPAMessageViewModelService>,
    GPAITrustedSICGuardContext
{
    [ObservableProperty] public GPABaseViewModel? _fullScreenViewModel;
    [ObservableProperty] public bool _isShowingFullScreen;
    /// <summary>
    /// Set only by OnIsPaneOpenChanged here, together with the two remaining-day flags below.
    /// </summary>
    [ObservableProperty] public bool _isShowRemainingBalance;
    [ObservableProperty] public bool _isShowRemainingDay;
    [ObservableProperty] public bool _isShowRemainingDayValueWithPane;
    [ObservableProperty] public string _tooltipPlanAndSignatures;
    [ObservableProperty] public string _tooltipPlanOnlyBalance;
    [ObservableProperty] public string _tooltipNotifications;
    [ObservableProperty] public string _symbolIconNotifications;
    /// <summary>
    /// Set to true by every command that shows the Getway display state (Getway, Settings,
    /// NavigateSettings, Notifications and both plan-and-billing commands), and back to false only
    /// by Cancel.
    /// </summary>
    [ObservableProperty] public bool _isVisibilityNaviItemGetway;
    
    /// <summary>
    /// Holds the last URL built by Getway, Settings, NavigateSettings or Notifications, always with
    /// "&amp;isPaneOpen=" and the pane state appended. Cancel does not clear it.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    public string? _getwayUrl;

    [ObservableProperty] public bool _isVisibilityNaviItemTrustedSIC;

    /// <summary>
    /// Set only by TrustedSIC, again with the pane state captured when the command ran.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    public string? _trustedSICUrl;

    /// <summary>
    /// Runs after IsPaneOpen changes, including through TogglePane. Personal pay-as-you-sign
    /// accounts, and enterprise pay-as-you-sign accounts whose user type is OWNER, USER or ADMIN,
    /// see only the balance, and only while the pane is open. Every other account, including a null
    /// CurrentAccount, gets the remaining-day flags, exactly one of which is true. Opening the pane
    /// gives IsShowRemainingDay true and WithPane false; closing it gives the reverse.
    /// </summary>
    partial void OnIsPaneOpenChanged(bool value)
    {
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
    /// Repairs the certificate event log before opening the current user's folder at
    /// CERTIFICATE_DIRECTORY combined with GetCurrentUserCertInfo().
    /// </summary>
    [RelayCommand]
    private void DetailsCertificate()
    {
        Functions.ReadWindowsEventLog.ReadWindowsEventLog.RepairCertificateMintEvenLog();
        GPAHelper.OpenFolderUserCertificateWindowsExplorer(Path.Combine(
            BaseDirectoryConstant.CERTIFICATE_DIRECTORY,
            GPACertHelper.GetCurrentUserCertInfo()
        ));
    }

    /// <summary>
    /// The dialog is awaited only for pay-as-you-sign accounts, because &amp;&amp; short-circuits.
    /// If it returns false, the selection moves to menu item 1 and the certificate page is not
    /// shown. Other roles, and a null account, go straight to the navigation delegate.
    /// </summary>
    [RelayCommand]
    private async Task NavigateCertificate()
    {
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN }
            or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN})
            && !await _dialogManagerService.ShowMessageIsPAYGCertAyncVM())
        {
            SetSelectedMenuItemNavi(1);
            return;
            
        }
        
        NaviigateCertInformationViewModel?.Invoke();
    }

    /// <summary>
    /// Same event-log repair as DetailsCertificate, but opens the "history" subfolder under the
    /// user's certificate directory.
    /// </summary>
    [RelayCommand]
    private void HistorySigningCertificate()
    {
        Functions.ReadWindowsEventLog.ReadWindowsEventLog.RepairCertificateMintEvenLog();
        
        GPAHelper.OpenFolderUserCertificateHistoryWindowsExplorer(Path.Combine(
            BaseDirectoryConstant.CERTIFICATE_DIRECTORY,
            GPACertHelper.GetCurrentUserCertInfo(),
            "history"
        ));
    }

    [RelayCommand]
    private async Task NavigateHistorySigning()
    {
        
        // Same pay-as-you-sign confirmation gate as NavigateCertificate.
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN}
            or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN})
            && !await _dialogManagerService.ShowMessageIsPAYGCertAyncVM())
        {
            SetSelectedMenuItemNavi(1);
            return;
            
        }

        // The access token is appended right after the history constant, followed by "&key=" and
        // KeyStorage, so all three parts must be non-null for the URL to be complete.
        var fullUrlHistory = FullUrlAuthSharedDataModel! +
                             GPAUrlConstant.REACTFORM_STANDALONE_GET_USER_GC_IDENTITY_HISTORY + AuthSharedDataModel!.AccessToken +
                             "&key=" + AuthSharedDataModel!.KeyStorage;

        await this.NavigateStandalone(fullUrlHistory, GPAStandaloneEnum.MainHistoryCertViewModel );
    }

    /// <summary>
    /// Performs the same steps as HistorySigningCertificate under another command name.
    /// </summary>
    [RelayCommand]
    private void CertificateHistory()
    {
        Functions.ReadWindowsEventLog.ReadWindowsEventLog.RepairCertificateMintEvenLog();
        
        GPAHelper.OpenFolderUserCertificateHistoryWindowsExplorer(Path.Combine(
            BaseDirectoryConstant.CERTIFICATE_DIRECTORY,
            GPACertHelper.GetCurrentUserCertInfo(),
            "history"
        ));
    }

    /// <summary>
    /// Performs the same steps as NavigateHistorySigning, opening the MainHistoryCertViewModel
    /// standalone view.
    /// </summary>
    [RelayCommand]
    private async Task NavigateHistoryCert()
    {
        
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN}
            or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN})
            && !await _dialogManagerService.ShowMessageIsPAYGCertAyncVM())
        {
            SetSelectedMenuItemNavi(1);
            return;
            
        }

        var fullUrlHistory = FullUrlAuthSharedDataModel! +
                             GPAUrlConstant.REACTFORM_STANDALONE_GET_USER_GC_IDENTITY_HISTORY + AuthSharedDataModel!.AccessToken +
                             "&key=" + AuthSharedDataModel!.KeyStorage;

        await this.NavigateStandalone(fullUrlHistory, GPAStandaloneEnum.MainHistoryCertViewModel );
    }

    /// <summary>
    /// Returns after the no-internet dialog without changing any state. A non-null data argument is
    /// applied as a module selection before the URL is chosen.
    /// </summary>
    [RelayCommand]
    private async Task Getway(object data)
    {
        if (GPANetworkService.GetInstance().IsInternetConnected() == false)
        {
            await _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
            return;
        }

        this.Checkpoint();
        if (data!=null)
        {
            Functions.ModuleSelectionMenu.ApplyModuleSelection(FullUrlAuthSharedDataModel!, data);
        }

        // A cached tPIUrl is used as the Getway address, and NavigateBillingReloadLoad is raised
        // with this view model first. Only when tPIUrl is null is a default URL built with
        // FullUrlFormBase64("0").
        if (GPAMainLoaderViewModel.tPIUrl != null)
        {
            this.Checkpoint();
            NavigateBillingReloadLoad?.Invoke(this);
        }

        this.Checkpoint();
        var fullUrlGetway = GPAMainLoaderViewModel.tPIUrl;
        if (GPAMainLoaderViewModel.tPIUrl == null)
        {
            this.Checkpoint();
            fullUrlGetway = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_GETWAY_INFO +
                            FullUrlAuthSharedDataModel!.FullUrlFormBase64("0");
            this.Checkpoint();
        }

        IsVisibilityNaviItemGetway = true;
        // The bool is concatenated with its ToString form. For example, an open pane gives
        // "...&isPaneOpen=True".
        GetwayUrl = fullUrlGetway+"&isPaneOpen="+IsPaneOpen;
        

        // First() throws InvalidOperationException if NaviItems has no item targeting
        // GPAMainGetwayViewModel, which would stop the command before the display state changes.
        SelectedMenuItem = NaviItems.First(item => item.TargetPageType == typeof(GPAMainGetwayViewModel));
        DisplayState = GPAEnum.DisplayState.Getway;
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainGetwayViewModel));

        // Leaving PDF selection mode and resetting its data means a half-finished PDF pick is
        // discarded when the Getway page opens.
        GPASharedDataModel.IsSelectingPdf = false;
        GPASharedDataModel.ResetDataSelectPdfViewModel();

        // Invoked last so the page sees GetwayUrl, the selected item and DisplayState already set.
        NaviGetwayViewModel?.Invoke();
    }

    [RelayCommand]
    private async Task GuardedGetway(object? data)
    {
        // Runs Getway only when GuardedTrustedSIC() returns true. A null data value is allowed
        // through because Getway skips module selection for null.
        if (GuardedTrustedSIC())
        {
            await Getway(data!);
        }
    }

    /// <summary>
    /// Does nothing when ServiceProvider is null or the message service cannot be resolved. The
    /// task returned by SendToViewModelAsync is not awaited, so the caller continues at once.
    /// </summary>
    private void SendSignPdfSplitted(string str)
    {
        if (ServiceProvider != null)
            ServiceProvider.GetService<GPAMessageViewModelService>()?.SendToViewModelAsync(
                new SignPdfSplittedWebViewModel(str));
    }

    [RelayCommand]
    private async Task TrustedSIC(object data)
    {
        if (GPANetworkService.GetInstance().IsInternetConnected() == false)
        {
            await _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
            return;
        }

        // Checked after the connectivity test, so the no-internet dialog takes precedence over
        // this exception.
        if (AuthSharedDataModel!.CurrentAccount!.AccessToken == null) throw new ArgumentNullException();

        this.Checkpoint();
        // The form argument is chosen by the data value: "" gives "3", "Pdfs" gives "28", and any
        // other value gives "".
        var fullUrlTrustedSIC = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_TRUSTEDSIC_INFO +
                                FullUrlAuthSharedDataModel!.FullUrlFormBase64(
                                    data is "" ? "3" : data is "Pdfs" ? "28" : ""
                                )+"&isPaneOpen="+IsPaneOpen;
        this.Checkpoint();
        IsVisibilityNaviItemTrustedSIC = true;
        TrustedSICUrl = fullUrlTrustedSIC;
        
        SelectedMenuItem = NaviItems.First(item => item.TargetPageType == typeof(GPAMainTrustedSICViewModel));
        DisplayState = GPAEnum.DisplayState.TrustedSIC;
        
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainTrustedSICViewModel));
        // An empty string opens the TrustedSIC page through its delegate. Any other value, for
        // example "Pdfs", is forwarded as a SignPdfSplittedWebViewModel message instead, and the
        // delegate is not invoked.
        if (data is "")
        {
            NaviTrustedSICViewModel?.Invoke();
        }
        else
        {
            this.SendSignPdfSplitted(Convert.ToString(data));
        }
    }

    [RelayCommand]
    private async Task TrustedSICSignInfo()
    {
        // The guard tests CurrentAccount.AccessToken, while the URL below appends
        // AuthSharedDataModel.AccessToken as the access_token parameter.
        if (AuthSharedDataModel!.CurrentAccount!.AccessToken == null) throw new ArgumentNullException();

        var fullUrlSignInfo = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_UNFINISHED_SIGN_INFO +
                                FullUrlAuthSharedDataModel!.FullUrlFormBase64("1") + "&access_token=" +
                                AuthSharedDataModel!.AccessToken;

        await this.NavigateStandalone(fullUrlSignInfo,GPAStandaloneEnum.SignInfoViewModel );
    }

    [RelayCommand]
    private async Task TrustedSICSignWaiting()
    {
        // Uses the offline token from GPALoginHelper instead of the account's access token, and
        // performs no connectivity check.
        var fullUrlTrustedSICWaitingSign = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_WAITING_DOCUMENT_SIGN +
                                           GPALoginHelper.GetOfflineToken();

        await this.NavigateStandalone(fullUrlTrustedSICWaitingSign,GPAStandaloneEnum.SignWaitingDocViewModel );
    }

    /// <summary>
    /// Each switch is preceded by a 3-second delay, and a move with type 1 or 2 adds a third, so
    /// the success path waits at least 9 seconds before generating the final document. An unlisted
    /// speed type throws after the first delay, before the move type is read.
    /// </summary>
    [RelayCommand]
    private async Task TrustedSICSignResult(GPATrustedSICSignResultViewModel requestSignResult)
    {
        await Task.Delay(3000);
        switch (requestSignResult.SignWaiting.PaperlessSpeedTypeId)
        {
            case 1:
                break;
            case 3:
                // Only speed type 3 triggers the trial-signature check. Type 1 passes through
                // unchanged.
                AuthSharedDataModel!.CheckEventUseTrialSignature();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        await Task.Delay(3000);
        switch (requestSignResult.SignWaiting.PaperlessMoveCertinfoTypeId)
        {
            case 1:
            case 2:
                requestSignResult.StatusCertInfoMove = true;
                await Task.Delay(3000);
                await Execute();
                break;
            // Move type 3 marks the result as failed with error code "-122" and skips document
            // generation.
            case 3:
                requestSignResult.StatusCertInfoMove = false;
                requestSignResult.MessageError2 = "Move certinfo failed!";
                requestSignResult.ErrorCode2 = "-122";
                requestSignResult.SignFilesResult = false;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Local function so the callback can capture requestSignResult and write back onto it and
        // onto LinkResentGetPdfSplit.
        async Task Execute()
        {
            await requestSignResult.SignWaiting.GenerateDocumentFinal(async file =>
            {
                try
                {
                    // Only an existing, non-empty file marks success. A missing or zero-length
                    // file leaves the result fields as they were.
                    if (File.Exists(file) && new FileInfo(file).Length > 0)
                    {
                        requestSignResult.IsReweight = false;
                        requestSignResult.SignFilesResult = true;
                        // Rewrites the API URL into a reader URL. For example,
                        // ".../api/mobile/paperlessspeed/a=1&typeView=selectfile" becomes
                        // ".../Reader/ReaderWithSecureToken?a=1".
                        var fullUrl = requestSignResult.SignWaiting.FullUrlApi!
                        .Replace("api/mobile/paperlessspeed/","Reader/ReaderWithSecureToken?")
                            .Replace("&typeView=selectfile", "");

                        GPAStandaloneSignDocumentHelper.RenderAlnoVikFileConvertService(file, fullUrl);

                        // Stored only after the file has been rendered, so a throw from the render
                        // leaves the previous link in place.
                        LinkResentGetPdfSplit = fullUrl;
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
            });
        }
    }
    
    [RelayCommand]
    private void TogglePane()
    {
        // Flipping the property runs OnIsPaneOpenChanged, which updates the balance and
        // remaining-day flags.
        IsPaneOpen = !IsPaneOpen;
    }
    
    [RelayCommand]
    private void ConfirmLogout()
    {
        // Only broadcasts the request through the default weak-reference messenger. Any recipient
        // registered for GPAConfirmLogoutMessage handles the actual confirmation.
        WeakReferenceMessenger.Default.Send(new GPAConfirmLogoutMessage());
    }
    
    [RelayCommand]
    private async Task GuardedLogout()
    {
        // Logs out through ConfirmLogoutCommand only when GuardedTrustedSIC() allows it.
        if (GuardedTrustedSIC())
        {
            ConfirmLogoutCommand.Execute(null);
        }
    }

    [RelayCommand]
    private async void Settings()
    {
        if (GPANetworkService.GetInstance().IsInternetConnected() == false)
        {
            await _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
            return;
        }

        // Settings is loaded with FullUrlFormBase64("5") and shown inside the Getway display
        // state, which is why CurrentPage records GPAMainGetwayViewModel.
        var fullUrlSettings = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_SETTINGS +
                                FullUrlAuthSharedDataModel!.FullUrlFormBase64("5");

        IsVisibilityNaviItemGetway = true;
        GetwayUrl = fullUrlSettings+"&isPaneOpen="+IsPaneOpen;
        // OfType skips NaviItems entries that are not GPAMainNaviItem, so this selects the last
        // real menu item. Last() throws if there is none.
        SelectedMenuItem = NaviItems.OfType<GPAMainNaviItem>().Last();
        NaviSettingViewModel?.Invoke();
        DisplayState = GPAEnum.DisplayState.Getway;
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainGetwayViewModel));
    }

    /// <summary>
    /// Performs the same steps as Settings, but returns a Task that callers can await.
    /// </summary>
    [RelayCommand]
    private async Task NavigateSettings()
    {
        if (GPANetworkService.GetInstance().IsInternetConnected() == false)
        {
            await _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
            return;
        }
        
        var fullUrlSettings = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_SETTINGS +
                                FullUrlAuthSharedDataModel!.FullUrlFormBase64("5");

        IsVisibilityNaviItemGetway = true;
        GetwayUrl = fullUrlSettings+"&isPaneOpen="+IsPaneOpen;
        SelectedMenuItem = NaviItems.OfType<GPAMainNaviItem>().Last();
        NaviSettingViewModel?.Invoke();
        DisplayState = GPAEnum.DisplayState.Getway;
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainGetwayViewModel));
    }

    [RelayCommand]
    private async void PlanAndBilling()
    {
        // Personal pay-as-you-sign accounts, and enterprise pay-as-you-sign accounts of type
        // OWNER, USER or ADMIN, get the unsupported dialog and stop here. All other accounts
        // continue to PlanAndBillingV2.
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                    GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN }
                or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN, EnterpriseUserType: 
                    GPAAuthEnum.EnterpriseUserType.OWNER or GPAAuthEnum.EnterpriseUserType.USER or GPAAuthEnum.EnterpriseUserType.ADMIN  }))
        {
            await _dialogManagerService.ShowMessagePlanBillingUnsupportedAsyncVM();
            return;  
        }

        PlanAndBillingV2();
    }
    
    [RelayCommand]
    private void PlanAndBillingV2()
    {
        // When a debugger is attached, the web assets are read from a folder several levels above
        // the application base directory, under Web/plan-and-billing-v2/dist, instead of the
        // default AssetPath.
        if (Debugger.IsAttached)
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string parentDirectory = Directory.GetParent(basePath).Parent.Parent.Parent.Parent.FullName;
            
            GPAMainPlanAndBillingV2ViewModel.AssetPath = Path.Combine(parentDirectory, "Web", "plan-and-billing-v2", "dist");
        } 
        // The URL is built only once and cached in a static field. Later calls reuse it, along
        // with the offline token captured the first time.
        if(GPAMainLoaderViewModel.pABVUrl == null)
            GPAMainLoaderViewModel.pABVUrl = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_GET_PLAN_AND_BILLING_INFO_V2 +
                                GPALoginHelper.GetOfflineToken();
        
        IsVisibilityNaviItemGetway = true;
        SelectedMenuItem = NaviItems.First(item => item.TargetPageType == typeof(GPAMainPlanAndBillingV2ViewModel));
        NaviPlanAndBillingViewModel?.Invoke();
        DisplayState = GPAEnum.DisplayState.Getway;
        // Records GPAMainPlanAndBillingViewModel as the current page even though the selected item
        // targets the V2 view model.
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainPlanAndBillingViewModel)); 

    }

    /// <summary>
    /// Applies the same role gate as PlanAndBilling, then performs the same steps as
    /// PlanAndBillingV2.
    /// </summary>
    [RelayCommand]
    private async Task NavigatePlanAndBillingV2()
    {
        if (AuthSharedDataModel?.CurrentAccount is ({ UserRoleLevel: 
                    GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN }
                or { UserRoleLevel: GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN, EnterpriseUserType: 
                    GPAAuthEnum.EnterpriseUserType.OWNER or GPAAuthEnum.EnterpriseUserType.USER or GPAAuthEnum.EnterpriseUserType.ADMIN  }))
        {
            await _dialogManagerService.ShowMessagePlanBillingUnsupportedAsyncVM();
            return;  
        }
        
        if (Debugger.IsAttached)
        {
            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            string parentDirectory = Directory.GetParent(basePath).Parent.Parent.Parent.Parent.FullName;
            
            GPAMainPlanAndBillingV2ViewModel.AssetPath = Path.Combine(parentDirectory, "Web", "plan-and-billing-v2", "dist");
        } 
        if(GPAMainLoaderViewModel.pABVUrl == null)
            GPAMainLoaderViewModel.pABVUrl = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_GET_PLAN_AND_BILLING_INFO_V2 +
                                       GPALoginHelper.GetOfflineToken();
        
        IsVisibilityNaviItemGetway = true;
        SelectedMenuItem = NaviItems.First(item => item.TargetPageType == typeof(GPAMainPlanAndBillingV2ViewModel));
        NaviPlanAndBillingViewModel?.Invoke();
        DisplayState = GPAEnum.DisplayState.Getway;
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainPlanAndBillingViewModel));  
    }
    
    /// <summary>
    /// Returns to the first GPAMainNaviItem and the Main display state and hides the Getway item.
    /// GetwayUrl and the cached static URLs are kept.
    /// </summary>
    [RelayCommand]
    private async Task Cancel()
    {
        SelectedMenuItem = NaviItems.OfType<GPAMainNaviItem>().First();
        IsVisibilityNaviItemGetway = false;
        DisplayState = GPAEnum.DisplayState.Main;
    }

    [RelayCommand]
    private async void Notifications()
    {
        if (GPANetworkService.GetInstance().IsInternetConnected() == false)
        {
            await _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
            return;
        }
        
        // Notifications use form argument "50", but otherwise reuse the settings path: the last
        // menu item, NaviSettingViewModel and the Getway display state.
        var fullUrlSettings = FullUrlAuthSharedDataModel! + GPAUrlConstant.REACTFORM_NOTIFICATION+
                FullUrlAuthSharedDataModel!.FullUrlFormBase64("50"); 
        
        IsVisibilityNaviItemGetway = true;
        GetwayUrl = fullUrlSettings+"&isPaneOpen="+IsPaneOpen;
        SelectedMenuItem = NaviItems.OfType<GPAMainNaviItem>().Last();
        NaviSettingViewModel?.Invoke();
        DisplayState = GPAEnum.DisplayState.Getway;
        GPASharedDataModel.SetValue("CurrentPage", nameof(GPAMainGetwayViewModel));
    }

    [RelayCommand]
    private void SyncPlanQuota()
    {
        // Uses GPAHelper's connectivity check rather than GPANetworkService. The no-internet
        // dialog task is not awaited.
        if(GPAHelper.IsInternetConnected())
            GPALoginHelper.Instance.CheckTimeCounterSyncPlan();
        else _dialogManagerService.ShowMessageNoInternetConnectionAsyncVM();
    }
}
