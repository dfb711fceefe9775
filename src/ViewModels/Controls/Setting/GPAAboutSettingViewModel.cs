using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Configurations.Api;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using System;
using System.Threading.Tasks;
using System.Windows;
using AppUI = System.Windows.Application;
using UI = System.Windows;
using log4net;
using System.Diagnostics;

namespace ValleVia.ViewModels.Controls.Setting
{
    public partial class GPAAboutSettingViewModel : GPABaseViewModel
    {
        public Action CloseAction { get; set; }

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAboutSettingViewModel)));
        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        [ObservableProperty]
        private bool isCheckingUpdate = false;

        [ObservableProperty]
        private bool _isLatestVersion = false;

        [ObservableProperty]
        private bool isCheckUpdateEnabled = true;

        [ObservableProperty]
        private string _emailSuport = "support@company.example";

        private readonly GPANavigationService _navigationService;

        [ObservableProperty]
        private string _textCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];

        [ObservableProperty]
        private string _textCopyright = GPALanguageService.Instance.GetValue("Copyright").Replace("{}", DateTime.Now.Year.ToString());

        public GPAAboutSettingViewModel()
        {
        }

        public GPAAboutSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel sharedDataModel)
        {
            _navigationService = navigationService;
            SettingSharedDataModel = sharedDataModel;
            AppModelBase.WindowTitle = "Settings";
            // The handler is attached here and is never detached in this class, so the language
            // service holds a reference to this instance.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Command to check for updates, which handles the logic for displaying update status and ensuring only one check runs at a time.
        /// It also logs any exceptions that occur during the update check for troubleshooting.
        /// </summary>
        [RelayCommand]
        public async Task CheckForUpdate()
        {
            // Re-entry guard: the flag is cleared for the whole run, including both delays, so
            // repeated clicks during a check or the 10-second result display do nothing.
            if (!IsCheckUpdateEnabled) return;
            try
            {
                IsCheckUpdateEnabled = false;
                IsLatestVersion = false;
                IsCheckingUpdate = true;
                TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                var needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsyncWithoutDialog();
                // Holds the busy indicator for at least two seconds even when the check returns at
                // once; the flag drops only after this delay.
                await Task.Delay(2000);
                IsCheckingUpdate = false;
                if (!needUpdate)
                {
                    IsLatestVersion = true;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"];
                    // The "latest version" text stays for ten seconds and then reverts to the
                    // normal prompt; the button stays disabled for that whole time.
                    await Task.Delay(10000);
                    IsLatestVersion = false;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                }
                else
                {
                    // The silent check found an update, so the indicator is turned back on while
                    // CheckForUpdateAsync runs its own flow.
                    IsCheckingUpdate = true;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                    needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsync();
                    // When the second check reports no update, the default state is restored; when
                    // it reports one, the flags are left to the finally block.
                    if (!needUpdate)
                    {
                        IsLatestVersion = false;
                        TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // Runs on every exit path, including an exception from either update call, so the
                // button is always re-enabled and the busy indicator never stays on.
                IsCheckingUpdate = false;
                IsCheckUpdateEnabled = true;
            }
        }

        /// <summary>
        /// Command to view the privacy policy, which opens the policy URL in the default web browser. 
        /// Handles URL transformation based on the current language setting.
        /// </summary>
        [RelayCommand]
        public void ViewPolicy()
        {
            try
            {
                // Every branch below overwrites this value, so the policy link always gets a "vi/"
                // or "en/" segment in place of the "@" marker.
                string url = GPAAPIConfigurations.Instance.TermsOfPolicyUrl.Replace("@",string.Empty);
                if (GPAHelper.IsVNLang())
                {
                    url = GPAAPIConfigurations.Instance.TermsOfPolicyUrl.Replace("@", "vi/");
                }
                else
                {
                    url = GPAAPIConfigurations.Instance.TermsOfPolicyUrl.Replace("@", "en/");
                }
                GPAWebBrowserHelper.Instance.OpenUrl(url);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }            
        }

        /// <summary>
        /// SendMailCommand allows the user to send a support email by launching the default mail client with a pre-filled subject and recipient.
        /// </summary>
        [RelayCommand]
        private void SendMail()
        {
            // The subject is escaped because the spaces would otherwise break the query part of
            // the mailto: URI.
            string encodedSubject = Uri.EscapeDataString("Support for GoPaperless Agent");
            string url = $"mailto:{EmailSuport}?subject={encodedSubject}";
            // UseShellExecute is required for a mailto: URI to reach the default mail client; this
            // call is not wrapped in a try block, so a failure here is not logged.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Initializes text values for UI elements that need to display the current year, ensuring the copyright text is always up to date.
        /// </summary>
        public void InitializeText()
        {
            try
            {
                AppUI.Current.Dispatcher.Invoke(() =>
                {
                    // Invoked through the dispatcher so the year can be refreshed from a non-UI
                    // thread; "{}" is the placeholder for the year, for example "{}" becomes
                    // "2025" when the current year is 2025.
                    TextCopyright = GPALanguagesHelper.Instance.Text["Copyright"].Replace("{}", DateTime.Now.Year.ToString());
                    OnPropertyChanged(nameof(TextCopyright));
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Handles the language changed event to update the text in the UI. It checks if the current version is the latest and updates the check update text accordingly.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // Reapplies the text for the current state in the new language, so a visible "latest
            // version" message is translated rather than reset.
            if (!IsLatestVersion)
            {
                TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
            }
            else
            {
                TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"];
            }
        }
    }
}
