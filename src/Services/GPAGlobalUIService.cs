/*
 * Performs three UI actions that can be called from any thread: closing every window except the
 * main one, blocking mouse input on the main window, and showing a localized session-expired
 * balloon in the tray. Each action runs through a synchronous Dispatcher.Invoke, so the caller
 * waits until the UI thread has finished it.
 */
using ValleVia.Configurations.Api;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Views.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Microsoft.Win32;
using System.Windows;
using Wpf.Ui.Controls;
using WpfApplication = System.Windows.Application;

namespace ValleVia.Services
{
    public class GPAGlobalUIService : GPAIGlobalUIService
    {
        public void CloseAllDialogs()
        {
            WpfApplication.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window window in WpfApplication.Current.Windows)
                {
                    if (window != WpfApplication.Current.MainWindow)
                        window.Close();
                }
            });
        }

        public void DisableAppUI()
        {
            WpfApplication.Current.Dispatcher.Invoke(() =>
            {
                // Setting IsHitTestVisible to false stops the main window from taking mouse input
                // while it stays visible.
                WpfApplication.Current.MainWindow!.IsHitTestVisible = false;
            });
        }

        public void ShowSessionExpiredMessage()
        {
            WpfApplication.Current.Dispatcher.Invoke(() =>
            {
                string hintMessage = GPALanguageService.Instance.GetValue("LoginSessionExpired");
                GPAHelper.ShowHintSystemtray(hintMessage, BalloonIcon.Warning, 20000);
            });
        }
    }
}
