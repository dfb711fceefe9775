/*
 * Hosts one shared WebView2, taken from GPAWebView2Service, inside this control's grid, and first
 * detaches it from whatever panel held it before. On load it re-subscribes to the language,
 * culture and theme events and to the WebView's own events, removing each handler before adding it
 * so that it stays attached once. It then asks the service to initialize the view, and navigates
 * to the view model's WebUrl itself only when the core had already been initialized before this
 * load. A navigation start hides the web view and records its URL, and a navigation completion
 * shows it again after a short loading overlay. A culture change reloads the current page with a
 * locale query value, and a theme change re-syncs the page theme.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Certificate;
using log4net;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPAGetwayWebviewUControl.xaml
    /// </summary>
    public partial class GPAGetwayWebviewUControl : UserControl
    {
        public const string PREFIX_LOG = "[WV2 GETWAY]";

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAGetwayWebviewUControl)));

        /// <summary>
        /// Read once, when the control is constructed, so this control keeps the instance the
        /// service exposed at that moment.
        /// </summary>
        private WebView2? WebWiewGetway = GPAWebView2Service.Instance.WebViewGetWay;

        public GPAGetwayWebviewUControl()
        {
            InitializeComponent();
            // These subscriptions are repeated in UserControl_Loaded after a removal and dropped
            // in the Unloaded handler, so a control that is unloaded and loaded again gets them
            // back.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
            Unloaded += GPAGetwayWebviewUControl_Unloaded;
        }

        /// <summary>
        /// Only the service events are detached here; the WebView's own events are removed by
        /// WebWiewGetway_Unloaded.
        /// </summary>
        private void GPAGetwayWebviewUControl_Unloaded(object sender, RoutedEventArgs e)
        {
            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            GPALanguageService.LanguageCurrentCultureChanged -= OnCultureNameChanged;
            GPAThemeManagerService.ThemeKindChanged -= OnThemeKindChanged;
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
                GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
                GPALanguageService.LanguageCurrentCultureChanged -= OnCultureNameChanged;
                GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
                GPAThemeManagerService.ThemeKindChanged -= OnThemeKindChanged;
                GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
                // A WPF element can have only one logical parent, so adding the shared view to
                // GridWebView2Host while another panel still holds it would throw.
                if (WebWiewGetway?.Parent is Panel oldParent)
                {
                    oldParent.Children.Remove(WebWiewGetway);
                }

                // Add singleton into the grid
                GridWebView2Host.Children.Add(WebWiewGetway);

                // Layout tweaks
                this.GridWebView2Host.Margin = new Thickness(2);

                // Ensure after layout pass
                await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);

                if (WebWiewGetway is not null)
                {
                    WebWiewGetway.NavigationStarting -= WebWiewGetway_NavigationStarting; // safe-guard
                    WebWiewGetway.NavigationStarting += WebWiewGetway_NavigationStarting;

                    WebWiewGetway.NavigationCompleted -= WebWiewGetway_NavigationCompleted; // safe-guard
                    WebWiewGetway.NavigationCompleted += WebWiewGetway_NavigationCompleted;

                    WebWiewGetway.CoreWebView2InitializationCompleted -= WebWiewGetway_CoreWebView2InitializationCompleted; // safe-guard
                    WebWiewGetway.CoreWebView2InitializationCompleted += WebWiewGetway_CoreWebView2InitializationCompleted;

                    WebWiewGetway.Loaded -= WebWiewGetway_Loaded;
                    WebWiewGetway.Loaded += WebWiewGetway_Loaded;

                    WebWiewGetway.Unloaded -= WebWiewGetway_Unloaded;
                    WebWiewGetway.Unloaded += WebWiewGetway_Unloaded;
                }

                // On the first load the initialization handler navigates to the page itself.
                bool isInitialized = WebWiewGetway?.CoreWebView2 != null;
                // isInitialized is read before this call, so it tells a reused,
                // already-initialized view apart from a first load whose navigation comes from the
                // initialization handler.
                await GPAWebView2Service.Instance.InitializeWebViewGetWayAsync();

                var obj = DataContext;

                if (obj is GPAGetwayWebviewViewModel getwayWebviewVM)
                {
                    // A missing shared data model counts as not a socket request.
                    bool isReqGetwaySignBySocket = getwayWebviewVM.CertSharedDataModel?.IsReqGetwaySignBySocket ?? false;

                    if (WebWiewGetway is not null)
                    {
                        // A page already showing this request's URL is not loaded again.
                        if (isReqGetwaySignBySocket && isInitialized && WebWiewGetway.Source?.AbsoluteUri != getwayWebviewVM.WebUrl)
                        {
                            // For example, a socket request that arrives while the view shows page
                            // A and WebUrl is page B goes through the service's Navigate; the same
                            // request with Source already equal to WebUrl, or a sign started by
                            // the user, takes the else branch and leaves the page as it is.
                            Logger.Debug("REQ BY SOCKET");
                            GPAWebView2Service.Instance.Navigate(WebWiewGetway, getwayWebviewVM.WebUrl);
                        }
                        else
                        {
                            // SIGN BY USER - DO NOT NAVIGATION
                            Logger.Debug("REQ BY NAVIGATION VIEW");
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
                // The loading overlay is closed here whether the load finished or threw.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// As an async void handler, any exception that escaped would be rethrown on the
        /// dispatcher, so the whole body is caught and logged.
        /// </summary>
        private async void WebWiewGetway_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                Logger.Debug($"{PREFIX_LOG} NavigationCompleted");
                var obj = DataContext;

                if (obj is GPAGetwayWebviewViewModel webviewVM)
                {
                    // This runs after every completed navigation, successful or not, since
                    // e.IsSuccess is not read. Together with NavigationStarting it keeps the view
                    // hidden from the start of a navigation until about one second after it
                    // completes.
                    await GPAHelper.ShowLoadingAsync(0);
                    await Task.Delay(1000);
                    await GPAHelper.CloseLoadingAsync();
                    webviewVM.IsVisibilityWV = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private async void WebWiewGetway_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (e.IsSuccess)
                {
                    Logger.Debug($"{PREFIX_LOG} CoreWebView2InitializationCompleted");
                    WebView2 webView = (WebView2)sender!;

                    // Registered before Navigate so that it applies to the first document. The
                    // script forwards every window message event with non-empty data to the host
                    // through chrome.webview.postMessage, and errors are swallowed inside the
                    // page.
                    await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"window.addEventListener('message', function(event) {
                                                                                    try {
                                                                                            if (event.data) {
                                                                                                window.chrome.webview.postMessage(event.data);
                                                                                            }
                                                                                         } catch (e) {}
                                                                                        });
                                                                                    ");

                    var obj = DataContext;
                    if (obj is GPAGetwayWebviewViewModel getwayWebviewVM)
                    {
                        // An empty WebUrl skips navigation, but the view is still attached to the
                        // view model below.
                        if (!string.IsNullOrEmpty(getwayWebviewVM.WebUrl))
                        {
                            webView.CoreWebView2.Navigate(getwayWebviewVM.WebUrl);
                        }

                        // Excute command
                        getwayWebviewVM.AttachWebViewCommand.Execute(WebWiewGetway);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void WebWiewGetway_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                if (DataContext is GPAGetwayWebviewViewModel getwayWebviewVM)
                {
                    // Every navigation is recorded, including the locale reloads made by
                    // ReloadWithLocale.
                    getwayWebviewVM.LastUrl = e.Uri;
                    getwayWebviewVM.IsVisibilityWV = false;
                }

                Logger.Debug($"{PREFIX_LOG} NavigationStarting");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void WebWiewGetway_Loaded(object? sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug($"{PREFIX_LOG} Loaded");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void WebWiewGetway_Unloaded(object? sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug($"{PREFIX_LOG} Unloaded");
                // All five handlers are removed, this one included; the next UserControl_Loaded
                // adds them again.
                if (WebWiewGetway is not null)
                {
                    WebWiewGetway.NavigationStarting -= WebWiewGetway_NavigationStarting;
                    WebWiewGetway.NavigationCompleted -= WebWiewGetway_NavigationCompleted;
                    WebWiewGetway.CoreWebView2InitializationCompleted -= WebWiewGetway_CoreWebView2InitializationCompleted;
                    WebWiewGetway.Loaded -= WebWiewGetway_Loaded;
                    WebWiewGetway.Unloaded -= WebWiewGetway_Unloaded;
                }

                if (DataContext is GPAGetwayWebviewViewModel getwayWebviewVM)
                {
                    getwayWebviewVM.IsVisibilityWV = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnCultureNameChanged(string cultureName)
        {
            // en-US maps to en, and vi-VN or any other culture name maps to vi.
            switch (cultureName)
            {
                case "en-US":
                    ReloadWithLocale("en");
                    break;
                case "vi-VN":
                    ReloadWithLocale("vi");
                    break;
                default:
                    ReloadWithLocale("vi");
                    break;
            }
        }

        /// <summary>
        /// The theme argument is not read; RegisterThemeSync is given only the view.
        /// </summary>
        private void OnThemeKindChanged(GPAGUIEnum.ThemeKind theme)
        {
            try
            {
                if (WebWiewGetway is not null)
                {
                    GPAWebView2Helper.RegisterThemeSync(WebWiewGetway);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void ReloadWithLocale(string locale)
        {
            // Before the core is ready, a culture change does nothing and no reload is queued.
            if (WebWiewGetway?.CoreWebView2 == null)
                return;

            var currentUrl = WebWiewGetway.CoreWebView2.Source;

            var uri = new Uri(currentUrl);
            // Only the locale value is replaced and the other parameters are kept. For example, a
            // query id=5&locale=vi reloaded with "en" becomes id=5&locale=en, and a query with no
            // locale gains one.
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            query["locale"] = locale;

            var builder = new UriBuilder(uri)
            {
                Query = query.ToString(),
                Port = uri.IsDefaultPort ? -1 : uri.Port
            };

            // This fires NavigationStarting again, so the view is hidden until the reload
            // completes.
            WebWiewGetway.CoreWebView2.Navigate(builder.ToString());
        }
    }
}
