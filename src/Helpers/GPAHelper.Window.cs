using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValleVia.API;
using ValleVia.Enums;
using ValleVia.Interfaces;
using ValleVia.Models.Windows;
using ValleVia.Services;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.Windows;

namespace ValleVia.Helpers
{
    /// <summary>
    /// The window, tray and server actions that the whole program shares.
    /// </summary>
    public static partial class GPAHelper
    {
        /// <summary>
        /// Whether a network connection is up, asked up to retryCount times half a second apart;
        /// when none is, the user is told unless isShowMessage is false.
        /// </summary>
        public static async Task<bool> HasInternetAsync(bool isShowMessage = true, int retryCount = 1)
        {
            for (var attempt = 1; attempt <= retryCount; attempt++)
            {
                if (IsInternetConnected())
                    return true;
                if (attempt < retryCount)
                    await Task.Delay(500);
            }

            if (isShowMessage)
                ShowHintSystemtray(GPALanguageService.Instance.GetValue("MsgBoxCheckInternet"), BalloonIcon.Warning);
            return false;
        }

        /// <summary>
        /// The server's time (from the workflow info service) in GMT+7, written with the pattern;
        /// null when the server does not answer with it.
        /// </summary>
        public static async Task<string?> GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern pattern = GPAHelperEnum.DateTimePattern.DateTimeFull, GPAHelperEnum.DateTimeDelimiter delimiter = GPAHelperEnum.DateTimeDelimiter.Slash)
        {
            var info = await GPAAPIManagement.Workflow.Instance.GetInfoServiceAsync(false);
            var serverTime = info?.IsSuccess == true ? GPADateTimeHelper.ParseISOUtcToGMT7(info.Timestamp ?? string.Empty) : null;
            return serverTime.HasValue ? GPADateTimeHelper.Format(serverTime.Value, pattern, delimiter) : null;
        }

        public static GPAIDialogStackService GetDialogStackService()
        {
            return App.ServiceProvider.GetRequiredService<GPAIDialogStackService>();
        }

        /// <summary>
        /// Shows a message in a balloon beside the tray icon for ms milliseconds.
        /// </summary>
        public static void ShowHintSystemtray(string message, BalloonIcon icon = BalloonIcon.Info, int ms = 5000)
        {
            Application.Current?.Dispatcher.InvokeAsync(() => GPAMainViewModel.SharedSystemtray?.ShowCustomBalloon(new GPASystemTrayDataModel
            {
                BalloonMessage = message,
                BalloonType = icon,
                BalloonWaitTime = ms
            }));
        }

        /// <summary>
        /// The generic system error, in a balloon beside the tray icon.
        /// </summary>
        public static void ShowHintErrorBaseSystemtray(int ms = 5000)
        {
            ShowHintSystemtray(GPALanguageService.Instance.GetValue("MsgSystemError"), BalloonIcon.Error, ms);
        }

        public static void ShowMsgBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            Application.Current?.Dispatcher.Invoke(() => MessageBox.Show(message, title, button, image));
        }

        /// <summary>
        /// Brings the main window to the front, showing it again when it was hidden in the tray.
        /// </summary>
        public static void WindowFocus(bool fromSystemTray = false)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is not { } window)
                    return;
                if (fromSystemTray || !window.IsVisible)
                    window.Show();
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            });
        }

        public static bool WindowIsInSysTray()
        {
            return Application.Current?.Dispatcher.Invoke(() => Application.Current.MainWindow is { IsVisible: false }) ?? false;
        }

        public static void EnableWindow()
        {
            SetMainWindowEnabled(true);
        }

        public static void DiableWindow()
        {
            SetMainWindowEnabled(false);
        }

        private static void SetMainWindowEnabled(bool isEnabled)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is { } window)
                    window.IsEnabled = isEnabled;
            });
        }

        /// <summary>
        /// Shows the loading overlay of the main window; it closes by itself after waiting
        /// milliseconds when that is above zero. Null when there is no main window to show it on.
        /// </summary>
        public static async Task<GPALoadingViewModel?> ShowLoadingAsync(int waiting = 0)
        {
            try
            {
                return await GPALoadingViewModel.ShowOverlayAsync(waiting);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        public static Task CloseLoadingAsync()
        {
            return GPALoadingViewModel.SharedLoading?.SafeCloseAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// The brush of the theme under the key, or a transparent one when the theme has none.
        /// </summary>
        public static Brush GetBrushByResouceKey(string key)
        {
            return Application.Current?.TryFindResource(key) as Brush ?? Brushes.Transparent;
        }

        /// <summary>
        /// Sizes the columns again to their content, after the rows changed.
        /// </summary>
        public static void RefreshDataGridColumns(DataGrid dataGrid)
        {
            foreach (var column in dataGrid.Columns)
            {
                var width = column.Width;
                column.Width = 0;
                column.Width = width;
            }
        }

        /// <summary>
        /// Opens the certificate (base64 DER) in the system's certificate viewer.
        /// </summary>
        public static void ShowCertFromBase64(string base64)
        {
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.cer");
            File.WriteAllBytes(path, Convert.FromBase64String(base64));
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
