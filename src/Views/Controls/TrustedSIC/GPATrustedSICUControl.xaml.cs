/*
 * Hosts a WebView2 taken from GPAWebView2Service inside this control's grid and ties its lifecycle
 * to a GPATrustedSICWebviewViewModel data context. On load the WebView is moved from any previous
 * parent into GridWebView2Host, its navigation and lifecycle handlers are wired, the service
 * initializes it, and the view model receives it through AttachWebViewCommand. Each navigation
 * hides the host when it starts and shows it again after a two-second loading overlay once it
 * completes. ReloadWithLocale re-navigates the current page with its locale query parameter
 * replaced.
 */
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.TrustedSIC;
using log4net;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ValleVia.Services;
using ValleVia.Enums;

namespace ValleVia.Views.Controls.TrustedSIC
{
    public partial class GPATrustedSICUControl : UserControl
    {
        #region Log

        public const string PREFIX_LOG = "[WV2-TRUSTED SIC]";
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICUControl)));

        #endregion

        public GPATrustedSICUControl()
        {
            InitializeComponent();

            GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;

            GPALanguageService.LanguageCurrentCultureChanged -= OnCultureNameChanged;
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;

            GPAThemeManagerService.ThemeKindChanged -= OnThemeKindChanged;
            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
        }

        #region Control Event

        /// <summary>
        /// Read from the service when the control is built; a WPF element can have only one parent,
        /// which is why Loaded detaches it from any earlier panel before adding it here.
        /// </summary>
        private WebView2 WebWiewTrustedSIC = GPAWebView2Service.Instance.WebViewTrustedSIC;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var parentPanel = WebWiewTrustedSIC?.Parent as Panel;
                if (parentPanel != null)
                {
                    parentPanel.Children.Remove(WebWiewTrustedSIC);
                }
                // Gán WebView vào host
                GridWebView2Host.Children.Add(WebWiewTrustedSIC);
                GridWebView2Host.Margin = new Thickness(2, 0, 2, 2);
                // Awaiting an empty action at Render priority lets queued layout and render work
                // for the newly added WebView run before handlers are wired and initialization
                // starts.
                await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Render);
                if (WebWiewTrustedSIC != null)
                {
                    // Each handler is removed before it is added, so a second Loaded on this
                    // instance keeps one subscription per event instead of two.
                    WebWiewTrustedSIC.NavigationStarting -= WebWiewTrustedSIC_NavigationStarting;
                    WebWiewTrustedSIC.NavigationStarting += WebWiewTrustedSIC_NavigationStarting;
                    WebWiewTrustedSIC.NavigationCompleted -= WebWiewTrustedSIC_NavigationCompleted;
                    WebWiewTrustedSIC.NavigationCompleted += WebWiewTrustedSIC_NavigationCompleted;

                    WebWiewTrustedSIC.CoreWebView2InitializationCompleted -= WebWiewTrustedSIC_CoreWebView2InitializationCompleted;
                    WebWiewTrustedSIC.CoreWebView2InitializationCompleted += WebWiewTrustedSIC_CoreWebView2InitializationCompleted;

                    WebWiewTrustedSIC.Loaded -= WebWiewTrustedSIC_Loaded;
                    WebWiewTrustedSIC.Loaded += WebWiewTrustedSIC_Loaded;

                    WebWiewTrustedSIC.Unloaded -= WebWiewTrustedSIC_Unloaded;
                    WebWiewTrustedSIC.Unloaded += WebWiewTrustedSIC_Unloaded;
                }
                await GPAWebView2Service.Instance.InitializeWebViewTrustedSICAsync();
                var webviewVM = DataContext as GPATrustedSICWebviewViewModel;
                if(webviewVM != null)
                {
                    // The WebView is created once, so a view model built after that (a new
                    // session's) is attached here rather than by the initialization handler.
                    webviewVM.AttachWebViewCommand.Execute(WebWiewTrustedSIC);
                }
                // Cleanup any resources if needed
                parentPanel = null;
                webviewVM = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // Closing the loading overlay in finally dismisses it even when moving the
                // WebView, wiring or initialization throws.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Runs whether or not the navigation succeeded, since e.IsSuccess is not checked. Only
        /// with the webview view model as data context is the host shown again; otherwise it stays
        /// hidden after NavigationStarting. The two-second hold behind an overlay with waiting 0
        /// delays the reveal, so the page is shown only after it has had that time to render.
        /// </summary>
        private async void WebWiewTrustedSIC_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                Logger.Debug($"{PREFIX_LOG} NavigationCompleted");
                var webviewVM = this.DataContext as GPATrustedSICWebviewViewModel;
                {
                    if (webviewVM != null)
                    {
                        await GPAHelper.ShowLoadingAsync(waiting: 0);
                        await Task.Delay(2000);
                        await GPAHelper.CloseLoadingAsync();
                        webviewVM.IsVisibilityWV = true;
                        GridWebView2Host.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Does nothing when initialization failed. On success it installs the message relay
        /// script, then navigates to the view model's URL if one is set and hands the WebView to
        /// the view model; with an empty WebUrl no navigation starts here.
        /// </summary>
        private async void WebWiewTrustedSIC_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (e.IsSuccess)
                {
                    Logger.Debug($"{PREFIX_LOG} CoreWebView2InitializationCompleted");
                    var webView = (WebView2)sender;
                    // Enable receiving messages from JS via postMessage
                    await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"window.addEventListener('message', function(event) {
                                                                                    try {
                                                                                            if (event.data) {
                                                                                                window.chrome.webview.postMessage(event.data);
                                                                                            }
                                                                                         } catch (e) {}
                                                                                        });
                                                                                    ");

                    var vm = this.DataContext as GPATrustedSICWebviewViewModel;
                    {
                        if (vm != null)
                        {
                            if (!string.IsNullOrEmpty(vm.WebUrl))
                            {
                                webView.CoreWebView2.Navigate(vm.WebUrl);
                            }
                            vm.AttachWebViewCommand.Execute(WebWiewTrustedSIC);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Records the target URI so the view model knows the last requested address, and hides the
        /// host during every navigation, even when no webview view model is bound.
        /// </summary>
        private void WebWiewTrustedSIC_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                var vm = this.DataContext as GPATrustedSICWebviewViewModel;
                if (vm != null)
                {
                    vm.LastUrl = e.Uri;
                    vm.IsVisibilityWV = false;
                }
                GridWebView2Host.Visibility = Visibility.Hidden;
                Logger.Debug($"{PREFIX_LOG} NavigationStarting");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void WebWiewTrustedSIC_Loaded(object sender, RoutedEventArgs e)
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

        /// <summary>
        /// Detaches all five handlers, this one included; the control's own Loaded wires them
        /// again, so re-hosting the WebView restores them.
        /// </summary>
        private void WebWiewTrustedSIC_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Logger.Debug($"{PREFIX_LOG} Unloaded");
                if (WebWiewTrustedSIC != null)
                {
                    WebWiewTrustedSIC.NavigationStarting -= WebWiewTrustedSIC_NavigationStarting;
                    WebWiewTrustedSIC.NavigationCompleted -= WebWiewTrustedSIC_NavigationCompleted;
                    WebWiewTrustedSIC.CoreWebView2InitializationCompleted -= WebWiewTrustedSIC_CoreWebView2InitializationCompleted;
                    WebWiewTrustedSIC.Loaded -= WebWiewTrustedSIC_Loaded;
                    WebWiewTrustedSIC.Unloaded -= WebWiewTrustedSIC_Unloaded;
                }
                var webviewVM = this.DataContext as GPATrustedSICWebviewViewModel;
                if (webviewVM != null)
                {
                    webviewVM.IsVisibilityWV = false;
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
        }

        private void OnThemeKindChanged(GPAGUIEnum.ThemeKind theme)
        {
            try
            {
                if (WebWiewTrustedSIC != null)
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns without effect until CoreWebView2 exists. No exception is caught here, so a
        /// Source that Uri cannot parse throws to the caller.
        /// </summary>
        public void ReloadWithLocale(string locale)
        {
            if (WebWiewTrustedSIC?.CoreWebView2 == null) return;

            var currentSource = WebWiewTrustedSIC.CoreWebView2.Source;
            var uri = new Uri(currentSource);
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            // Sets or replaces the value: a query of x=1 becomes x=1&locale=fr, and a query
            // already holding locale=en has that value replaced.
            queryParams["locale"] = locale;

            // Setting Port to -1 for a scheme's default port, such as 443 for https, leaves the
            // port out of the rebuilt string; any non-default port is kept.
            var uriBuilder = new UriBuilder(uri)
            {
                Query = queryParams.ToString(),
                Port = uri.IsDefaultPort ? -1 : uri.Port
            };

            WebWiewTrustedSIC.CoreWebView2.Navigate(uriBuilder.ToString());
        }
        #endregion
    }
}
