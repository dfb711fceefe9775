/*
 * Runs the WPF application's startup and shutdown. A second launched copy hands its browser
 * callback link, or an already-running notice, to the first copy and exits. The first copy then,
 * in order, sets up log4net logging in a Temp folder, builds a container of selection caches and a
 * dialog stack, loads INI settings, theme and language, and starts the deep-link pipe server. It
 * then checks for an update, tries Windows Hello login, and starts the websocket server, WebView2,
 * the external-application cache and the single-client pipe server. Shutdown stops both pipe
 * servers, and three handlers log any uncaught exceptions.
 */
using ValleVia.Configurations.Api;
using ValleVia.Configurations.Log4Net;
using ValleVia.Configurations.OAuth;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.PipeServer.Server;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Windows;
using ValleVia.WebSocket.Server;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Windows.Security.Credentials;
using Windows.Security.Credentials.UI;

namespace ValleVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Set once, at the container build in OnStartup; until then, and in any second copy that
        /// exits early, it holds null despite the non-nullable type.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; } = null!;
        /// <summary>
        /// Stays null when startup ends before the pipe server is created, for example when an
        /// update is pending; OnExit checks for that.
        /// </summary>
        public static GPASingleClientPipeServer? SinglePipeServer { get; private set; }

        /// <summary>
        /// Registered in the constructor so the handlers are in place before any OnStartup code
        /// runs.
        /// </summary>
        public App()
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException; // NON-UI ERROR NOT ACCESS MAIN WINDOW
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }
        /// <summary>
        /// Because this is async void, the method returns to WPF at its first await and the rest
        /// continues on the UI thread. An exception after that point reaches
        /// App_DispatcherUnhandledException.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
            var apiConfig = GPAAPIConfigurations.Instance;

            // CHECK SINGLE INSTANCE
            GPAHelper.CheckSingleInstanceAndNotify(out bool isCloseAnyProcess);
            // Only a second copy gets here. It forwards its message and ends there, before logging,
            // the DI container, the servers and the StartupUri window that WPF opens after
            // OnStartup.
            if (isCloseAnyProcess)
            {
                // CHECK IS IT A CALLBACK LAUNCH (deeplink call with callback from browser)
                var isDeepLink = e.Args != null && e.Args.Length > 0 &&
                        e.Args[0].StartsWith(GPAAPIConfigurations.Instance.Keycloak.Endpoints["CallbackDeepLink"]);

                // Only when the first argument starts with the configured callback prefix; any
                // other arguments take the running-notice path below.
                if (isDeepLink)
                {
                    GPADeepLinkService.SendCallbackToMainInstance(e.Args[0]); // forward callback
                    Environment.Exit(0);
                    return;
                }

                // Sends the enum member's name as plain text to the running main process.
                GPASystemtrayViewModel.SendIPCMessageToMainProcess(Enums.GPAMVVMEnum.MessageType.APP_IS_RUNNING.ToString());
                Environment.Exit(0);
                return;
            }

            // Prepare log folder path (in system Temp)
            string logFolder = Path.Combine(Path.GetTempPath(), "GoPaperlessAgent", "Logs");

            // Create the directory if it doesn't exist
            Directory.CreateDirectory(logFolder);

            // Set environment variable for log4net to read
            Environment.SetEnvironmentVariable("LOG_FOLDER", logFolder);


            // INITIALIZE LOGGING FIRST
            var repo = LogManager.GetRepository(typeof(App).Assembly);
            // Runs after LOG_FOLDER is set, so the log4net configuration loaded here can resolve
            // it; Logger calls before this point have no configured output.
            GPAConfigureLogging.Configure(repo);
            Logger.Warn($"[GoPaperless Agent] STARTING...v{GPAAssemblyHelper.GetAppInfoVersion(true)}");

            // DI CONTAINER
            var services = new ServiceCollection();
            // Each key gets its own cache instance, separate from the unkeyed default and from
            // each other, so screens do not share selections. A key not listed here has no
            // registration.
            services.AddSingleton<GPAISelectionCacheService, GPASelectionCacheService>();
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("InvitationManager");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("MemberManager");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("PaymentPlan");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("HistoryInvoices");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("HistoryInvoicesFilter");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("MainLogin");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("MainLoginClass");
            services.AddKeyedSingleton<GPAISelectionCacheService, GPASelectionCacheService>("HistoryConsume");
            services.AddSingleton<GPAIDialogStackService, GPADialogStackService>();
            // Anything that resolves services must run after this line.
            ServiceProvider = services.BuildServiceProvider();

            // SETTINGS AND LANGUAGE CACHE
            await GPAIniService.Instance.InitializeAsync();       // LOAD INI SETTINGS INTO MEMORY
            // Runs after the INI settings are in memory, as do the language cache and the Windows
            // Hello check that reads WINDOW_HELLO.
            GPAThemeManagerService.Initialize();
            GPALanguagesHelper.Instance.Initialize();

            // DEEPLINK OAUTH
            GPADeepLinkService.StartPipeServer();

            // AUTO UPDATE APPLICATION CHECK
            var needToUpade = await GPAUpdateAppHelper.Instance.CheckForUpdateAsync();
            // When an update is needed, startup stops here. The deep-link pipe server is already
            // running, but Windows Hello, the websocket server, WebView2, the single-client pipe
            // server and base.OnStartup are all skipped.
            if (needToUpade) return;

            // CHECK WINDOW HELLO AVAILABILITY
            await CheckWindowHello();

            // Listens on port 4433 under the "/plugin" path.
            GPAWebsocketServer.Instance.Start(4433, "/plugin", true);

            await GPAWebView2Service.Instance.InitializeAsync();

            // The documents apps a signed file can be opened with, offered by the sign screens.
            await InitializeExternalApplicationsAsync();

            // The pipe is created only in the main instance, after every earlier startup step has
            // finished.
            SinglePipeServer = new GPASingleClientPipeServer(Constants.GPAPipeConstants.VCSP.VCSP_PIPE_NAME);
            await SinglePipeServer.StartAsync(); // MAIN PROCESS THAT RECEICE CALLBACK FROM BROWSER

            // Called last, so the Startup event is raised only after every await above has
            // completed.
            base.OnStartup(e);
        }

        /// <summary>
        /// Stops the tray pipe server first, then awaits the single-client server's shutdown before
        /// base.OnExit runs.
        /// </summary>
        protected override async void OnExit(ExitEventArgs e)
        {
            GPASystemtrayViewModel.StopPipeServer();

            // stop pipe server to terminate all client
            if (SinglePipeServer != null)
            {
                await SinglePipeServer.StopAsync();
            }

            base.OnExit(e);
        }


        /// <summary>
        /// Named after the type name without its namespace.
        /// </summary>
        private readonly static log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(App)));

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("UI THREAD EXCEPTION", e.Exception);
            // Marking it handled keeps the application running after a UI-thread exception; it is
            // only logged.
            e.Handled = true;
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so a placeholder keeps the log call valid.
            var ex = e.ExceptionObject as Exception ?? new Exception("UNKNOWN EXCEPTION");
            Logger.Error("NON-UI THREAD EXCEPTION", ex);
        }
        /// <summary>
        /// Every unobserved exception is marked observed. Expected socket-close noise goes to Debug
        /// and anything else to Error.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            if (IsExpectedWebSocketCloseException(e.Exception))
            {
                Logger.Debug("EXPECTED WEBSOCKET TRANSPORT EXCEPTION DURING CONNECTION CLOSE");
                e.SetObserved();
                return;
            }

            Logger.Error("ASYNC TASK EXCEPTION", e.Exception);
            e.SetObserved();
        }

        /// <summary>
        /// Checks recursively. An AggregateException matches only if every flattened inner
        /// exception matches, and one with no inner exceptions matches trivially. Otherwise the
        /// code walks the InnerException chain. For example, an AggregateException wrapping an
        /// IOException whose inner exception is a SocketException with OperationAborted flattens to
        /// the IOException, follows its inner exception, and returns true.
        /// </summary>
        private static bool IsExpectedWebSocketCloseException(Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                return aggregateException.Flatten().InnerExceptions.All(IsExpectedWebSocketCloseException);
            }

            if (exception is SocketException socketException)
            {
                // Only an aborted operation counts; other socket errors such as a connection reset
                // return false.
                return socketException.SocketErrorCode == SocketError.OperationAborted;
            }

            if (exception is ObjectDisposedException disposedException)
            {
                // A null ObjectName becomes empty, which matches none of the names and returns
                // false.
                var objectName = disposedException.ObjectName ?? string.Empty;
                return objectName.Contains("SslStream", StringComparison.OrdinalIgnoreCase)
                    || objectName.Contains("NetworkStream", StringComparison.OrdinalIgnoreCase)
                    || objectName.Contains("System.Net.Sockets.Socket", StringComparison.OrdinalIgnoreCase);
            }

            return exception.InnerException != null && IsExpectedWebSocketCloseException(exception.InnerException);
        }

        /// <summary>
        /// The loading indicator is shown first and always closed in finally. Any exception is
        /// logged and swallowed, so startup goes on.
        /// </summary>
        private async Task CheckWindowHello()
        {
            await GPAHelper.ShowLoadingAsync();
            try
            {
                var status = await UserConsentVerifier.CheckAvailabilityAsync();
                Logger.Warn($"CHECK WIN HELLO FIRST {status}");

                // When Windows Hello is unavailable, the saved WINDOW_HELLO flag is reset to
                // false, so a later launch does not attempt it.
                if (status == UserConsentVerifierAvailability.Available)
                {
                    var viewModel = GPAMainViewModel.SharedCurrentViewModel;
                    // Nothing happens unless the current view is the login view model.
                    if (viewModel is GPAMainLoginViewModel loginViewModel)
                    {
                        var windowHelloEnabled = GPAHelper.StringToBool(GPAIniService.Instance.GetValue("APP", "WINDOW_HELLO"));
                        var tokenWH = GPACredentialManagerService.Instance.ReadString("GoPaperless.Agent.Session");

                        // Both the INI flag and a stored session token are required before expiry
                        // is checked.
                        if (windowHelloEnabled && !string.IsNullOrEmpty(tokenWH))
                        {
                            // CheckExpireTokenAsync answers whether the token has expired. While the
                            // stored session has not, fingerprint or face login starts and the
                            // window stays disabled until it finishes.
                            var isExpired = await GPAOAuth2ReceiverV2.Instance.CheckExpireTokenAsync(tokenWH!, GetType());
                            if (!isExpired)
                            {
                                // BLOCK ALL INTERACTION UNTIL WH AUTHENTICATION IS DONE
                                loginViewModel.RelayFaceLoginCommand.Execute(null);
                                GPAHelper.DiableWindow();
                            }
                            tokenWH = null;
                        }
                        loginViewModel = null;
                    }
                }
                else
                {
                    // ELSE CLEAR WH
                    GPAIniService.Instance.SetValue("APP", "WINDOW_HELLO", GPAHelper.BoolToString(false));
                    await GPAIniService.Instance.SaveAsync();
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }
        /// <summary>
        /// A failure here is only warned about and startup continues, leaving the
        /// external-application cache in whatever state InitializeAsync reached.
        /// </summary>
        private async Task InitializeExternalApplicationsAsync()
        {
            try
            {
                await GPAExternalApplicationCacheHelper.Instance.InitializeAsync();   // LOAD EXTERNAL APPS IN MEMORY
            }
            catch (Exception ex)
            {
                Logger.Warn($"GET DOC APP CACHE FAILED {ex.Message}");
            }
        }


    }
}
