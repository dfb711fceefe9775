/*
 * Builds and holds one shared WebView2 environment and two WebView2 controls in a lazily created
 * process-wide singleton. InitializeAsync must run first: it creates the profile folder and both
 * controls, then creates the environment on the installed runtime or, failing that, on a fixed
 * runtime folder. InitializeWebViewGetWayAsync and InitializeWebViewTrustedSICAsync then bind each
 * control to that environment, enable dev tools and inject a script that relays window message
 * events to the host. Dispose releases the controls and clears the state so InitializeAsync can
 * build them again.
 */
using System.Diagnostics;
using System.IO;
using ValleVia.Helpers;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace ValleVia.Services;

public sealed class GPAWebView2Service
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAWebView2Service)));

    private const string FixedWebView2RuntimePath = @"C:\ProgramData\TelvaLio\GoPaperlessAgent Configurations\Webview2Runtime\Runtime";

    /// <summary>
    /// Lazy&lt;T&gt; creates the instance thread-safely by default, so every caller of Instance
    /// gets the same object.
    /// </summary>
    private static readonly Lazy<GPAWebView2Service> _instance = new(() => new GPAWebView2Service());

    /// <summary>
    /// User data folder shared by both controls; InitializeAsync creates it before the environment
    /// uses it.
    /// </summary>
    private static readonly string _saveProfileFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelvaLio", "GoPaperlessAgent Configurations", "WebView2");

    /// <summary>
    /// Serializes initialization so concurrent InitializeAsync calls build the environment only
    /// once.
    /// </summary>
    private readonly SemaphoreSlim _initializeLock = new SemaphoreSlim(1, 1);

    private bool _initialized = false;

    public const string WEBVIEW_GETWAY_ALIALS = "WV GETWAY";
    public const string WEBVIEW_TRUSTED_SIC_ALIALS = "WV TRUSTED SIC";

    public static GPAWebView2Service Instance => _instance.Value;

    public CoreWebView2Environment EnvironmentWV2 { get; private set; }

    public WebView2 WebViewGetWay { get; private set; }

    public WebView2 WebViewTrustedSIC { get; private set; }

    private GPAWebView2Service() { }

    public async Task InitializeAsync()
    {
        // Unlocked fast path; the check repeats inside the lock because another caller may finish
        // while this one waits.
        if (_initialized)
        {
            Logger.Debug("WV2 ALREADY INIT");
            return;
        }

        await _initializeLock.WaitAsync();

        try
        {
            if (_initialized)
            {
                Logger.Debug("WV2 ALREADY INIT");
                return;
            }

            Logger.Debug("WV2 INITIALIZING");

            Directory.CreateDirectory(_saveProfileFolderPath);

            WebViewGetWay = new WebView2();

            WebViewTrustedSIC = new WebView2();

            var browserExecutableFolder = GetBrowserExecutableFolder();

            // A null browserExecutableFolder makes CreateAsync use the installed runtime;
            // otherwise it uses the fixed runtime folder.
            EnvironmentWV2 = await CoreWebView2Environment.CreateAsync(browserExecutableFolder: browserExecutableFolder, userDataFolder: _saveProfileFolderPath);

            _initialized = true;

            Logger.Debug($"WV2 ENVIRONMENT INITIALIZED - VERSION {EnvironmentWV2.BrowserVersionString}");
        }
        catch (Exception ex)
        {
            // Failures are logged, not rethrown: the service returns to uninitialized with null
            // controls, so a later call can retry, and the InitializeWebView methods throw
            // InvalidOperationException meanwhile.
            Logger.Error(ex);
            _initialized = false;
            WebViewGetWay?.Dispose();
            WebViewTrustedSIC?.Dispose();
            WebViewGetWay = null;
            WebViewTrustedSIC = null;
            EnvironmentWV2 = null;
        }
        finally
        {
            _initializeLock.Release();
        }
    }

    /// <summary>
    /// Returns null when an installed runtime is found. Only on WebView2RuntimeNotFoundException
    /// does it check the fixed folder: it returns that path if msedgewebview2.exe is present and
    /// throws otherwise, which InitializeAsync catches.
    /// </summary>
    private static string GetBrowserExecutableFolder()
    {
        try
        {
            var installedVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();

            Logger.Debug($"WV2 INSTALLED RUNTIME FOUND {installedVersion}");

            return null;
        }
        catch (WebView2RuntimeNotFoundException)
        {
            Logger.Debug("WV2 INSTALLED RUNTIME NOT FOUND");

            if (!Directory.Exists(FixedWebView2RuntimePath))
                throw new DirectoryNotFoundException($"WebView2 Fixed Runtime not found {FixedWebView2RuntimePath}");

            var fixedRuntimeExe = Path.Combine(FixedWebView2RuntimePath, "msedgewebview2.exe");

            if (!File.Exists(fixedRuntimeExe))
                throw new FileNotFoundException($"WebView2 Fixed Runtime is invalid. msedgewebview2.exe was not found", fixedRuntimeExe);

            // The version is read only for logging.
            var fixedVersion = FileVersionInfo.GetVersionInfo(fixedRuntimeExe).FileVersion;

            Logger.Debug($"WV2 FIXED VERSION {fixedVersion}");

            return FixedWebView2RuntimePath;
        }
    }

    public async Task InitializeWebViewGetWayAsync()
    {
        if (WebViewGetWay is null)
            throw new InvalidOperationException("WebView GetWay is not created");

        await InitializeWebViewAsync(WebViewGetWay, WEBVIEW_GETWAY_ALIALS);
    }

    public async Task InitializeWebViewTrustedSICAsync()
    {
        if (WebViewTrustedSIC is null)
            throw new InvalidOperationException("WebView Trusted SIC is not created");

        await InitializeWebViewAsync(WebViewTrustedSIC, WEBVIEW_TRUSTED_SIC_ALIALS);
    }

    /// <summary>
    /// Requires a successful InitializeAsync. Failures are logged with the alias and rethrown to
    /// the caller.
    /// </summary>
    private async Task InitializeWebViewAsync(WebView2 browser, string name)
    {
        if (EnvironmentWV2 is null)
            throw new InvalidOperationException("WebView2 Environment is not initialized");

        try
        {
            // Attached before EnsureCoreWebView2Async so the completion event is logged whether it
            // succeeds or fails.
            browser.CoreWebView2InitializationCompleted += (s, e) =>
            {
                Logger.Debug($"{name} INIT EVENT SUCCESS = {e.IsSuccess}");

                if (!e.IsSuccess)
                    Logger.Error($"{name} INIT EVENT FAILED", e.InitializationException);
            };

            await browser.EnsureCoreWebView2Async(EnvironmentWV2);

            // CoreWebView2 exists only after EnsureCoreWebView2Async completes, so settings and
            // script injection must come after it.
            browser.CoreWebView2.Settings.AreDevToolsEnabled = true;

            await InjectScriptAsync(browser);

            Logger.Debug($"{name} CREATED - VERSION {browser.CoreWebView2.Environment.BrowserVersionString}");
        }
        catch (Exception ex)
        {
           Logger.Error($"{name} INITIALIZE FAILED", ex);
            throw;
        }
    }

    public void Navigate(WebView2 browser, string url)
    {
        try
        {
            // An uninitialized control only produces a warning, and navigation errors are logged
            // rather than thrown.
            if (browser?.CoreWebView2 is null)
            {
                Logger.Warn("WV2 OR CORE WV2 IS NULL");
                return;
            }

            browser.CoreWebView2.Navigate(url);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex);
        }
    }

    public async Task InjectScriptAsync(WebView2 browser)
    {
        try
        {
            if (browser?.CoreWebView2 != null)
            {
                // Registered to run on every document created afterwards, not the current page; it
                // forwards non-empty data from window message events to the host through
                // chrome.webview.postMessage.
                await browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@" window.addEventListener('message', function(event) {
                                                                                        try {
                                                                                             if (event.data) {
                                                                                                window.chrome.webview.postMessage(event.data);
                                                                                                }
                                                                                            } catch (e) {}
                                                                                        });
                                                                                    ");
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    public void Dispose()
    {
        // Disposes both controls and resets the fields and _initialized, so a later
        // InitializeAsync builds new ones.
        try
        {
            WebViewGetWay?.Dispose();
            WebViewTrustedSIC?.Dispose();
            WebViewGetWay = null;
            WebViewTrustedSIC = null;
            EnvironmentWV2 = null;
            _initialized = false;

            Logger.Debug("WV2 DISPOSED");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex);
        }
    }
}
