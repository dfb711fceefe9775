/*
 * Backs the About settings dialog: it exposes update-check state and localized texts, runs a
 * two-stage update check, opens the policy page and starts a support mail. The parameterized
 * constructor resets the observable state, hides the shared check-for-update flag and subscribes
 * to language changes. The parameterless constructor relies only on field initializers and
 * subscribes to nothing. CheckForUpdate moves IsCheckUpdateEnabled, IsCheckingUpdate,
 * IsLatestVersion and TextCheckUpdate together, and OnLanguageChanged reads IsLatestVersion to
 * keep the matching text in the new language.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Configurations.Api;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.Dialogs.Setting
{
    public partial class GPAAboutSettingDialogViewModel : GPABaseDialogViewModel
    {
        public Action CloseAction { get; set; }
        private readonly GPANavigationService _navigationService;
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAboutSettingDialogViewModel)));

        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        [ObservableProperty]
        private bool isCheckingUpdate = false;

        [ObservableProperty]
        private bool _isLatestVersion = false;

        [ObservableProperty]
        private bool _isCheckUpdateEnabled = true;

        [ObservableProperty]
        private string _textCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];

        [ObservableProperty]
        private string _emailSuport = "support@gpa-support.example";

        /// <summary>
        /// This is the template text with "{}" replaced by the current year. It is read from the
        /// language service here, but from the languages helper in InitializeText.
        /// </summary>
        [ObservableProperty]
        private string _textCopyright = GPALanguageService.Instance.GetValue("Copyright").Replace("{}", DateTime.Now.Year.ToString());

        public GPAAboutSettingDialogViewModel()
        {
        }

        public GPAAboutSettingDialogViewModel(GPANavigationService navigationService, GPASettingSharedDataModel sharedDataModel)
        {
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAboutSettingDialogViewModel)));
            IsCheckingUpdate = false;
            IsLatestVersion = false;
            IsCheckUpdateEnabled = true;
            TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
            EmailSuport = "support@gpa-support.example";
            TextCopyright = GPALanguageService.Instance.GetValue("Copyright").Replace("{}", DateTime.Now.Year.ToString());
            _navigationService = navigationService;
            this.SettingSharedDataModel = sharedDataModel;
            // Hides the shared check-for-update indicator when this dialog is built; this is
            // skipped when no shared model is passed.
            if (SettingSharedDataModel != null) SettingSharedDataModel.IsShowCheckForUpdate = false;
            GPALanguageService.Instance.LanguageChanged += this.OnLanguageChanged;
        }

        [RelayCommand]
        public async Task CheckForUpdate()
        {
            // Acts as a re-entry guard: a second call returns at once while a check or its result
            // display is still running.
            if (!IsCheckUpdateEnabled) return;
            try
            {
                IsCheckUpdateEnabled = false;
                IsLatestVersion = false;
                IsCheckingUpdate = true;
                TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                var needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsyncWithoutDialog();
                // The fixed 2-second wait keeps the progress state visible even when the check
                // returns quickly.
                await Task.Delay(2000);
                IsCheckingUpdate = false;
                if (!needUpdate)
                {
                    IsLatestVersion = true;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"];
                    // Shows the latest-version message for 10 seconds. The finally block runs only
                    // after this, so an up-to-date check keeps the command disabled for about 12
                    // seconds plus the check time.
                    await Task.Delay(10000);
                    IsLatestVersion = false;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                }
                else
                {
                    IsCheckingUpdate = true;
                    TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                    // When the first check reports an update, the second helper call is awaited; a
                    // false result restores the default text.
                    needUpdate = await GPAUpdateAppHelper.Instance.CheckForUpdateAsync();
                    if (!needUpdate)
                    {
                        IsLatestVersion = false;
                        TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"];
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
            finally
            {
                // Runs after both branches and after an exception, so the command is always
                // re-enabled and the progress flag cleared.
                IsCheckingUpdate = false;
                IsCheckUpdateEnabled = true;
            }
        }
        [RelayCommand]
        public void ViewPolicy()
        {
            try
            {
                GPAWebBrowserHelper.Instance.OpenUrl(GPAAPIConfigurations.Instance.TermsOfPolicyUrl);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        private void SendMail()
        {
            // EscapeDataString turns spaces into %20 so the subject stays intact in the mailto
            // URI. UseShellExecute hands the URI to the system's registered mail handler.
            var subject = Uri.EscapeDataString("Support for GoPaperless Agent");
            var mailto = $"mailto:{EmailSuport}?subject={subject}";
            Process.Start(new ProcessStartInfo
            {
                FileName = mailto,
                UseShellExecute = true
            });
        }
        public void InitializeText()
        {
            try
            {
                // Invoke runs the update synchronously on the UI dispatcher. The explicit
                // OnPropertyChanged raises the notification even when the text is unchanged, a
                // case the generated setter skips.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TextCopyright = GPALanguagesHelper.Instance.Text["Copyright"].Replace("{}", DateTime.Now.Year.ToString()); ;
                    OnPropertyChanged(nameof(TextCopyright));
                });

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Picks the text by IsLatestVersion, so a latest-version message shown during its
            // 10-second window is translated rather than reset.
            if (!IsLatestVersion) { TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckForUpate"]; } else { TextCheckUpdate = GPALanguagesHelper.Instance.Text["CheckUpdateLatestVersion"]; }
            InitializeText();
        }
    }
}
