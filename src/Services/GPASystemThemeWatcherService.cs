using Microsoft.Win32;

namespace ValleVia.Services
{
    /// <summary>
    /// Follows the Windows app theme (light or dark) and tells when the user changes it.
    /// </summary>
    public class GPASystemThemeWatcherService : IDisposable
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private bool _isDark;

        public event Action<bool>? SystemThemeChanged;

        public GPASystemThemeWatcherService()
        {
            _isDark = IsDarkTheme();
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        /// <summary>
        /// Windows keeps AppsUseLightTheme = 0 for dark apps; with no value it is light.
        /// </summary>
        public bool IsDarkTheme()
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            return key?.GetValue("AppsUseLightTheme") is int value && value == 0;
        }

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            var isDark = IsDarkTheme();
            if (isDark == _isDark)
                return;
            _isDark = isDark;
            SystemThemeChanged?.Invoke(isDark);
        }

        public void Dispose()
        {
            SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        }
    }
}
