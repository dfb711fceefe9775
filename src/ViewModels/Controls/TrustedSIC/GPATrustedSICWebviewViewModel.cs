/*
 * Hosts a signing and credential web page inside a shared WebView2 and turns the JSON messages the
 * page posts into actions on the main cert view model. A message is dropped unless its origin
 * matches the expected URL and the same text was not already accepted from that source within one
 * second. The message's action then selects the branch. A credential authorization result either
 * stores the returned value and starts waiting for the signature, or sends an error code back to
 * the pipe client and returns to the management screen. A successful credential issue reloads the
 * certificate list from two APIs. Language and theme changes reload the page and request a fresh
 * view URL for the current state. AttachWebViewAsync must run before any message can arrive, and
 * all per-session state lives in CertSharedDataModel.TrustedSICShareDataModel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using ValleVia.API.Object.Normal.TrustedSIC;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Windows;
using ValleVia.PipeServer.Handle.VCSP;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Text;
using static ValleVia.Enums.GPAHelperEnum;
using static ValleVia.Enums.GPAGUIEnum;
using static ValleVia.Enums.GPAMVVMEnum;
using static ValleVia.API.Object.Normal.TrustedSIC.GPATrustedSICWebviewActionDataObj;
using GPAAPIManagement = ValleVia.API.GPAAPIManagement;
using VcspUtils = ValleVia.VCSP.VcspUtils;

namespace ValleVia.ViewModels.Controls.TrustedSIC
{
    public partial class GPATrustedSICWebviewViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICWebviewViewModel)));
        public readonly GPANavigationService _navigationService;

        /// <summary>
        /// The generator turns this field into the CertSharedDataModel property. Its
        /// TrustedSICShareDataModel holds the current state, credential id, hash, pipe client id
        /// and request id that every handler below reads or writes.
        /// </summary>
        [ObservableProperty]
        public GPACertSharedDataModel? _certSharedDataModel; // request data model

        [ObservableProperty]
        private string? _webUrl = @"https://portal.example/en/";

        [ObservableProperty]
        private string? _lastUrl = string.Empty;

        [ObservableProperty]
        private bool _isVisibilityWV = true;

        /// <summary>
        /// Messages are processed only when this holds a GPAMainCertViewModel; any other value
        /// makes WebMessageReceived throw into its catch path.
        /// </summary>
        [ObservableProperty]
        private object? _parentViewMode;

        public Action CloseAction { get; set; }

        /// <summary>
        /// This field is read once, from the service singleton, when the object is created. Receive
        /// and the language and theme handlers use it, while AttachWebViewAsync works on the
        /// control it is passed.
        /// </summary>
        private WebView2 _webWiewTrustedSIC = GPAWebView2Service.Instance.WebViewTrustedSIC;
        /// <summary>
        /// Two identical messages from the same source count as one when they arrive no more than
        /// 1000 ms apart. For example, messages at 0 ms and 800 ms yield one dispatch; a third at
        /// 1200 ms is dispatched again.
        /// </summary>
        private static readonly TimeSpan WebMessageDuplicateWindow = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Maps a SHA-256 hex fingerprint of source plus message to the Stopwatch timestamp when
        /// that message was last let through. Access goes only through the lock below.
        /// </summary>
        private readonly Dictionary<string, long> _recentWebMessages = new Dictionary<string, long>();
        private readonly object _recentWebMessagesLock = new object();

        /// <summary>
        /// The views that bind this instance receive the shared WebView2 from GPAWebView2Service
        /// rather than a control of their own.
        /// </summary>
        public GPATrustedSICWebviewViewModel(
            GPANavigationService navigationService, GPACertSharedDataModel certSharedDataModel, string url, object parentViewModel)
        {
            this.IsActive = true;
            _navigationService = navigationService;
            this.CertSharedDataModel = certSharedDataModel;
            this.ParentViewMode = parentViewModel;

            // A null or empty url keeps the default WebUrl. Writing the backing field directly
            // bypasses the generated setter, so no change notification is raised.
            if (!string.IsNullOrEmpty(url))
            {
                this._webUrl = url;
            }

            // Both handlers act only when this instance is the main cert view model's current
            // screen, so other instances subscribed to the same events do nothing.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
        }

        /// <summary>
        /// This field is static and shared by all instances. It records which view model's handler
        /// is wired to the shared WebView, so attaching a new one can unhook the previous one and
        /// each page message reaches a single view model.
        /// </summary>
        private static GPATrustedSICWebviewViewModel? _attached;

        /// <summary>
        /// The RelayCommand attribute generates AttachWebViewCommand. Core initialisation is
        /// awaited before the handlers are touched. On failure the error is only logged, and the
        /// handler may then be left unwired.
        /// </summary>
        [RelayCommand]
        public async Task AttachWebViewAsync(WebView2 webView)
        {
            try
            {
                // INIT WEB
                await webView.EnsureCoreWebView2Async();

                // Removing this instance's own handler first makes repeated attaches harmless.
                // Without it, a second attach would add the handler twice and run it twice per
                // message.
                webView.WebMessageReceived -= WebMessageReceived;
                // The shared WebView answers only the newest view model attached to it.
                if (_attached != null) webView.WebMessageReceived -= _attached.WebMessageReceived;
                // This must be recorded after the previous instance is unhooked, or the next
                // attach would not know which handler to remove.
                _attached = this;
                webView.WebMessageReceived += WebMessageReceived;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Only LOGOUT has an effect here: it unhooks this instance's handler from the field-held
        /// WebView. _attached still refers to this instance, so a later attach simply removes a
        /// handler that is already gone.
        /// </summary>
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                // A signed-out session's view model lets go of the shared WebView, so the page's
                // results reach only the next session's view model.
                if (messageViewModelService.MessageType == MessageType.LOGOUT && _webWiewTrustedSIC != null)
                {
                    _webWiewTrustedSIC.WebMessageReceived -= WebMessageReceived;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return;
            }
        }

        /// <summary>
        /// This async void event handler catches everything so nothing escapes to the event source.
        /// For the two web states, it reloads the page, shows loading, waits one second, asks the
        /// API for a new view URL and navigates to it. A null response clears the URL. A failure
        /// clears it unless the refresh token expired, in which case the URL is left as it was.
        /// Success sets ViewUrl, or an empty string, and navigates.
        /// </summary>
        private async void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // The handler proceeds only when the main window shows the cert screen and that
                // screen's current content is this exact instance.
                GPABaseViewModel? sharedCurrentViewModel = GPAMainViewModel.SharedCurrentViewModel;
                if (sharedCurrentViewModel is GPAMainCertViewModel mainCertViewModel)
                {
                    if (ReferenceEquals(mainCertViewModel.CurrentScreenCert, this))
                    {
                        // Any other state, or missing shared data, matches no case and goes
                        // straight to finally.
                        switch (this.CertSharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState)
                        {
                            case TrustedSICCurrentState.WEBVIEW_MANAGEMENT:
                                {
                                    // The reload happens before the new URL is fetched. The page
                                    // is then replaced by Navigate only on success.
                                    _webWiewTrustedSIC?.Reload();

                                    await GPAHelper.ShowLoadingAsync();

                                    // A fixed one-second wait runs before the API call while the
                                    // loading indicator is up.
                                    await Task.Delay(1000);

                                    // HANDLE CALL API
                                    GPATrustedSICCreateViewManagementDataResp? respCreateManagementUrl
                                        = await GPAAPIManagement.TrustedSIC.Instance.CreateManagementUrlAysnc();

                                    if (respCreateManagementUrl == null)
                                    {
                                        mainCertViewModel.TrustedSICUrl = string.Empty;
                                        break;
                                    }

                                    if (!respCreateManagementUrl.IsSuccess)
                                    {
                                        // TIMEOUT TOKEN
                                        if (!respCreateManagementUrl.IsExpiredRefreshToken)
                                        {
                                            mainCertViewModel.TrustedSICUrl = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // SET IFRAME URL SDK
                                        mainCertViewModel.TrustedSICUrl = respCreateManagementUrl.ViewUrl ?? string.Empty;

                                        GPAWebView2Service.Instance.Navigate(_webWiewTrustedSIC, mainCertViewModel.TrustedSICUrl);
                                    }

                                    break;
                                }
                            // The authorize request is rebuilt from shared data: the credential
                            // id, "1" as the signature count, and a one-element hash array holding
                            // HashDataToBeSign with its algorithm OID. If the shared data is
                            // missing, the array holds a single null.
                            case TrustedSICCurrentState.WEBVIEW_AUTHORIZE:
                                {
                                    _webWiewTrustedSIC?.Reload();

                                    await GPAHelper.ShowLoadingAsync();

                                    await Task.Delay(1000);

                                    // HANDLE CALL API
                                    GPATrustedSICAuthorizeDataResp? respTrustedSICAuthorize
                                        = await GPAAPIManagement.TrustedSIC.Instance.CreateAuthorizeUrlAysnc(
                                            new GPATrustedSICAuthorizeDataReq()
                                            {
                                                CredentialId = CertSharedDataModel?.TrustedSICShareDataModel?.CredentialId,
                                                NumSignatures = 1.ToString(),
                                                DocumentDigests = new GPATrustedSICDocDigestsDataObj()
                                                {
                                                    Hashes = [CertSharedDataModel?.TrustedSICShareDataModel?.HashDataToBeSign],
                                                    HashAlgorithmOID = CertSharedDataModel?.TrustedSICShareDataModel?.HashAlorithmOID
                                                }
                                            }
                                        );

                                    if (respTrustedSICAuthorize == null)
                                    {
                                        mainCertViewModel.TrustedSICUrl = string.Empty;
                                        break;
                                    }

                                    // Same outcome rules as the management branch: an expired
                                    // refresh token keeps the current URL, and any other failure
                                    // clears it.
                                    if (!respTrustedSICAuthorize.IsSuccess)
                                    {
                                        // TIMEOUT TOKEN
                                        if (!respTrustedSICAuthorize.IsExpiredRefreshToken)
                                        {
                                            mainCertViewModel.TrustedSICUrl = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // SET IFRAME URL SDK
                                        mainCertViewModel.TrustedSICUrl = respTrustedSICAuthorize.ViewUrl ?? string.Empty;

                                        GPAWebView2Service.Instance.Navigate(_webWiewTrustedSIC, mainCertViewModel.TrustedSICUrl);
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // CloseLoadingAsync runs on every path, including those where the loading
                // indicator was never shown.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Follows the same steps and outcome rules as OnLanguageChanged, triggered by a theme
        /// change instead.
        /// </summary>
        private async void OnThemeKindChanged(GPAGUIEnum.ThemeKind theme)
        {
            try
            {
                GPABaseViewModel? sharedCurrentViewModel = GPAMainViewModel.SharedCurrentViewModel;
                if (sharedCurrentViewModel is GPAMainCertViewModel mainCertViewModel)
                {
                    if (ReferenceEquals(mainCertViewModel.CurrentScreenCert, this))
                    {
                        // Only the management and authorize states trigger a reload; others fall
                        // through to finally.
                        switch (this.CertSharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState)
                        {
                            case TrustedSICCurrentState.WEBVIEW_MANAGEMENT:
                                {
                                    _webWiewTrustedSIC?.Reload();

                                    await GPAHelper.ShowLoadingAsync();

                                    await Task.Delay(1000);

                                    // HANDLE CALL API
                                    GPATrustedSICCreateViewManagementDataResp? respCreateManagementUrl
                                        = await GPAAPIManagement.TrustedSIC.Instance.CreateManagementUrlAysnc();

                                    if (respCreateManagementUrl == null)
                                    {
                                        mainCertViewModel.TrustedSICUrl = string.Empty;
                                        break;
                                    }

                                    if (!respCreateManagementUrl.IsSuccess)
                                    {
                                        // TIMEOUT TOKEN
                                        if (!respCreateManagementUrl.IsExpiredRefreshToken)
                                        {
                                            mainCertViewModel.TrustedSICUrl = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // SET IFRAME URL SDK
                                        mainCertViewModel.TrustedSICUrl = respCreateManagementUrl.ViewUrl ?? string.Empty;

                                        GPAWebView2Service.Instance.Navigate(_webWiewTrustedSIC, mainCertViewModel.TrustedSICUrl);
                                    }

                                    break;
                                }
                            case TrustedSICCurrentState.WEBVIEW_AUTHORIZE:
                                {
                                    // The authorize request here carries the same credential id,
                                    // single signature and single hash as in the language handler.
                                    _webWiewTrustedSIC?.Reload();

                                    await GPAHelper.ShowLoadingAsync();

                                    await Task.Delay(1000);

                                    // HANDLE CALL API
                                    GPATrustedSICAuthorizeDataResp? respTrustedSICAuthorize
                                        = await GPAAPIManagement.TrustedSIC.Instance.CreateAuthorizeUrlAysnc(
                                            new GPATrustedSICAuthorizeDataReq()
                                            {
                                                CredentialId = CertSharedDataModel?.TrustedSICShareDataModel?.CredentialId,
                                                NumSignatures = 1.ToString(),
                                                DocumentDigests = new GPATrustedSICDocDigestsDataObj()
                                                {
                                                    Hashes = [CertSharedDataModel?.TrustedSICShareDataModel?.HashDataToBeSign],
                                                    HashAlgorithmOID = CertSharedDataModel?.TrustedSICShareDataModel?.HashAlorithmOID
                                                }
                                            }
                                        );

                                    if (respTrustedSICAuthorize == null)
                                    {
                                        mainCertViewModel.TrustedSICUrl = string.Empty;
                                        break;
                                    }

                                    if (!respTrustedSICAuthorize.IsSuccess)
                                    {
                                        // TIMEOUT TOKEN
                                        if (!respTrustedSICAuthorize.IsExpiredRefreshToken)
                                        {
                                            mainCertViewModel.TrustedSICUrl = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // SET IFRAME URL SDK
                                        mainCertViewModel.TrustedSICUrl = respTrustedSICAuthorize.ViewUrl ?? string.Empty;

                                        GPAWebView2Service.Instance.Navigate(_webWiewTrustedSIC, mainCertViewModel.TrustedSICUrl);
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning from the catch still runs the finally block, so loading is closed
                // after errors too.
                return;
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Pipeline: unwrap the posted string, drop it if empty, check its origin, drop duplicates,
        /// deserialize the action object, require a main cert parent, then switch on the action
        /// name. Any exception lands in the catch, which sends INTERNAL_ERROR to the pipe client,
        /// shows a tray hint, resets the state to management, stops the session timer and reruns
        /// the TrustedSIC command.
        /// </summary>
        private async void WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // WebMessageAsJson holds the posted value as JSON. Reading it as a string expects
                // the page to post a string; a posted JSON object cannot convert to string and
                // throws into the catch.
                var json = JsonConvert.DeserializeObject<string>(e.WebMessageAsJson);
                if (string.IsNullOrWhiteSpace(json))
                {
                    Logger.Warn($"EMPTY WEB MESSAGE SOURCE=[{e.Source}]");
                    return;
                }

                // The origin check comes before the duplicate check, so messages from other
                // origins never enter the fingerprint cache.
                if (!IsExpectedWebMessageSource(e.Source))
                {
                    Logger.Warn($"IGNORE WEB MESSAGE FROM UNEXPECTED SOURCE=[{e.Source}]");
                    return;
                }

                if (IsDuplicateWebMessage(e.Source, json))
                {
                    return;
                }

                var obj = JsonConvert.DeserializeObject<GPATrustedSICWebviewActionDataObj>(json);
                // The debug log re-serializes the parsed object, so it shows only the fields
                // GPATrustedSICWebviewActionDataObj maps, not the raw text.
                Logger.Debug($"RAW JSON TRUSTED SIC\n{JsonConvert.SerializeObject(obj, Formatting.Indented)}");

                // A posted text of "null" deserializes to null and is treated as an error.
                if (obj == null)
                {
                    throw new Exception($"TRUSTED SIC WEB MESSAGE IS NULL");
                }

                if (ParentViewMode is not GPAMainCertViewModel mainCertViewModel)
                {
                    throw new Exception($"{ParentViewMode?.GetType().Name} IS NOT MAIN CERT VM");
                }

                // An empty action throws. UNKNOWN is passed as the default value, and UNKNOWN
                // reaches the default case, which also throws.
                ArgumentException.ThrowIfNullOrEmpty(obj.Action);
                GPATrustedSICWebviewActionDataObj.TrustedWebViewAction action
                    = GPAHelper.ToEnum<GPATrustedSICWebviewActionDataObj.TrustedWebViewAction>(
                        obj.Action, GPATrustedSICWebviewActionDataObj.TrustedWebViewAction.UNKNOWN, true);

                switch (action)
                {
                    // This action is accepted and ignored.
                    case GPATrustedSICWebviewActionDataObj.TrustedWebViewAction.OWNER_MANAGEMENT:
                        {
                            break;
                        }
                    // An authorize result counts only while the state is WEBVIEW_AUTHORIZE. A
                    // result arriving after an error has reset the state to WEBVIEW_MANAGEMENT is
                    // logged and dropped instead of answered twice.
                    case GPATrustedSICWebviewActionDataObj.TrustedWebViewAction.CREDENTIALS_AUTHORIZE:
                        {
                            ArgumentNullException.ThrowIfNull(obj.Data);

                            var currentState = CertSharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState;
                            if (currentState != TrustedSICCurrentState.WEBVIEW_AUTHORIZE)
                            {
                                Logger.Warn($"IGNORE STALE TRUSTED SIC AUTHORIZE MESSAGE " +
                                            $"CURRENT_STATE=[{currentState}]");
                                break;
                            }

                            TrustedWebViewStatus status = GPAHelper.ToEnum<TrustedWebViewStatus>(
                                obj.Data.Status, TrustedWebViewStatus.UNKNOWN, true);

                            switch (status)
                            {
                                case TrustedWebViewStatus.SUCCESS:
                                    {
                                        // A success without a SAD value throws, so the pipe client
                                        // receives INTERNAL_ERROR rather than a signature.
                                        ArgumentException.ThrowIfNullOrEmpty(obj.Data.SAD);

                                        // SAVE DATA
                                        if (CertSharedDataModel != null)
                                        {
                                            if (CertSharedDataModel.TrustedSICShareDataModel != null)
                                            {
                                                // The SAD is stored and the countdown flag cleared
                                                // before the waiting command runs.
                                                CertSharedDataModel.TrustedSICShareDataModel.SAD = obj.Data.SAD;
                                            }
                                        }

                                        if (CertSharedDataModel != null)
                                        {
                                            if (CertSharedDataModel.TrustedSICShareDataModel != null)
                                            {
                                                CertSharedDataModel.TrustedSICShareDataModel.IsTrustedSICCountdownRunning = false;
                                            }
                                        }

                                        // SET WAITTING WEB FOR SIGN
                                        mainCertViewModel.TrustedSICSignWaitingCommand.Execute(null);

                                        break;
                                    }
                                // Each failure status maps to its own error code and localized
                                // text. HandleTrustedSicErrorAsync also resets the screen to
                                // management.
                                case TrustedWebViewStatus.FAILED:
                                    {
                                        await HandleTrustedSicErrorAsync(
                                            mainCertViewModel,
                                            VcspKspErrorCode.SIGN_FAIL,
                                            GPALanguagesHelper.Instance.Text["MsgBoxSignError"]
                                        );

                                        break;
                                    }
                                case TrustedWebViewStatus.CANCEL:
                                    {
                                        await HandleTrustedSicErrorAsync(
                                            mainCertViewModel,
                                            VcspKspErrorCode.SIGN_REJECTED,
                                            GPALanguagesHelper.Instance.Text["MsgBoxSignRejected"]
                                        );

                                        break;
                                    }
                                case TrustedWebViewStatus.TIMEOUT:
                                    {
                                        await HandleTrustedSicErrorAsync(
                                            mainCertViewModel,
                                            VcspKspErrorCode.SIGN_TIMEOUT,
                                            GPALanguagesHelper.Instance.Text["MsgBoxSignExpired"]
                                        );

                                        break;
                                    }
                                // UNKNOWN or any unlisted status throws into the catch path.
                                default:
                                    {
                                        throw new Exception($"INVALID TRUSTED SIC WEB STATUS {status}");
                                    }
                            }

                            break;
                        }
                    // Unlike authorize, this branch has no state guard. On success it rebuilds the
                    // certificate list from the workflow credential API and then the TrustedSIC
                    // credential API. It marks certificates valid from within the last 24 hours as
                    // new, registers them in the store and replaces the shared lists. Every other
                    // status is ignored.
                    case GPATrustedSICWebviewActionDataObj.TrustedWebViewAction.CREDENTIALS_ISSUE:
                        {
                            ArgumentNullException.ThrowIfNull(obj.Data);

                            var status = GPAHelper.ToEnum<TrustedWebViewStatus>(
                                obj.Data.Status, TrustedWebViewStatus.UNKNOWN, true);

                            switch (status)
                            {
                                case TrustedWebViewStatus.SUCCESS:
                                    {
                                        #region CLEAR DATA

                                        // The existing lists are cleared before either API call.
                                        // If a call fails, the break leaves them empty.
                                        CertSharedDataModel?.Certificates?.Clear();
                                        CertSharedDataModel?.FilteredCertificates?.Clear();
                                        GPACertSharedDataModel? sharedCertData = null;
                                        var certificates = new ObservableCollection<GPACertInfoModel>();
                                        var filteredCertificates = new ObservableCollection<GPACertInfoModel>();

                                        #endregion

                                        #region CHUNG THU SO

                                        GPAWorkflowCredentialsCertDataResp? rspCertList =
                                            await GPAAPIManagement.Workflow.Instance.GetCredentialListAsync();

                                        // A failed workflow call leaves through the break, so the
                                        // TrustedSIC call is not made.
                                        if (rspCertList!.IsSuccess)
                                        {
                                            foreach (var cert in rspCertList.CredentialIDs)
                                            {
                                                if (string.IsNullOrEmpty(cert.Cert))
                                                {
                                                    continue;
                                                }

                                                // Each non-empty certificate is parsed once, and one
                                                // model is added to both local collections.
                                                // GetCertificateInfo is called four times, once for
                                                // each date, subject and version field.
                                                GPACertificateHelper certHelper = new GPACertificateHelper(cert.Cert);
                                                GPACertInfoModel cerInfo = new GPACertInfoModel()
                                                {
                                                    CredentialId = cert.CredentialId,
                                                    CertData = cert.Cert,
                                                    SerialNumber = certHelper.SerialNumber?.ToUpper() ?? string.Empty,
                                                    IssuerBy = certHelper.GetIssuerField("CN"),
                                                    IssuedTo = certHelper.GetSubjectField("CN"),
                                                    ValidFrom = certHelper.GetCertificateInfo()["NotBefore"],
                                                    ValidTo = certHelper.GetCertificateInfo()["NotAfter"],
                                                    Subject = certHelper.GetCertificateInfo()["Subject"],
                                                    Version = certHelper.GetCertificateInfo()["Version"],
                                                    IssuerDN = new VcspUtils.IssuerDN()
                                                    {
                                                        C = cert.Issuer?.C ?? string.Empty,
                                                        O = cert.Issuer?.O ?? string.Empty,
                                                        CN = cert.Issuer?.CN ?? string.Empty,
                                                    },
                                                    IsNew = false,
                                                    Type = CertificateType.VNeID,
                                                };

                                                filteredCertificates.Add(cerInfo);
                                                certificates.Add(cerInfo);

                                                certHelper = null;
                                                cerInfo = null;
                                            }

                                            // FILTER NEW
                                            DateTime? nowServer = DateTime.Now;
                                            string? serverTimeRaw = await GPAHelper.GetServerTimeAndParseGMT7();
                                            if (!string.IsNullOrEmpty(serverTimeRaw))
                                            {
                                                nowServer = GPADateTimeHelper.Parse(serverTimeRaw);
                                            }

                                            // For example, with a server time of 10:00, a
                                            // certificate valid from 14:00 the previous day is
                                            // within 24 hours and is marked new; one valid from
                                            // 09:00 the previous day is not.
                                            DateTime threshold = nowServer!.Value.AddHours(-24);
                                            List<GPACertInfoModel> newItems = filteredCertificates
                                                .Where(c =>
                                                    GPADateTimeHelper.Parse(c.ValidFrom) >= threshold)
                                                .ToList();

                                            foreach (var cert in newItems)
                                            {
                                                cert.IsNew = true;
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }
                                        #endregion

                                        #region TRUSTED SIC

                                        // The second source is queried only after the first
                                        // succeeded; its failure also leaves the shared lists
                                        // empty.
                                        GPATrustedSICGetCredentialsDataResp? respTrustedSICCerts =
                                            await GPAAPIManagement.TrustedSIC.Instance.GetCredentialsAysnc();

                                        if (respTrustedSICCerts!.IsSuccess)
                                        {
                                            if (respTrustedSICCerts.CredentialInfos != null
                                                && respTrustedSICCerts.CredentialInfos.Count > 0)
                                            {
                                                foreach (GPATrustedSICCredentialInfoDataObj item
                                                         in respTrustedSICCerts.CredentialInfos)
                                                {
                                                    // Only the first certificate in each credential's
                                                    // chain is used; a missing or empty one skips the
                                                    // credential.
                                                    string cert = item.Cert?.Certificates?[0] ?? string.Empty;
                                                    if (string.IsNullOrEmpty(cert))
                                                    {
                                                        continue;
                                                    }

                                                    GPACertificateHelper certHelper = new GPACertificateHelper(
                                                        item.Cert?.Certificates?[0]);

                                                    GPACertInfoModel cerInfo = new GPACertInfoModel()
                                                    {
                                                        CredentialId = item.CredentialID,
                                                        CertData = item.Cert?.Certificates?[0],
                                                        SerialNumber = certHelper.SerialNumber?.ToUpper() ?? string.Empty,
                                                        IssuerBy = certHelper.GetIssuerField("CN"),
                                                        IssuedTo = certHelper.GetSubjectField("CN"),
                                                        ValidFrom = certHelper.GetCertificateInfo()["NotBefore"],
                                                        ValidTo = certHelper.GetCertificateInfo()["NotAfter"],
                                                        Subject = certHelper.GetCertificateInfo()["Subject"],
                                                        Version = certHelper.GetCertificateInfo()["Version"],
                                                        IssuerDN = new VcspUtils.IssuerDN()
                                                        {
                                                            C = certHelper.GetIssuerField("C") ?? string.Empty,
                                                            O = certHelper.GetIssuerField("O") ?? string.Empty,
                                                            CN = certHelper.GetIssuerField("CN") ?? string.Empty,
                                                        },
                                                        IsNew = false,
                                                        Type = CertificateType.TRUSTED_SIC
                                                    };

                                                    filteredCertificates.Add(cerInfo);
                                                    certificates.Add(cerInfo);

                                                    certHelper = null;
                                                    cerInfo = null;
                                                }

                                                // FILTER NEW
                                                DateTime? nowServer = DateTime.Now;
                                                string? serverTimeRaw = await GPAHelper.GetServerTimeAndParseGMT7();
                                                if (!string.IsNullOrEmpty(serverTimeRaw))
                                                {
                                                    nowServer = GPADateTimeHelper.Parse(serverTimeRaw);
                                                }

                                                DateTime threshold = nowServer!.Value.AddHours(-24);
                                                List<GPACertInfoModel> newItems = filteredCertificates
                                                    .Where(c =>
                                                        GPADateTimeHelper.Parse(c.ValidFrom) >= threshold)
                                                    .ToList();

                                                foreach (var cert in newItems)
                                                {
                                                    cert.IsNew = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            break;
                                        }

                                        #endregion

                                        // SET SHARED CERT
                                        sharedCertData = new GPACertSharedDataModel
                                        {
                                            Certificates = certificates,
                                            FilteredCertificates = filteredCertificates,
                                        };

                                        // FILTER DUPLICATE
                                        VcspUtils.Config? config = GPAVCSPHelper.Instance.LoadConfig();
                                        // With no config or an empty certStorage, certificates are
                                        // registered without the stored list; otherwise the stored
                                        // list is passed along with them.
                                        if (config == null || config.certStorage == null || config.certStorage.Count == 0)
                                        {
                                            GPAVCSPHelper.Instance.RegisterCertToStore(certificates.ToList());
                                        }
                                        else
                                        {
                                            GPAVCSPHelper.Instance.RegisterCertToStore(certificates.ToList(), config.certStorage);
                                        }

                                        // The shared model gets a new Certificates collection
                                        // built from the combined list, and ApplyFilter is then
                                        // called on it.
                                        if (sharedCertData != null && CertSharedDataModel != null)
                                        {
                                            CertSharedDataModel.OwnerName = sharedCertData.OwnerName;
                                            CertSharedDataModel.Certificates = new ObservableCollection<GPACertInfoModel>(sharedCertData.Certificates);
                                            CertSharedDataModel.ApplyFilter();

                                            // GetDefaultView returns the one default view for that
                                            // collection, so this sort also applies to any control
                                            // bound directly to FilteredCertificates: new
                                            // certificates first, then by ValidFrom descending.
                                            var view = CollectionViewSource.GetDefaultView(CertSharedDataModel.FilteredCertificates);
                                            view.SortDescriptions.Clear();
                                            view.SortDescriptions.Add(new SortDescription(nameof(GPACertInfoModel.IsNew), ListSortDirection.Descending));
                                            view.SortDescriptions.Add(new SortDescription(nameof(GPACertInfoModel.ValidFrom), ListSortDirection.Descending));
                                            view.Refresh();

                                            // The first item of the sorted view becomes the
                                            // selection; an empty list selects null.
                                            CertSharedDataModel.SelectedCertificate = view.Cast<GPACertInfoModel>().FirstOrDefault();
                                        }

                                        #region CLEAR DATA

                                        certificates = null;
                                        filteredCertificates = null;

                                        sharedCertData = null;

                                        #endregion

                                        break;
                                    }
                                // Issue statuses other than SUCCESS are accepted without action.
                                default:
                                    {
                                        break;
                                    }
                            }

                            break;
                        }
                    // UNKNOWN or any unlisted action throws into the catch path.
                    default:
                        {
                            throw new Exception($"INVALID TRUSTED SIC WEB ACTION {action}");
                        }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                Guid pipeClientGuid = CertSharedDataModel?.TrustedSICShareDataModel?.PipeClientId ?? Guid.Empty;
                // The pipe client always receives INTERNAL_ERROR here, whatever the original
                // exception was.
                await VcspKspResponseSender.SendErrorAsync(
                    pipeClientGuid,
                    CertSharedDataModel?.TrustedSICShareDataModel?.RequestId,
                    VcspKspErrorCode.INTERNAL_ERROR,
                    GPALanguagesHelper.Instance.Text["MsgSystemError"]
                );

                GPAHelper.ShowHintErrorBaseSystemtray(5000);

                // GO TO HOME TRUSTED SIC
                if (ParentViewMode is GPAMainCertViewModel mainCertViewModel)
                {
                    // The reset to management and the command rerun happen only when the parent is
                    // the main cert view model.
                    if (CertSharedDataModel?.TrustedSICShareDataModel is not null)
                    {
                        CertSharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState
                            = TrustedSICCurrentState.WEBVIEW_MANAGEMENT;
                    }

                    // The signing has ended, so its session timer stops with it.
                    GPATrustedSICSessionTimeoutService.Instance.Stop();

                    // The command receives an array holding a single null element.
                    mainCertViewModel.TrustedSICCommand.Execute(new object[] { null! });
                }
            }
        }

        /// <summary>
        /// Sends the given error code and message to the pipe client for the current request. The
        /// finally block resets the state to WEBVIEW_MANAGEMENT, stops the session timer and reruns
        /// the TrustedSIC command even when sending fails, so the screen always leaves the
        /// authorize flow.
        /// </summary>
        private async Task HandleTrustedSicErrorAsync(GPAMainCertViewModel mainCertViewModel, VcspKspErrorCode errorCode, string message)
        {
            try
            {
                Guid pipeClientGuid = CertSharedDataModel?.TrustedSICShareDataModel?.PipeClientId ?? Guid.Empty;

                await VcspKspResponseSender.SendErrorAsync(
                    pipeClientGuid,
                    CertSharedDataModel?.TrustedSICShareDataModel?.RequestId,
                    errorCode, message
                );
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // The state reset comes before the command runs, and it also makes any later
                // authorize result for this session be dropped as stale.
                if (CertSharedDataModel?.TrustedSICShareDataModel != null)
                {
                    CertSharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState
                        = TrustedSICCurrentState.WEBVIEW_MANAGEMENT;
                }
                GPATrustedSICSessionTimeoutService.Instance.Stop();
                mainCertViewModel.TrustedSICCommand.Execute(new object[] { null! });
            }
        }

        /// <summary>
        /// The source must parse as an absolute URI. It is then accepted when it shares scheme and
        /// server with either the parent's TrustedSICUrl or WebUrl. An empty TrustedSICUrl fails to
        /// parse, so WebUrl alone decides.
        /// </summary>
        private bool IsExpectedWebMessageSource(string? source)
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out Uri? sourceUri))
            {
                return false;
            }

            string? expectedUrl = (ParentViewMode as GPAMainCertViewModel)?.TrustedSICUrl;
            return IsSameOrigin(sourceUri, expectedUrl) || IsSameOrigin(sourceUri, WebUrl);
        }

        /// <summary>
        /// SchemeAndServer covers scheme, host and port, and the comparison ignores case, so paths
        /// and queries do not matter but a different port or scheme does. An unparsable url returns
        /// false.
        /// </summary>
        private static bool IsSameOrigin(Uri sourceUri, string? url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri? expectedUri)
                   && Uri.Compare(sourceUri, expectedUri, UriComponents.SchemeAndServer,
                       UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Returns the uppercase hex of SHA-256 over the UTF-8 text "source|message", giving a
        /// 64-character key however long the message is.
        /// </summary>
        private static string GetWebMessageFingerprint(string source, string message)
        {
            var combined = $"{source}|{message}";
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
            return Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Returns true only when the same fingerprint was accepted no more than one window ago.
        /// Otherwise it records the current time, prunes old entries and returns false. Any
        /// exception also returns false, so the message is then processed rather than lost.
        /// </summary>
        private bool IsDuplicateWebMessage(string source, string message)
        {
            try
            {
                string fingerprint = GetWebMessageFingerprint(source, message);
                // Stopwatch timestamps are monotonic, so changes to the wall clock do not affect
                // the window.
                long now = Stopwatch.GetTimestamp();

                lock (_recentWebMessagesLock)
                {
                    if (_recentWebMessages.TryGetValue(fingerprint, out long lastSeen))
                    {
                        TimeSpan elapsed = Stopwatch.GetElapsedTime(lastSeen, now);
                        // A duplicate does not refresh the stored time. For example, messages at
                        // 0, 800 and 1100 ms are accepted at 0, dropped at 800 and accepted again
                        // at 1100.
                        if (elapsed <= WebMessageDuplicateWindow)
                        {
                            return true;
                        }
                    }

                    _recentWebMessages[fingerprint] = now;
                    // Cleanup runs while the caller still holds the lock and only when a new
                    // fingerprint is stored.
                    CleanupWebMessageCache(now);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Scans every entry, collects the keys older than the window, and removes them only after
        /// the scan, so the dictionary is not changed while it is enumerated. The key list is
        /// allocated only when something has expired.
        /// </summary>
        private void CleanupWebMessageCache(long now)
        {
            List<string>? expiredKeys = null;

            foreach (var kvp in _recentWebMessages)
            {
                var elapsed = Stopwatch.GetElapsedTime(kvp.Value, now);
                if (elapsed > WebMessageDuplicateWindow)
                {
                    expiredKeys ??= new List<string>();
                    expiredKeys.Add(kvp.Key);
                }
            }

            if (expiredKeys == null)
            {
                return;
            }
            else
            {
                foreach (var key in expiredKeys)
                    _recentWebMessages.Remove(key);
            }
        }
    }
}
