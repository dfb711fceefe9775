/*
 * Backs the settings screen with bindable properties for appearance, language, auto-update,
 * sign-in and notification options, which LoadIni fills from the APP section of the ini file when
 * either constructor runs. Changing the appearance or language index runs the matching command,
 * which forwards to the shared system tray view model. Theme and culture events set the index
 * again, so the selection follows the app. Toggling auto-update or a notification flag writes its
 * key to the ini file and saves it, and notification flags also broadcast a settings-change
 * message. Other commands export the running log file and open the sign-in options dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Setting;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.ViewModels.Controls.Setting
{
    public partial class GPAAppSettingViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Index values shared by ChangeAppearance, OnThemeKindChanged and SelectedAppearanceIndex;
        /// each ThemeKind maps to one of them, and an unknown theme falls back to the dark index.
        /// </summary>
        public const int APPEARANCE_INDEX_DARK = 0;
        public const int APPEARANCE_INDEX_LIGHT = 1;
        public const int APPEARANCE_INDEX_SYSTEM = 2;

        /// <summary>
        /// Index values shared by ChangeLang, OnCultureNameChanged and SelectedLangIndex: 0 stands
        /// for en-US and 1 for vi-VN.
        /// </summary>
        public const int LANG_INDEX_EN = 0;
        public const int LANG_INDEX_VI = 1;

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAAppSettingViewModel)));

        /// <summary>
        /// Passed to the dialogs built in ChangeSignInOptionsConfirm; each constructor assigns it
        /// again, replacing the instance created here.
        /// </summary>
        private readonly GPANavigationService _navigationService = new();

        /// <summary>
        /// Only the two-argument constructor assigns this; with the parameterless one it stays
        /// null.
        /// </summary>
        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        [ObservableProperty]
        private bool _isOnWindowHelloIni = false;

        [ObservableProperty]
        private bool _autoUpdateAppEnabled = true;

        [ObservableProperty]
        private bool _isShowAutoUpdateApp = false;

        /// <summary>
        /// Starts at 0, and the generated setter raises the changed hook only when the value
        /// differs, so a load that keeps index 0 runs no appearance command while 1 or 2 does.
        /// </summary>
        [ObservableProperty]
        private int? _selectedAppearanceIndex = 0;

        /// <summary>
        /// Same rule as the appearance index: only a value other than the current one reaches
        /// ChangeLangCommand.
        /// </summary>
        [ObservableProperty]
        private int? _selectedLangIndex = 0;

        /// <summary>
        /// These flags are null until LoadIni assigns them, and moving away from null counts as a
        /// change, so the handler that writes the ini key runs.
        /// </summary>
        [ObservableProperty]
        private bool? _isOnSysNotify;

        [ObservableProperty]
        private bool? _isOnCertNotify;

        [ObservableProperty]
        private bool? _isOnPaymentsNotify;

        /// <summary>
        /// Suggested name in the save dialog; the file actually read is LOG_FILE_NAME.
        /// </summary>
        private const string DEFAULT_LOG_FILE_NAME = "GoPaperlessAgent.log";

        /// <summary>
        /// The file the log4net configurations write in the LOG_FOLDER folder.
        /// </summary>
        private const string LOG_FILE_NAME = "ValleVia.log";

        /// <summary>
        /// Set by the host to close the settings view; ChangeSignInOptionsConfirm invokes it before
        /// opening its dialog.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// Builds its own navigation service and leaves SettingSharedDataModel unset.
        /// </summary>
        public GPAAppSettingViewModel()
        {
            AppModelBase.WindowTitle = "Settings";

            // Subscribing before LoadIni lets any theme or culture event raised while the load
            // runs reach this instance.
            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;

            _navigationService = new GPANavigationService();

            // Overrides the field's false default in both constructors.
            IsShowAutoUpdateApp = true;
            LoadIni();
        }

        /// <summary>
        /// Uses the caller's navigation service and shared data; otherwise it takes the same steps
        /// as the parameterless constructor.
        /// </summary>
        public GPAAppSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel sharedDataModel)
        {
            this._navigationService = navigationService;
            this.SettingSharedDataModel = sharedDataModel;

            AppModelBase.WindowTitle = "Settings";

            GPAThemeManagerService.ThemeKindChanged += OnThemeKindChanged;
            GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;

            IsShowAutoUpdateApp = true;
            LoadIni();
        }

        [RelayCommand]
        public void ChangeAppearance(int appearanceIndexChange)
        {
            // Forwards to the tray's appearance commands; with no shared tray view model the ?.
            // skips the call and nothing changes. Example: index 1 runs LightAppearanceCommand.
            switch (appearanceIndexChange)
            {
                case APPEARANCE_INDEX_DARK:
                    GPAMainViewModel.SharedSystemtray?.DarkAppearanceCommand.Execute(null);
                    break;
                case APPEARANCE_INDEX_LIGHT:
                    GPAMainViewModel.SharedSystemtray?.LightAppearanceCommand.Execute(null);
                    break;
                case APPEARANCE_INDEX_SYSTEM:
                    GPAMainViewModel.SharedSystemtray?.SystemAppearanceCommand.Execute(null);
                    break;
                default:
                    // Any index outside 0 to 2 takes the dark command and also calls SetDarkTheme
                    // directly.
                    GPAMainViewModel.SharedSystemtray?.DarkAppearanceCommand.Execute(null);
                    GPAThemeManagerService.SetDarkTheme(false);
                    break;
            }
        }

        [RelayCommand]
        public void ChangeLang(int langIndexChange)
        {
            // Maps the index to a culture name for the tray's language command; any index other
            // than 1 sends en-US, and 1 sends vi-VN.
            switch (langIndexChange)
            {
                case LANG_INDEX_EN:
                    GPAMainViewModel.SharedSystemtray?.ChangeLanguageCommand.Execute("en-US");
                    break;
                case LANG_INDEX_VI:
                    GPAMainViewModel.SharedSystemtray?.ChangeLanguageCommand.Execute("vi-VN");
                    break;
                default:
                    GPAMainViewModel.SharedSystemtray?.ChangeLanguageCommand.Execute("en-US");
                    break;
            }
        }

        [RelayCommand]
        private void SaveLogFile()
        {
            // OverwritePrompt asks before replacing an existing file, since File.Create below
            // truncates it.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new()
            {
                FileName = DEFAULT_LOG_FILE_NAME,
                Filter = "Log file (*.log)|*.log|Text file (*.txt)|*.txt|All files (*.*)|*.*",
                DefaultExt = ".log",
                OverwritePrompt = true
            };

            // ShowDialog returns true, false or null; comparing with true turns both cancel and
            // null into false, so only a confirmed path continues.
            bool? result = true == saveFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // The log file stays open for writing by the logger, so it is read with sharing
                    // rather than copied.
                    using FileStream logFile = new(Path.Combine(Environment.GetEnvironmentVariable(GPALogConstants.ENVIRONMENT_LOG_NAME) ?? string.Empty, LOG_FILE_NAME), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using FileStream savedFile = File.Create(saveFileDialog.FileName);
                    // Copies from the start of the log to its current end; any failure while
                    // opening or copying is logged by message only and ends the method.
                    logFile.CopyTo(savedFile);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                }
            }
        }

        [RelayCommand]
        private void ChangeSignInOptionsConfirm()
        {
            try
            {
                // Without a navigation service no dialog is built and the settings view stays
                // open, because this return comes before CloseAction.
                if (this._navigationService == null)
                {
                    return;
                }

                // The settings view is closed before the modal sign-in dialog opens.
                CloseAction?.Invoke();

                GPAMainDigalogViewModel generalDialogViewModel = new(this._navigationService, DialogAction.NONE)
                {
                    IsWindowFocusWhenClose = false
                };

                // Owned by the application's main window so the modal dialog stays tied to it.
                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = generalDialogViewModel,
                    Owner = System.Windows.Application.Current.MainWindow
                };
                generalDialog.TextBlockTitle.Text = "GoPaperless Agent";

                // The inner view model closes the host dialog through this callback, which ends
                // the modal ShowDialog call below.
                GPAChangeSigninOptionsViewModel loginJwtViewModel = new(this._navigationService)
                {
                    CloseAction = () => generalDialog.Close()
                };

                generalDialogViewModel.NavigateToDialog(loginJwtViewModel);
                // Blocks until the dialog closes, so the debug line is written only afterwards;
                // exceptions from building or showing the dialog go to the catch and are logged.
                generalDialog.ShowDialog();

                Logger.Debug("GO TO WINDOWS SIGNIN OPTIONS...");
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Sync the selected appearance with the app theme
        /// </summary>
        private void OnThemeKindChanged(ThemeKind theme)
        {
            // Called by the theme event and by LoadIni; assigning the index runs
            // OnSelectedAppearanceIndexChanged only when it differs, so echoing the theme already
            // selected does not run the command again.
            switch (theme)
            {
                case ThemeKind.DARK:
                    SelectedAppearanceIndex = APPEARANCE_INDEX_DARK;
                    break;
                case ThemeKind.LIGHT:
                    SelectedAppearanceIndex = APPEARANCE_INDEX_LIGHT;
                    break;
                case ThemeKind.SYSTEM:
                    SelectedAppearanceIndex = APPEARANCE_INDEX_SYSTEM;
                    break;
                default:
                    SelectedAppearanceIndex = APPEARANCE_INDEX_DARK;
                    break;
            }
        }

        /// <summary>
        /// Sync the selected language with the culture name
        /// </summary>
        private void OnCultureNameChanged(string cultureName)
        {
            // An unknown culture name selects English, e.g. fr-FR gives index 0.
            switch (cultureName)
            {
                case "en-US":
                    SelectedLangIndex = LANG_INDEX_EN;
                    break;
                case "vi-VN":
                    SelectedLangIndex = LANG_INDEX_VI;
                    break;
                default:
                    SelectedLangIndex = LANG_INDEX_EN;
                    break;
            }
        }

        public void LoadIni()
        {
            // A missing or empty key leaves the property at its default; a present one is parsed
            // by StringToBool with false as the fallback.
            string WINDOWS_HELLO_INI = GPAIniService.Instance.GetValue("APP", "WINDOW_HELLO");
            if (!string.IsNullOrEmpty(WINDOWS_HELLO_INI))
            {
                IsOnWindowHelloIni = GPAHelper.StringToBool(WINDOWS_HELLO_INI, false);
            }

            string AUTO_UPDATE_INI = GPAIniService.Instance.GetValue("APP", "AUTO UPDATE");
            if (!string.IsNullOrEmpty(AUTO_UPDATE_INI))
            {
                // A value different from the current true runs OnAutoUpdateAppEnabledChanged,
                // which writes the same value back to the ini file.
                AutoUpdateAppEnabled = GPAHelper.StringToBool(AUTO_UPDATE_INI, false);
            }

            string LANG_INI = GPAIniService.Instance.GetValue("APP", "LANG");
            if (!string.IsNullOrEmpty(LANG_INI))
            {
                // Only en-US selects English; any other non-empty value, such as fr-FR, selects
                // index 1, which differs from the default 0 and so runs ChangeLangCommand with
                // vi-VN.
                switch (LANG_INI)
                {
                    case "en-US":
                        SelectedLangIndex = LANG_INDEX_EN;
                        break;
                    default:
                        SelectedLangIndex = LANG_INDEX_VI;
                        break;
                }
            }

            // The theme is set before this screen subscribes: take the one in force.
            if (GPAThemeManagerService.CurrentThemeKind is ThemeKind themeKind)
                OnThemeKindChanged(themeKind);

            // NOTIFY
            string sysNotify = GPAIniService.Instance.GetValue("APP", "SYS NOTIFY");
            // When the key is missing IsOnSysNotify stays null and its handler does not run; when
            // present, leaving null runs it.
            if (!string.IsNullOrEmpty(sysNotify))
            {
                IsOnSysNotify = GPAHelper.StringToBool(sysNotify, false);
            }

            // Each load assigns the stored value, or false when the key is missing. The first
            // assignment moves these from null, so their handlers write the keys to the ini file
            // and send a notification message on every construction.
            string certNotify = GPAIniService.Instance.GetValue("APP", "SYS NOTIFY CERT");
            IsOnCertNotify = !string.IsNullOrEmpty(certNotify) && GPAHelper.StringToBool(certNotify, false);
            string paymentsNotify = GPAIniService.Instance.GetValue("APP", "SYS NOTIFY PAYMENTS");
            IsOnPaymentsNotify = !string.IsNullOrEmpty(paymentsNotify) && GPAHelper.StringToBool(paymentsNotify, false);
        }

        partial void OnIsOnWindowHelloIniChanged(bool value)
        {
            try
            {
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        partial void OnAutoUpdateAppEnabledChanged(bool value)
        {
            try
            {
                // The ini value is set first and SaveAsync is then started without awaiting, so
                // the catch sees only errors thrown before SaveAsync returns.
                GPAIniService.Instance.SetValue("APP", "AUTO UPDATE", GPAHelper.BoolToString(value));
                GPAIniService.Instance.SaveAsync();
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        partial void OnIsOnSysNotifyChanged(bool? value)
        {
            // A null value is stored as false through GetValueOrDefault.
            GPAIniService.Instance.SetValue("APP", "SYS NOTIFY", GPAHelper.BoolToString(value.GetValueOrDefault()));
            GPAIniService.Instance.SaveAsync();

            WeakReferenceMessenger.Default.Send(
                    new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CHANGE_SETTING_NOTIFICATION, new object())
                );
        }
        /// <summary>
        /// A Changing hook runs before the backing field takes the new value; value is the incoming
        /// one, so the ini key and the message reflect the new setting.
        /// </summary>
        partial void OnIsOnCertNotifyChanging(bool? value)
        {
            GPAIniService.Instance.SetValue("APP", "SYS NOTIFY CERT", GPAHelper.BoolToString(value.GetValueOrDefault()));
            GPAIniService.Instance.SaveAsync();

            WeakReferenceMessenger.Default.Send(
                new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CHANGE_SETTING_NOTIFICATION, new object())
            );
        }

        partial void OnIsOnPaymentsNotifyChanged(bool? value)
        {
            // Same write, save and message steps as the other notification flags, under its own
            // key.
            GPAIniService.Instance.SetValue("APP", "SYS NOTIFY PAYMENTS", GPAHelper.BoolToString(value.GetValueOrDefault()));
            GPAIniService.Instance.SaveAsync();

            WeakReferenceMessenger.Default.Send(
                new GPAMessageViewModelService(GPAMVVMEnum.MessageType.CHANGE_SETTING_NOTIFICATION, new object())
            );
        }

        partial void OnSelectedAppearanceIndexChanged(int? value)
        {
            // Null is ignored; any other index goes through ChangeAppearance, where an index
            // outside 0 to 2 falls back to dark.
            if (value != null) ChangeAppearanceCommand.Execute((int)value);
        }

        partial void OnSelectedLangIndexChanged(int? value)
        {
            // Null is ignored; otherwise ChangeLang sends the matching culture, and unknown
            // indexes send en-US.
            if (value != null) ChangeLangCommand.Execute((int)value);
        }
    }
}
