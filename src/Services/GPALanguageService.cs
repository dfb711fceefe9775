using System.Globalization;
using ValleVia.Constants;
using ValleVia.Languages;

namespace ValleVia.Services
{
    /// <summary>
    /// Looks up the program's texts in the language resources (Languages/Strings.resx) for the
    /// current culture; a key with no text falls back to the key itself.
    /// </summary>
    public class GPALanguageService
    {
        public static GPALanguageService Instance { get; } = new GPALanguageService();

        /// <summary>
        /// Raised with the new culture name when the language changes.
        /// </summary>
        public static event Action<string>? LanguageCurrentCultureChanged;

        /// <summary>
        /// Raised after the language changes, so holders of texts read them again.
        /// </summary>
        public event EventHandler? LanguageChanged;

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        public string GetValue(string key)
        {
            return Strings.ResourceManager.GetString(key, CurrentCulture) ?? key;
        }

        /// <summary>
        /// Switches the texts to the culture (e.g. "vi-VN") and keeps the choice in the settings.
        /// </summary>
        public void ChangeLanguage(string cultureName)
        {
            CurrentCulture = new CultureInfo(cultureName);
            CultureInfo.CurrentUICulture = CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture;

            GPAIniService.Instance.SetValue(GPAIniConstants.AppSession.KEY_SESSION, GPAIniConstants.AppSession.Key.LANG, cultureName);
            _ = GPAIniService.Instance.SaveAsync();

            LanguageCurrentCultureChanged?.Invoke(cultureName);
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
