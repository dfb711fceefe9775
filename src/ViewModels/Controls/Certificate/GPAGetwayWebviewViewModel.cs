/*
 * Hosts a WebView2 page for a signing flow and relays its outcome to a WebSocket client.
 * AttachWebViewAsync must run first: it initialises the control's core and subscribes
 * WebMessageReceived. That handler parses each JSON message posted by the page and maps its status
 * to a response sent through GPAWebsocketServer.Instance.WebSocketGovHandler, usually with a tray
 * notice. On SUCCESS it downloads the signed file with the WebView's cookies and returns it as
 * base64. Any message that carries a non-empty status ends the flow, and a GOV_SIGN_FINISHED
 * message is then broadcast through WeakReferenceMessenger.Default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.WebSocket.Payload.Response.Gov;
using ValleVia.WebSocket.Server;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Certificate
{
    internal partial class GPAGetwayWebviewViewModel : GPABaseViewModel,IRecipient<GPAMessageViewModelService>
    {
        public readonly GPANavigationService _navigationService;
        [ObservableProperty]
        public GPACertSharedDataModel? __certSharedDataModel;

        /// <summary>
        /// Incoming statuses are upper-cased before being compared with these constants, so
        /// "success" and "Success" both match STATUS_SIGN_SUCCESS.
        /// </summary>
        public const string STATUS_SIGN_SUCCESS = "SUCCESS";
        public const string STATUS_SIGN_FAILED = "FAILED";
        public const string STATUS_SIGN_REJECTED = "REJECTED";
        public const string STATUS_SIGN_EXPIRED = "EXPIRED";
        public const string STATUS_SIGN_CANCEL = "CANCEL";
        public Action CloseAction { get; set; }
        /// <summary>
        /// The logger is named from the declaring type, with its namespace removed by the helper.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));
        [ObservableProperty]
        private string _webUrl = "https://www.bing.com/";
        [ObservableProperty]
        private string _lastUrl = string.Empty;
        [ObservableProperty]
        private bool _isVisibilityWV = true;

        /// <summary>
        /// With this constructor the navigation service and shared data stay null and the page
        /// starts at the field's default URL.
        /// </summary>
        public GPAGetwayWebviewViewModel()
        {
            IsActive = true;
            // Đăng ký sự kiện thay đổi ngôn ngữ
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        public GPAGetwayWebviewViewModel(GPANavigationService navigationService, GPACertSharedDataModel certSharedDataModel, string url)
        {
            IsActive = true;
            _navigationService = navigationService;
            CertSharedDataModel = certSharedDataModel;
            if (!string.IsNullOrEmpty(url))
            {
                // Assigning the backing field skips the PropertyChanged notification, which is not
                // needed while the object is still being built. An empty or null url leaves the
                // default address in place.
                _webUrl = url;
            }

            // Đăng ký sự kiện thay đổi ngôn ngữ
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

        }
        /// <summary>
        /// Gắn và khởi tạo webview
        /// </summary>
        /// <param name="webView"></param>
        [RelayCommand]
        public async Task AttachWebViewAsync(WebView2 webView)
        {
            // Any failure here, such as the runtime failing to initialise, is only logged, and the
            // page then delivers no messages to this view model.
            try
            {
                // 1) Đảm bảo CoreWebView2 đã init trước khi đăng ký sự kiện
                await webView.EnsureCoreWebView2Async(null, null);

                // 2) Đăng ký nhận message từ web (bắt buộc ở .NET nếu muốn nhận ngược)
                webView.WebMessageReceived -= WebMessageReceived;
                // Removing the handler before adding it keeps exactly one subscription if the
                // command runs again for the same control, so a message is not handled twice.
                webView.WebMessageReceived += WebMessageReceived;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Nhận message của web
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The handler is async void, so its own try/catch is the only place its errors are
            // handled. The flag records whether a status was seen, and the finally block reads it
            // after every path, including the awaited download.
            bool isSigningEnded = false;
            try
            {
                Logger.Debug($"RAW JSON GET WAY {e.WebMessageAsJson}");
                // The message must be JSON with a string "status" property. A message without
                // "status" is ignored, and only a message with a status ends the signing. A
                // non-string status makes GetString throw, which is caught below and reported as
                // an error.
                using var doc = System.Text.Json.JsonDocument.Parse(e.WebMessageAsJson);
                if (doc.RootElement.TryGetProperty("status", out var statusElement))
                {
                    string? status = statusElement.GetString();
                    // The default text is the generic sign-error message. Only the SUCCESS path
                    // with a good download, and the named failure cases, replace it before it is
                    // shown.
                    string msg = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxSignError.ToString()]!;
                    if (!string.IsNullOrEmpty(status))
                    {
                        isSigningEnded = true;
                        string linkDownload;
                        // Example: {"status":"rejected"} becomes "REJECTED" and takes the shared
                        // REJECTED/CANCEL branch.
                        switch (status.ToUpper())
                        {
                            case STATUS_SIGN_SUCCESS:
                                // On SUCCESS, a missing or empty link or an empty download is
                                // logged and reported to the client as -1. No tray notice is shown
                                // for these cases.
                                if (doc.RootElement.TryGetProperty("link", out var linkDownloadElement))
                                {
                                    // A non-string link makes GetString throw. For
                                    // {"status":"success","link":5} the catch sends -1, and
                                    // because the flag is already set the finish message is still
                                    // broadcast.
                                    linkDownload = linkDownloadElement.GetString()!;
                                    if (string.IsNullOrEmpty(linkDownload))
                                    {
                                        Logger.Error($"LINK DOWNLOAD FILE NULL OR EMPTY");
                                        GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
                                    }
                                    else
                                    {
                                        Logger.Debug($"LINK DOWNLOAD FILE {linkDownload}");

                                        // ✅ Download bằng HttpClient, ép Cookie từ WebView2
                                        var bytes = await GPAWebView2Helper.DownloadBytesWithWebViewCookiesAsync(webView: (WebView2)sender!, url: linkDownload);
                                        // A null result and a zero-length file are treated alike,
                                        // as a failed download.
                                        if (bytes == null || bytes.Length == 0)
                                        {
                                            Logger.Error($"DOWNLOAD FAILED OR EMPTY FILE");
                                            GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
                                        }
                                        else
                                        {
                                            // The file goes back base64-encoded in Data. Code is
                                            // the SUCCESS member's value from GetHashCode, and the
                                            // payload sent is the response's JSON, a "*" and the
                                            // handler's GovFuncCallBack joined into one string.
                                            Logger.Debug($"DOWNLOAD SUCCESS - SIZE: {bytes.Length} BYTES");
                                            msg = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxSignSuccess.ToString()]!;
                                            //kêt quả file ký
                                            var govBaseResp = new GPAWebSocketGovBaseResp
                                            {
                                                Code = GPAWebSocketEnum.GovErrorCode.SUCCESS.GetHashCode(),
                                                Error = msg ?? "",
                                                Data = Convert.ToBase64String(bytes)
                                            };
                                            //back về client thông báo ký xong
                                            GPAWebsocketServer.Instance.WebSocketGovHandler.SendToClient(JsonConvert.SerializeObject(govBaseResp) + "*" + GPAWebsocketServer.Instance.WebSocketGovHandler.GovFuncCallBack);
                                            // The success notice uses the localised success text
                                            // that was also placed in the response's Error field,
                                            // shown for 5000 ms.
                                            GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Info, 5000);
                                        }
                                    }
                                }
                                else
                                {
                                    // A SUCCESS message with no "link" property is answered with
                                    // the same -1 error as an empty link.
                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
                                }
                                break;
                            // FAILED returns an empty Data with the SIGN_FAILED code and shows the
                            // localised failure text with an error icon.
                            case STATUS_SIGN_FAILED:
                                msg = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxSignFailed.ToString()]!;
                                {
                                    //kêt quả file ký
                                    var govBaseResp = new GPAWebSocketGovBaseResp
                                    {
                                        Code = GPAWebSocketEnum.GovErrorCode.SIGN_FAILED.GetHashCode(),
                                        Error = msg ?? "",
                                        Data = ""
                                    };
                                    //back về client thông báo ký xong
                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendToClient(JsonConvert.SerializeObject(govBaseResp) + "*" + GPAWebsocketServer.Instance.WebSocketGovHandler.GovFuncCallBack);
                                    GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Error, 5000);
                                }
                                break;
                            // EXPIRED reuses the SIGN_FAILED code, so the client can tell it from
                            // FAILED only by the Error text. Locally it differs by its warning
                            // icon.
                            case STATUS_SIGN_EXPIRED:
                                msg = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxSignExpired.ToString()]!;
                                {
                                    //kêt quả file ký
                                    var govBaseResp = new GPAWebSocketGovBaseResp
                                    {
                                        Code = GPAWebSocketEnum.GovErrorCode.SIGN_FAILED.GetHashCode(),
                                        Error = msg ?? "",
                                        Data = ""
                                    };
                                    //back về client thông báo ký xong
                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendToClient(JsonConvert.SerializeObject(govBaseResp) + "*" + GPAWebsocketServer.Instance.WebSocketGovHandler.GovFuncCallBack);
                                    GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Warning, 5000);
                                }
                                break;
                             case STATUS_SIGN_REJECTED:
                             // A rejection and a cancellation send the same CANCELED_SIGN code and
                             // the same rejected text.
                             case STATUS_SIGN_CANCEL:

                                msg = GPALanguagesHelper.Instance.Text[GPALanguagesEnum.Keys.MsgBoxSignRejected.ToString()]!;
                                {
                                    //kêt quả file ký
                                    var govBaseResp = new GPAWebSocketGovBaseResp
                                    {
                                        Code = GPAWebSocketEnum.GovErrorCode.CANCELED_SIGN.GetHashCode(),
                                        Error = msg ?? "",
                                        Data = ""
                                    };
                                    //back về client thông báo ký xong
                                    GPAWebsocketServer.Instance.WebSocketGovHandler.SendToClient(JsonConvert.SerializeObject(govBaseResp) + "*" + GPAWebsocketServer.Instance.WebSocketGovHandler.GovFuncCallBack);
                                    GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Warning, 5000);
                                }
                                break;
                            // Any other status, for example "PENDING", still counts as the end of
                            // signing: the client gets -1 and the tray shows the generic
                            // sign-error text.
                            default:
                                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
                                GPAHelper.ShowHintSystemtray(msg, BalloonIcon.Error, 5000);
                                break;
                        }
                    }
                    else
                    {
                        // A null or empty status leaves the flag false, so no reply is sent and
                        // the portal stays open for later messages.
                        Logger.Error("STATUS IS NULL OR EMPTY");
                    }
                }
            }
            catch (Exception ex)
            {
                // This covers malformed JSON, non-string values and download exceptions. Example:
                // unparseable text throws before the flag is set, so the client gets -1 but no
                // finish message follows.
                Logger.Error(ex);
                GPAWebsocketServer.Instance.WebSocketGovHandler.SendErrorSignGov(-1);
            }
            finally
            {
                // Only a message that carried a status ends the signing and closes the portal view.
                if (isSigningEnded)
                {
                    // The payload is an empty object and only the message type carries meaning.
                    // This class's own Receive has no case for GOV_SIGN_FINISHED.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_FINISHED, new object()));
                }
            }
        }

        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                switch (messageViewModelService.MessageType)
                {
                    #region GOV SIGN
                    case GPAMVVMEnum.MessageType.GOV_SIGN_ERROR:
                        break;
                    #endregion GOV SIGN
                    case GPAMVVMEnum.MessageType.LOGOUT:

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #region Methods
        /// <summary>
        /// Cập nhật ngôn ngữ khi thay đổi
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
        }
        #endregion Methods
    }
}
