using System.Globalization;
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

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        public string GetValue(string key)
        {
            return Strings.ResourceManager.GetString(key, CurrentCulture) ?? key;
        }
    }
}
